/*
 * Shows the details of one prescription: its date, the days left, any exemption, the diagnostic
 * question, the list of medicines and its NRE code split across two barcode labels. The
 * prescription comes from the constructor that takes it or from SetConfiguration, which reads back
 * the JSON that GetConfiguration wrote, and both then call Refresh to fill the view. Refresh also
 * wires two taps: one opens a full barcode view and the other shows an export popup whose Ok opens
 * a PDF link. Refresh reads prescrizione, so with the parameterless constructor it works only
 * after SetConfiguration has set it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;
using Plugin.Permissions;
using Xamarin.Forms.Xaml;
using JalriZa.BusinessObjects;
using JalriZa.Masterdetail;
using JalriZa.State;
using JalriZa.PCL;
using Newtonsoft.Json;
using System.Globalization;

namespace JalriZa.AllView
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RicettaView : ContentView, IConfigurationSerializer
	{

		private Prescrizione prescrizione;
		private Dictionary<string, string> helps = HelpManager.GetHelpDict();

		public RicettaView()
		{
			InitializeComponent ();
			Dictionary<string,string> headers = HelpManager.GetHeaderDict();
			((App)Application.Current).menuView.infoPopUp = "DettaglioRicetta";
			((App)Application.Current).menuView.MenuHeader.Text = headers["DettaglioRicetta"];
			AppState.MenuManager.Level = Models.MenuLevel.Primo;
		}

		public RicettaView (Prescrizione p)
		{
			InitializeComponent ();
			Dictionary<string,string> headers = HelpManager.GetHeaderDict();
			this.prescrizione = p;
			((App)Application.Current).menuView.infoPopUp = "DettaglioRicetta";
			((App)Application.Current).menuView.MenuHeader.Text = headers["DettaglioRicetta"];

			Refresh();
		}

		public void SetRefreshStatuTo(bool status) {
		}

		public async Task Refresh(){
			lblDate.Text = prescrizione.DataPrescrizione.ToString("dd/MM/yyyy", new CultureInfo("it-IT"));

			int maxDays = 31;
			// Days left are 31 minus the whole days since the prescription date, counted from
			// midnight. For example, a prescription from 10 days ago gives 21. No lower bound is
			// applied, so after 31 days the value is negative.
			int remainingDays = maxDays - DateTime.Now.Date.Subtract(prescrizione.DataPrescrizione.Date).Days;

			if(prescrizione.Stato == "DISPONIBILE"){
				// The singular " giorno" is used only when exactly one day is left.
				lblDaysLeft.Text = remainingDays.ToString() + (remainingDays == 1 ? " giorno" : " giorni");
				lblBeforeDays.TextColor = StaticVariables.BLACK;
			}	else {
				lblBeforeDays.Text = "Già presa in carico dalla farmacia";
				lblBeforeDays.TextColor = StaticVariables.INFO;
			}
				
			// Any code other than "NE" is shown as an exemption. "NE" hides both the label and its
			// separator.
			if(!prescrizione.CodiceEsenzione.Equals("NE")){
				lblEsenzione.Text = "ESENTE - " + prescrizione.CodiceEsenzione;
			} else{
				lblEsenzione.IsVisible = false;
				esenzioneSeparator.IsVisible = false;
			}

			if (!String.IsNullOrEmpty(prescrizione.QuesitoDiagnostico)) {
				lblQuesitoDiag.Text = prescrizione.QuesitoDiagnostico;
			} else{
				lblQuesitoDiag.IsVisible = false;
				lblQuesitoDiagnosticoTitle.IsVisible = false;
				quesitoDiagnosticoSeparator.IsVisible = false;
			}

			// The text uses " farmaco" only when the count is exactly 1.
			int count = prescrizione.Farmaci.Count();
			lblNFarmaci.Text = "In questa ricetta hai " + count.ToString() + (count == 1 ? " farmaco" : " farmaci");

			foreach (var farmaco in prescrizione.Farmaci) {
				AddFarmaco(farmaco);
			}

			// The barcode gets the current width of the main page, although SetBarcode does not
			// read it.
			SetBarcode(prescrizione.NRE, ((App)Application.Current).MainPage.Width);
			AttachEvent();
		}

		private void AttachEvent() {
			TapGestureRecognizer tap1 = new TapGestureRecognizer();
			tap1.Tapped += async (s, e) => 
			{
				await HelpManager.playEffect(false);
				// History is pushed before the body content is replaced, so going back can return
				// to this view.
				HistoryManager.Push();
				((App)Application.Current).menuView.BodyAreaContentView.Content = new BarCodeView(prescrizione.NRE);
			};
			GestureManager.AddGesture(barcodeDetail,tap1);

			TapGestureRecognizer tap2 = new TapGestureRecognizer();
			tap2.Tapped += async (s, e) => 
			{
				await HelpManager.animateView(lblEsporta);
				string url = BackendManager.RVE21_GetPDFPrescriptionRequest(prescrizione.NRE, AppState.CurrentCF);
				((App)Application.Current).menuView.PopUpSingle(GetPopUpView(), () => 
				{
					Device.OpenUri(new Uri(url)); 
					return false; //nascondi la modal
				}, 
				null, "Attenzione", "Ok");
			};
			GestureManager.AddGesture(gridEsporta,tap2);
		}

		public void SetBarcode(string NRE, double width){
			// The first 5 characters and the next 10 go to separate barcodes. The NRE therefore
			// needs at least 15 characters, or Substring throws.
			string NRE1 = NRE.Substring(0,5);
			string NRE2 = NRE.Substring(5,10);
			barcode1.Text = "*" + NRE1 + "*";
			barcodeNum.Text = "*" + NRE1 + "* / *" + NRE2 + "*";
			barcode2.Text = "*" + NRE2 + "*";
		}

		private ContentView GetPopUpView(){
			ContentView output = new ContentView{};
			output.Content = new CustomLabel{ 
				Text = helps["Esporta"], 
				FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform], 
				FontSize = (double)Application.Current.Resources["fontM"], 
				HorizontalOptions = LayoutOptions.Center, 
				VerticalOptions = LayoutOptions.Start, 
				TextColor = StaticVariables.BLACK, 
				Margin = new Thickness(10,10,10,20)
			};
			return output;

		}

		public void AddFarmaco(Farmaco farmaco){
			// Each medicine is inserted before the last child of the list, so that child stays at
			// the bottom.
			farmaciList.Children.Insert(farmaciList.Children.Count - 1, new FarmacoRicettaView(farmaco,prescrizione.NotaAIFA));
		}

		public List<string> GetConfiguration()
		{
			List<string> toRet = new List<string>();
			// The configuration is a one-item list holding the prescription as JSON.
			// SetConfiguration reads it back from index 0.
			toRet.Add(JsonConvert.SerializeObject(prescrizione));
			return toRet;
		}

		public void SetConfiguration(List<string> configuration)
		{
			prescrizione = JsonConvert.DeserializeObject<Prescrizione>(configuration[0]);
			Refresh();
		}

		public async void BackgroundRefresh()
		{
		}
	}
}
