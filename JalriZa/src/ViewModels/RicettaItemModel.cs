/*
 * Item model for one Prescrizione: the constructor copies its state and formats the date as
 * dd/MM/yyyy. It then either marks the prescription as IN_CARICO or counts the days left out of
 * 31. GetFormattedString renders these values in the fontM resource, and GetFarmaconame picks a
 * Farmaco's display name. PropertyChanged is not raised here, so bindings see only the values set
 * at construction.
 */
using System.ComponentModel;
using System.Globalization;
using JalriZa.BusinessObjects;
using Xamarin.Forms;

namespace JalriZa.ViewModels
{
	public class RicettaItemModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		public int _state = 0;
		/// <summary>
		/// Validity window in days; the constructor subtracts the whole days elapsed since
		/// DataPrescrizione, e.g. a prescription 10 days old leaves 21, and one over 31 days old
		/// gives a negative number.
		/// </summary>
		private int _giorni = 31;
		private bool isGiorniVisible = true;
		private string _timeLeft = "Da usare entro ";
		private Color _timeLeftColor = StaticVariables.BLACK;
		private string dataPrescrizione = "";
		private string stato = "";
		public Prescrizione prescrizione;

		public RicettaItemModel()
		{
		}

		public RicettaItemModel(Prescrizione ricetta)
		{
			prescrizione = ricetta;
			stato = ricetta.Stato;
			DataPrescrizione = ricetta.DataPrescrizione.ToString("dd/MM/yyyy", new CultureInfo("it-IT"));
			// Stato is compared with the IN_CARICO enum member name; in that case the days text is
			// hidden and _giorni stays 31.
			if (stato == nameof(StaticVariables.StatiRicettaVisita.IN_CARICO))
			{
				_timeLeft = "Già presa in carico dalla farmacia";
				_timeLeftColor = StaticVariables.INFO;
				isGiorniVisible = false;
			}
			else
				_giorni = _giorni - System.DateTime.Now.Date.Subtract(ricetta.DataPrescrizione.Date).Days;


		}


		public FormattedString GetFormattedString()
		{
			var returnString = new FormattedString();

			returnString.Spans.Add(new Span { Text = "Ricetta del ", ForegroundColor = StaticVariables.BLACK, FontSize = (double)Application.Current.Resources["fontM"], FontFamily = Masterdetail.HelpManager.FONT_FAMILY[Device.RuntimePlatform] });
			returnString.Spans.Add(new Span { Text = DataPrescrizione, ForegroundColor = StaticVariables.BLACK, FontSize = (double)Application.Current.Resources["fontM"], FontAttributes = FontAttributes.Bold, FontFamily = Masterdetail.HelpManager.FONT_FAMILY[Device.RuntimePlatform] });
			if (stato == nameof(StaticVariables.StatiRicettaVisita.IN_CARICO))
			{
				returnString.Spans.Add(new Span { Text = System.Environment.NewLine + "Già presa in carico dalla farmacia", ForegroundColor = StaticVariables.INFO, FontSize = (double)Application.Current.Resources["fontM"], FontFamily = Masterdetail.HelpManager.FONT_FAMILY[Device.RuntimePlatform] });
			}
			else
			{
				returnString.Spans.Add(new Span { Text = System.Environment.NewLine + "Da usare entro ", ForegroundColor = StaticVariables.BLACK, FontSize = (double)Application.Current.Resources["fontM"], FontFamily = Masterdetail.HelpManager.FONT_FAMILY[Device.RuntimePlatform] });
				returnString.Spans.Add(new Span { Text = Giorni, ForegroundColor = StaticVariables.BLACK, FontSize = (double)Application.Current.Resources["fontM"], FontAttributes = FontAttributes.Bold, FontFamily = Masterdetail.HelpManager.FONT_FAMILY[Device.RuntimePlatform] });

			}


			return returnString;
		}

		/// <summary>
		/// Only group code present gives the group description (or the code if the description is
		/// null); only AIC present gives DescrizioneAIC; both present gives DescrizioneAIC only
		/// when CodiceNonSostituibilita is "1" to "4". Every other case, including both codes
		/// empty, falls back to the group description or code.
		/// </summary>
		public string GetFarmaconame(Farmaco farmaco)
		{
			string codGruppoEq = farmaco.CodiceGruppoDiEquivalenza ?? "";
			string codAIC = farmaco.AIC ?? "";
			string nonSost = farmaco.CodiceNonSostituibilita;

			if (!string.IsNullOrEmpty(codGruppoEq) && string.IsNullOrEmpty(codAIC)) { return farmaco.DescrizioneGruppoDiEquivalenza??farmaco.CodiceGruppoDiEquivalenza; }
			else if (string.IsNullOrEmpty(codGruppoEq) && !string.IsNullOrEmpty(codAIC)) { return farmaco.DescrizioneAIC; }
			else if (!string.IsNullOrEmpty(codGruppoEq) && !string.IsNullOrEmpty(codAIC))
			{
				if (nonSost == "1" || nonSost == "2" || nonSost == "3" || nonSost == "4") { return farmaco.DescrizioneAIC; }
			}

			return farmaco.DescrizioneGruppoDiEquivalenza ?? farmaco.CodiceGruppoDiEquivalenza;

		}

		public int State
		{
			get
			{
				return _state;
			}
			set
			{
				_state = value;
			}
		}

		public string DataPrescrizione
		{
			get
			{
				return dataPrescrizione;
			}
			set
			{
				dataPrescrizione = value;
			}
		}

		public string Giorni
		{
			get
			{
				// 1 gives "1 giorno"; 0, negatives and anything above 1 take "giorni", e.g. "21
				// giorni".
				return _giorni + (_giorni == 1 ? " giorno" : " giorni");
			}
		}

		public bool GiorniVisible
		{
			get
			{
				return isGiorniVisible;
			}
		}

		public string TimeLeftText
		{
			get
			{
				return _timeLeft;
			}
		}

		public Color TimeLeftColor
		{
			get
			{
				return _timeLeftColor;
			}
		}
	}
}
