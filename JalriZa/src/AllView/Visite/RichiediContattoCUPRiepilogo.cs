/*
 * Shows a summary of a request to be contacted by a booking centre about a prescription, built
 * from the view model, the chosen centre and contact values read from the per-user store. The
 * constructor lays out the prescription date and its visits and finds the health unit that lists
 * the centre. Conferma_Clicked sends the request through BackendManager, stores the centre on the
 * prescription and shows a result popup; on success both of its buttons replace the body with
 * VisiteView. Modifica_Clicked goes back through the master page's back handler, and
 * SetRatingTrigger counts submissions under the shared "allusers" key to enable a rating prompt.
 */
using JalriZa.Masterdetail;
using JalriZa.PCL;
using JalriZa.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView.Visite;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class RichiediContattoCUPRiepilogo : ContentView
{
	/// <summary>
	/// Key for per-user store lookups, taken once from the app state when the view is built.
	/// </summary>
	private string cf;

	public bool emailChecked;

	public bool cellulareChecked;

	public string note;

	public CUP cup;

	public VisitaViewModel visitaViewModel;

	private bool backFromModifica;

	public RichiediContattoCUPRiepilogo(VisitaViewModel v, CUP _cup, bool _emailChecked, bool _cellulareChecked, string _note)
	{
		InitializeComponent();
		cf = State.AppState.CurrentCF;
		emailChecked = _emailChecked;
		cellulareChecked = _cellulareChecked;
		note = _note;
		cup = _cup;
		visitaViewModel = v;
		// The header dictionary indexer throws if the "RiepilogoContattoCUP" key is absent.
		Dictionary<string, string> headerDict = HelpManager.GetHeaderDict();
		((App)Application.Current).menuView.infoPopUp = "RiepilogoContattoCUP£RiepilogoRichiestaContatto";
		((App)Application.Current).menuView.MenuHeader.Text = headerDict["RiepilogoContattoCUP"];
		// Builds one accessible name for the whole container, e.g. date "01/02" with visits "ECO"
		// and "RX" gives "ricetta del 01/02-eco-rx".
		string str = "ricetta del " + visitaViewModel.DataPrescrizione;
		ceRicettaContainer.Children.Add(new FlexLayout
		{
			Children = 
			{
				new Label
				{
					Text = "ricetta del ",
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Start,
					FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
					TextColor = StaticVariables.BLACK,
					FontSize = (double)((App)Application.Current).Resources["fontM"]
				},
				new CustomLabel
				{
					Text = visitaViewModel.DataPrescrizione,
					FontAttributes = FontAttributes.Bold,
					HorizontalOptions = LayoutOptions.Start,
					VerticalOptions = LayoutOptions.Start,
					FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
					TextColor = StaticVariables.BLACK,
					FontSize = (double)((App)Application.Current).Resources["fontM"]
				}
			},
			Margin = new Thickness(10.0, 0.0, 10.0, 0.0)
		});
		// Adds one lower-cased label per visit below the date row, in the order the prescription
		// lists them.
		foreach (BusinessObjects.Visita visita in visitaViewModel.prescrizione.Visite)
		{
			str = str + "-" + visita.Descrizione.ToLower();
			ceRicettaContainer.Children.Add(new Label
			{
				Text = "- " + visita.Descrizione.ToLower(),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Start,
				FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
				TextColor = StaticVariables.BLACK,
				FontSize = (double)((App)Application.Current).Resources["fontM"],
				Margin = new Thickness(10.0, 0.0, 10.0, 0.0)
			});
		}
		AutomationProperties.SetName(ceRicettaContainer, str);
		if (Store.ContainsKey("ULSS", cf))
		{
			Store.GetEncrypted("ULSS", cf);
		}
		if (Store.ContainsKey("CUP", State.AppState.CurrentCF))
		{
			Store.GetEncrypted("CUP", State.AppState.CurrentCF);
		}
		// FirstOrDefault yields null when no health unit lists this booking centre's code, and the
		// next line then throws; the centre passed in must belong to one of the SELRIVO units.
		AziendaULSS azienda = AziendeULSS.SELRIVO.Where((AziendaULSS x) => Enumerable.Any(x.ListaULSS, (CUP y) => y.Codice == cup.Codice)).FirstOrDefault();
		lblULSS.Text = azienda.Descrizione;
		AutomationProperties.SetName(lblULSS, azienda.Descrizione);
		lblCUP.Text = cup.Descrizione;
		AutomationProperties.SetName(lblCUP, cup.Descrizione);
		// A missing stored value becomes an empty string, so the label then shows only its prefix.
		string encrypted = (Store.ContainsKey("mailuser", cf) ? Store.GetEncrypted("mailuser", cf) : "");
		string encrypted2 = (Store.ContainsKey("celuser", cf) ? Store.GetEncrypted("celuser", cf) : "");
		if (emailChecked)
		{
			DatoContattoScelto.Text = "e-mail: " + encrypted;
		}
		// Cellulare is assigned second, so it wins when both boxes are checked; with neither
		// checked the label keeps its XAML text.
		if (cellulareChecked)
		{
			DatoContattoScelto.Text = "cellulare: " + encrypted2;
		}
		// A null or empty note is shown as two line breaks rather than as blank text.
		ceNote.Text = (string.IsNullOrEmpty(_note) ? "\n\n" : _note);
		lblContattoCUP.Text = "stai per chiedere di essere \n contattato dal CUP per la ricetta";
		// The accessible name repeats the text without the display line break.
		AutomationProperties.SetName(lblContattoCUP, "stai per chiedere di essere contattato dal CUP per la ricetta");
		lblNote.Text = "note";
		AutomationProperties.SetName(lblNote, "note");
		lblDatoContattoScelto.Text = "dato di contatto scelto:";
		AutomationProperties.SetName(lblDatoContattoScelto, "dato di contatto scelto:");
		btnModifica.Text = "Modifica";
		AutomationProperties.SetName(btnModifica, "Modifica");
		btnConferma.Text = "Conferma";
		AutomationProperties.SetName(btnConferma, "Conferma");
	}

	public async void Modifica_Clicked(object sender, EventArgs e)
	{
		// The flag is set before the await, so it is already true when the back navigation below
		// runs.
		backFromModifica = true;
		await HelpManager.playEffect(false);
		((MasterPage)((App)Application.Current).MainPage).SendBackButtonPressed();
	}

	public void TrackBackAction()
	{
		_ = backFromModifica;
	}

	public async void Conferma_Clicked(object sender, EventArgs e)
	{
		// The rating counter is bumped before sending, so failed submissions count as well.
		SetRatingTrigger();
		await HelpManager.playEffect(false);
		((App)Application.Current).menuView.LoadingOverlay.IsVisible = true;
		// Email only when emailChecked; in every other case, including neither box checked, phone
		// is requested.
		BackendManager.ContactType contactType = ((!emailChecked) ? BackendManager.ContactType.Phone : BackendManager.ContactType.Email);
		bool sent = await BackendManager.RVE_138_SendScheduleForm(visitaViewModel.prescrizione, cup.Codice, contactType, note);
		((App)Application.Current).menuView.LoadingOverlay.IsVisible = false;
		if (sent)
		{
			// Days quoted in the success popup: 2 when Priorita is "B", 4 otherwise.
			int num = 4;
			if (visitaViewModel.Priorita == "B")
			{
				num = 2;
			}
			// The centre is recorded and saved only after a successful send, so a failed request
			// leaves the prescription unchanged.
			visitaViewModel.prescrizione.CupContatto_RVE138 = cup;
			visitaViewModel.prescrizione.Save();
			((App)Application.Current).menuView.PopUpSingle(HelpManager.GetContentViewFromKey("Operazione avvenuta con successo!\nVerrai ricontattato entro " + num + " giorni lavorativi.", TextAlignment.Start), LeftButtonPressed, delegate
			{
				RitornaVisiteEdEsami();
				return false;
			}, "Conferma", "Ok");
			object LeftButtonPressed()
			{
				RitornaVisiteEdEsami();
				return false;
			}
		}
		else
		{
			((App)Application.Current).menuView.PopUpSingle(HelpManager.GetContentViewFromKey("Ops, si è verificato un errore!\nTi invitiamo a riprovare più tardi.", TextAlignment.Start), null, null, "Attenzione", "Ok");
		}
	}

	/// <summary>
	/// Replaces the body with a new VisiteView over the same view model, leaving this summary
	/// behind.
	/// </summary>
	private void RitornaVisiteEdEsami()
	{
		((App)Application.Current).menuView.BodyAreaContentView.Content = new VisiteView(visitaViewModel);
	}

	/// <summary>
	/// Counting stops once "ratingSPECShowed" is true. An absent counter starts at 0, so the second
	/// submission stores 2 and sets "canRateSPEC"; later counts of 3, 4 and so on do not set it
	/// again.
	/// </summary>
	private void SetRatingTrigger()
	{
		bool flag = false;
		int num = 0;
		if (Store.ContainsKey("ratingSPECShowed", "allusers"))
		{
			flag = Store.Get<bool>("ratingSPECShowed", "allusers");
		}
		if (!flag)
		{
			if (Store.ContainsKey("nClickInvioForm", "allusers"))
			{
				num = Store.Get<int>("nClickInvioForm", "allusers");
			}
			num++;
			Store.Set<int>("nClickInvioForm", num, "allusers");
			if (num == 2)
			{
				Store.Set<bool>("canRateSPEC", true, "allusers");
			}
		}
	}
}
