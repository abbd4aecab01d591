/*
 * Turns one PrescrizioneVisita into display values for a list row and its detail page. The
 * constructor does the work: it formats the fields, keeps up to two visit descriptions plus an
 * overflow marker, derives a StatoPrenotazione name from the state and flags, and chooses primary
 * (BtnAbilitatiDettaglio) and secondary (AltriBtnAbilitatiDettaglio) detail buttons. Other
 * properties compute on read from those stored values. PropertyChanged is declared but not raised
 * here, so later writes to settable properties do not reach bindings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using JalriZa.BusinessObjects;
using Xamarin.Forms;

namespace JalriZa.ViewModels
{
	public class VisitaViewModel : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;
		public int _state = 0;
		private string stato = "";
		public string DataPrescrizione { get; set; } = "";
		public string StatoPrenotazione { get; set; } = "";
		public FormattedString HeaderTitle { get; private set; } = "";
		public PrescrizioneVisita prescrizione;
		public string Priorita { get; set; } = "";
		public string FirstVisita { get; set; } = " ";
		public string SecondVisita { get; set; } = " ";
		public string MoreVisite { get; set; } = " ";
		private bool attesaRicontatto = false;
		private string _esenzione = "";
		private bool _contattaCUPListVisibilita;
		private bool _richiestaContattoCUPListVisibilita;
		private DateTime dataScadenzaContatto;
		private List<string> _btnAbilitatiDettaglio;
		private List<string> _altriBtnAbilitatiDettaglio;

		/// <summary>
		/// Leaves prescrizione and both button lists null: NRE, NVisiteLabel and
		/// VediPrenotazioneListVisibilita dereference prescrizione and throw, and the button lists
		/// read as null.
		/// </summary>
		public VisitaViewModel()
		{
		}


		/// <summary>
		/// StatoPrenotazione must be set before the button selection below, because the
		/// pending-callback branches test it rather than stato.
		/// </summary>
		public VisitaViewModel(PrescrizioneVisita ricettaVisita)
		{
			_btnAbilitatiDettaglio = new List<string>();
			_altriBtnAbilitatiDettaglio = new List<string>();
			prescrizione = ricettaVisita;
			stato = ricettaVisita.Stato;
			attesaRicontatto = ricettaVisita.AttesaRicontatto;
			_contattaCUPListVisibilita = false;
			_richiestaContattoCUPListVisibilita = false;
			DataPrescrizione = ricettaVisita.DataPrescrizione.ToString("dd/MM/yyyy", new CultureInfo("it-IT"));
			dataScadenzaContatto = ricettaVisita.DataScadenzaContatto;
			_esenzione = ricettaVisita.Esenzione;
			Priorita = ricettaVisita.Priorita;

			// Fills at most two lines as "- " plus the lowercased Descrizione; a null description
			// gives just "- ", and with no visits both stay " ".
			for (int i = 0; i < Math.Min(ricettaVisita.Visite.Count(), 2); i++)
			{
				if (i == 0)
				{
					FirstVisita = "- " + ricettaVisita.Visite.ElementAt(0).Descrizione?.ToLower();
				}
				else
				{
					SecondVisita = "- " + ricettaVisita.Visite.ElementAt(1).Descrizione?.ToLower();
				}
			}



			// Three or more visits add "..." for the rest, e.g. 5 visits show two lines plus
			// "...".
			MoreVisite = ricettaVisita.Visite.Count() > 2 ? "..." : " ";



			FirstVisitaVisibility = (ricettaVisita.Visite.Count() > 0);
			SecondVisitaVisibility = (ricettaVisita.Visite.Count() > 1);
			MoreVisiteVisibility = (ricettaVisita.Visite.Count() > 2);


			// StatoPrenotazione stores an enum member name. For DISPONIBILE the checks run in
			// order: pending callback, Laboratorio, priority U, Form, Prenotabile. So a
			// Laboratorio prescription with priority U becomes NonPrenotabileBrancaTre. States
			// other than DISPONIBILE and IN_CARICO leave it empty.
			if (stato == nameof(StaticVariables.StatiRicettaVisita.DISPONIBILE))
			{
				if (attesaRicontatto)
				{
					StatoPrenotazione = StaticVariables.StatiPrenotazione.InAttesaRicontatto.ToString();
				}
				else
				{
					if (ricettaVisita.Laboratorio)
						StatoPrenotazione = StaticVariables.StatiPrenotazione.NonPrenotabileBrancaTre.ToString();
					else if (ricettaVisita.Priorita == nameof(StaticVariables.Priorita_TipoEnum.U))
						StatoPrenotazione = StaticVariables.StatiPrenotazione.PrenotabileUrgente.ToString();
					else
					{
						if (ricettaVisita.Form) { StatoPrenotazione = StaticVariables.StatiPrenotazione.PrenotabileForm.ToString(); }
						else
						{
							if (ricettaVisita.Prenotabile) { StatoPrenotazione = StaticVariables.StatiPrenotazione.PrenotabileStandard.ToString(); }
							else { StatoPrenotazione = StaticVariables.StatiPrenotazione.NonPrenotabile.ToString(); }
						}
					}
				}
			}
			else if (stato == nameof(StaticVariables.StatiRicettaVisita.IN_CARICO))
			{
				StatoPrenotazione = StaticVariables.StatiPrenotazione.PresaInCarico.ToString();
			}


			//i pulsanti nel dettaglio, in base allo stato della prenotazione
			if (stato == nameof(StaticVariables.StatiRicettaVisita.IN_CARICO) && ricettaVisita.Prenotabile && ricettaVisita.Priorita != nameof(StaticVariables.Priorita_TipoEnum.U))
			{



				// Only the first matching branch fills the lists, and the first five cover every
				// IN_CARICO case; here a booked appointment puts DettaglioPrenotazione first,
				// otherwise EsportaRicetta.
				if (prescrizione.PrenotazioneBooked != null)
				{
					_btnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.DettaglioPrenotazione));
					_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.ChiamaCUP));
					_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.EsportaRicetta));
					_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.Archivia));
				}
				else
				{
					_btnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.EsportaRicetta));
					_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.ChiamaCUP));
					_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.Archivia));
				}
			}

			else if (stato == nameof(StaticVariables.StatiRicettaVisita.IN_CARICO) && ricettaVisita.Chiamata && ricettaVisita.Priorita != nameof(StaticVariables.Priorita_TipoEnum.U))
			{
				// Reached only when not Prenotabile, since the branch above takes every non-urgent
				// Prenotabile IN_CARICO case.
				_btnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.EsportaRicetta));
				_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.Archivia));
				_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.ChiamaCUP));
			}

			else if (stato == nameof(StaticVariables.StatiRicettaVisita.IN_CARICO) && !ricettaVisita.Chiamata && ricettaVisita.Priorita != nameof(StaticVariables.Priorita_TipoEnum.U))
			{
				// No secondary buttons: both actions are primary.
				_btnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.EsportaRicetta));
				_btnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.Archivia));
				
			}

			else if (stato == nameof(StaticVariables.StatiRicettaVisita.IN_CARICO) && ricettaVisita.Chiamata && ricettaVisita.Priorita == nameof(StaticVariables.Priorita_TipoEnum.U))
			{
				// Urgent IN_CARICO prescriptions depend on Chiamata alone; Prenotabile is not
				// checked.
				_btnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.EsportaRicetta));
				_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.ChiamaCUP));
				_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.Archivia));
			}

			else if (stato == nameof(StaticVariables.StatiRicettaVisita.IN_CARICO) && !ricettaVisita.Chiamata && ricettaVisita.Priorita == nameof(StaticVariables.Priorita_TipoEnum.U))
			{
				_btnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.EsportaRicetta));
				_btnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.Archivia));
				
			}
			
			else if (StatoPrenotazione == StaticVariables.StatiPrenotazione.InAttesaRicontatto.ToString() && dataScadenzaContatto >= DateTime.Now && (ricettaVisita.Prenotabile || ricettaVisita.Form) && ricettaVisita.Priorita != nameof(StaticVariables.Priorita_TipoEnum.U))
			{
				// Only DISPONIBILE with a pending callback yields InAttesaRicontatto. This branch
				// covers a deadline not yet passed and the next a passed one; both set the same
				// flag and buttons. Pending callbacks that are urgent, or neither Prenotabile nor
				// Form, fall through to the DISPONIBILE branches below.
				_richiestaContattoCUPListVisibilita = true;
				_btnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.ChiamaCUP));
				_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.RichiestaContatto));
				_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.EsportaRicetta));
				_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.Archivia));
			}
			else if (StatoPrenotazione == StaticVariables.StatiPrenotazione.InAttesaRicontatto.ToString() && dataScadenzaContatto < DateTime.Now && (ricettaVisita.Prenotabile || ricettaVisita.Form) && ricettaVisita.Priorita != nameof(StaticVariables.Priorita_TipoEnum.U))
			{
				_richiestaContattoCUPListVisibilita = true;
				_btnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.ChiamaCUP));
				_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.RichiestaContatto));
				_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.EsportaRicetta));
				_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.Archivia));
			}

			else if (stato == nameof(StaticVariables.StatiRicettaVisita.DISPONIBILE) && ricettaVisita.Prenotabile && ricettaVisita.Chiamata && ricettaVisita.Priorita != nameof(StaticVariables.Priorita_TipoEnum.U))
			{
				// With a pending callback and Prenotabile non-urgent already taken above, this
				// means no callback is pending; the list-row flag also makes DetailBtnColumnSpan
				// 1.
				_contattaCUPListVisibilita = true;
				_btnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.ContattaCUP));
				_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.ChiamaCUP));
				_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.EsportaRicetta));
				_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.Archivia));
			}

			else if (stato == nameof(StaticVariables.StatiRicettaVisita.DISPONIBILE) && ricettaVisita.Form && ricettaVisita.Chiamata && ricettaVisita.Priorita != nameof(StaticVariables.Priorita_TipoEnum.U))
			{
				// Form with Chiamata gives the same result as Prenotabile; a Form that is also
				// Prenotabile was already taken above.
				_contattaCUPListVisibilita = true;
				_btnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.ContattaCUP));
				_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.ChiamaCUP));
				_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.EsportaRicetta));
				_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.Archivia));
			}

			else if (stato == nameof(StaticVariables.StatiRicettaVisita.DISPONIBILE) && ricettaVisita.Laboratorio && !ricettaVisita.Chiamata && ricettaVisita.Priorita != nameof(StaticVariables.Priorita_TipoEnum.U))
			{
				// A non-urgent Laboratorio prescription with Chiamata but neither Prenotabile nor
				// Form matches no branch, since the next two require Laboratorio false.
				_btnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.EsportaRicetta));
				_btnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.Archivia));
				

			}
			
			else if (stato == nameof(StaticVariables.StatiRicettaVisita.DISPONIBILE) && !ricettaVisita.Prenotabile && !ricettaVisita.Form && !ricettaVisita.Laboratorio && !ricettaVisita.Chiamata && ricettaVisita.Priorita != nameof(StaticVariables.Priorita_TipoEnum.U))
			{
				// Neither Prenotabile, Form nor Laboratorio, and no Chiamata: only export and
				// archive.
				_btnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.EsportaRicetta));
				_btnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.Archivia));
				
			}
			
			else if (stato == nameof(StaticVariables.StatiRicettaVisita.DISPONIBILE) && !ricettaVisita.Prenotabile && !ricettaVisita.Form && !ricettaVisita.Laboratorio && ricettaVisita.Chiamata && ricettaVisita.Priorita != nameof(StaticVariables.Priorita_TipoEnum.U))
			{
				// Same flags with Chiamata: calling the CUP becomes the primary action.
				_btnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.ChiamaCUP));
				_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.EsportaRicetta));
				_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.Archivia));
				
			}
			
			else if (stato == nameof(StaticVariables.StatiRicettaVisita.DISPONIBILE) && ricettaVisita.Chiamata && ricettaVisita.Priorita == nameof(StaticVariables.Priorita_TipoEnum.U))
			{
				// Urgent available prescriptions also depend only on Chiamata.
				_btnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.ChiamaCUP));
				_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.EsportaRicetta));
				_altriBtnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.Archivia));
				
			}
			
			else if (stato == nameof(StaticVariables.StatiRicettaVisita.DISPONIBILE) && !ricettaVisita.Chiamata && ricettaVisita.Priorita == nameof(StaticVariables.Priorita_TipoEnum.U))
			{
				// Combinations no branch matches leave both lists empty, e.g. every EROGATA
				// prescription, or an available, non-urgent, Prenotabile one without Chiamata or a
				// pending callback.
				_btnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.EsportaRicetta));
				_btnAbilitatiDettaglio.Add(nameof(StaticVariables.ButtonActionKeyDettaglio.Archivia));

			}

		}

		/// <summary>
		/// Header as one bold span in the fontXL resource; it reads Application.Current.Resources,
		/// so it needs the running app.
		/// </summary>
		public FormattedString GetFormattedString()
		{
			var returnString = new FormattedString();

			returnString.Spans.Add(new Span { Text = "Ricetta del " + DataPrescrizione, ForegroundColor = StaticVariables.BLACK, FontSize = (double)Application.Current.Resources["fontXL"], FontFamily = Masterdetail.HelpManager.FONT_FAMILY[Device.RuntimePlatform], FontAttributes = FontAttributes.Bold });
			return returnString;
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

		/// <summary>
		/// Code "NE" reads "NON ESENTE"; any other code is appended to "ESENTE - ", e.g. an empty
		/// code gives "ESENTE - ".
		/// </summary>
		public string Esenzione
		{
			get
			{
				if (_esenzione == "NE")
				{
					return "NON ESENTE";
				}

				return "ESENTE - " + _esenzione;
			}
			set
			{
				_esenzione = value;
			}
		}

		/// <summary>
		/// Empty private setters here and below ignore writes; the getters always compute from
		/// stored fields.
		/// </summary>
		public string VoiceDataPrescrizione
		{
			get
			{
				return "Ricetta del " + DataPrescrizione;
			}
			private set
			{ }
		}

		/// <summary>
		/// Maps the one-letter Priorita to a label; any other value, including empty, gives
		/// "Priorità non assegnata".
		/// </summary>
		public string PrioritaTitle
		{
			get
			{
				switch (Priorita)
				{
					case "P":
						return "Programmata";
					case "U":
						return "Urgente";
					case "B":
						return "Breve";
					case "D":
						return "Differita";
					default:
						return "Priorità non assegnata";
				}
			}
			private set
			{ }
		}

		/// <summary>
		/// Same letters as PrioritaTitle, with an embedded line break; unknown values give an empty
		/// string.
		/// </summary>
		public string PrioritaDesc
		{
			get
			{
				switch (Priorita)
				{
					case "P":
						return "entro 60/90 giorni\ndalla prenotazione";
					case "U":
						return "entro 24 ore dalla\npresentazione";
					case "B":
						return "entro 10 giorni\ndalla prenotazione";
					case "D":
						return "entro 30 giorni\ndalla prenotazione";
					default:
						return "";
				}
			}
			private set
			{ }
		}

		public bool FirstVisitaVisibility { get; set; }

		public bool SecondVisitaVisibility { get; set; }

		public string NRE
		{
			get
			{
				return "Ricetta " + prescrizione.NRE;
			}
			private set { }
		}
		public bool MoreVisiteVisibility { get; set; }

		/// <summary>
		/// Checks run in order, so PresaInCarico wins over the rest; the EROGATA text comes from
		/// stato, not StatoPrenotazione. The fallback is a single space, not empty.
		/// </summary>
		public string StateString
		{

			get
			{
				string stateString = " ";
				if (StatoPrenotazione == StaticVariables.StatiPrenotazione.PresaInCarico.ToString())
					stateString = "ricetta presa in carico dal CUP  ";
				else if (StatoPrenotazione == StaticVariables.StatiPrenotazione.InAttesaRicontatto.ToString())
					stateString = "richiesta di contatto CUP inviata";
				else if (stato == nameof(StaticVariables.StatiRicettaVisita.EROGATA))
				{
					stateString = "ricetta erogata";
				}

				return stateString;
			}
			private set { }
		}

		/// <summary>
		/// Trimming makes StateString's single-space fallback count as hidden.
		/// </summary>
		public bool StateStringVisibility
		{
			get
			{
				return StateString.Trim() != "";
			}
			private set
			{ }
		}

		public bool StateIconVisibility
		{
			get
			{
				return StatoPrenotazione == StaticVariables.StatiPrenotazione.PresaInCarico.ToString();
			}
			private set
			{ }
		}

		/// <summary>
		/// Same precedence as StateString, but EROGATA stays BLACK.
		/// </summary>
		public Color StateColor
		{
			get
			{
				if (StatoPrenotazione == StaticVariables.StatiPrenotazione.PresaInCarico.ToString())
					return StaticVariables.GREEN;
				else if (StatoPrenotazione == StaticVariables.StatiPrenotazione.InAttesaRicontatto.ToString())
					return StaticVariables.ORANGE;
				else
					return StaticVariables.BLACK;
			}
			private set
			{ }
		}

		/// <summary>
		/// Primary buttons as ButtonActionKeyDettaglio member names; the field itself is returned,
		/// so changes by callers affect this instance.
		/// </summary>
		public List<string> BtnAbilitatiDettaglio
		{
			get
			{
				return _btnAbilitatiDettaglio;
			}
			private set { }
		}
		public List<string> AltriBtnAbilitatiDettaglio
		{
			get
			{
				return _altriBtnAbilitatiDettaglio;
			}
			private set { }
		}
		/// <summary>
		/// Constant spacing values for bindings, not derived from data.
		/// </summary>
		public int DataRicettaLabelSpacing
		{
			get
			{
				return -10;
			}
			private set { }
		}
		public int VisiteListSpacing
		{
			get
			{
				return -6;
			}
			private set { }
		}

		public int NVisitelabelSpacing
		{
			get
			{
				return -6;
			}
			private set { }
		}

		/// <summary>
		/// Counts Visite on every read; 1 gives "1 prestazione prescritta", 0 and above 1 use the
		/// plural.
		/// </summary>
		public string NVisiteLabel
		{
			get
			{
				int n = prescrizione.Visite.Count();
				return n.ToString() + ((n == 1) ? " prestazione prescritta" : " prestazioni prescritte");
			}
			private set { }
		}

		public bool ContattaCUPListVisibilita { get { return _contattaCUPListVisibilita; } }
		public bool RichiestaContattoCUPListVisibilita { get { return _richiestaContattoCUPListVisibilita; } }
		/// <summary>
		/// True only when a booking exists and the prescription's own Stato is IN_CARICO, read from
		/// prescrizione on each access.
		/// </summary>
		public bool VediPrenotazioneListVisibilita { get { return prescrizione.PrenotazioneBooked != null && prescrizione.Stato == nameof(StaticVariables.StatiRicettaVisita.IN_CARICO); } }
		/// <summary>
		/// 2 when none of the three list-row buttons is visible, else 1; e.g. an available
		/// Prenotabile prescription with Chiamata and no pending callback gets 1.
		/// </summary>
		public int DetailBtnColumnSpan
		{
			get
			{
				if (!_contattaCUPListVisibilita && !_richiestaContattoCUPListVisibilita && !VediPrenotazioneListVisibilita)
				{
					return 2;
				}
				return 1;
			}
		}
	}
}
