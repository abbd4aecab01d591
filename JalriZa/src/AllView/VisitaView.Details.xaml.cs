using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using JalriZa.AllView.Visite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalriZa.BusinessObjects;
using Newtonsoft.Json;
using JalriZa.Masterdetail;
using JalriZa.PCL;
using JalriZa.ViewModels;
using System.Linq.Expressions;
using Plugin.CurrentActivity;

#if __ANDROID__
using Plugin.Permissions;
#endif

namespace JalriZa.AllView
{
    public partial class VisitaView : ContentView, IConfigurationSerializer
	{
		private ContentView GetPopUpView()
		{
			var content = new ContentView();
			content.Content = new CustomLabel
			{
				Text = helps["Esporta"],
				FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
				FontSize = (double)Xamarin.Forms.Application.Current.Resources["fontM"],
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Start,
				Margin = new Thickness(10,10,10,20),
				TextColor = StaticVariables.BLACK
			};

			return content;
		}


        public void AddVisita(Visita visita)
        {
			visiteList.Children.Insert(visiteList.Children.Count-6, new VisitaRicettaView(visita));
        }

		public List<string> GetConfiguration()
		{
			return new List<string>()
			{
				JsonConvert.SerializeObject(prescrizioneVisita)
			};
		}

		public void SetConfiguration(List<string> configuration)
		{
			prescrizioneVisita = JsonConvert.DeserializeObject<PrescrizioneVisita>(configuration[0]);
			Refresh();
	    } 

		public async void BackgroundRefresh()
		{ 
		}

		public async Task VaiRicettaArchiviata()
		{
			await HelpManager.playEffect(false);
			((App)Application.Current).menuView.BodyAreaContentView.Content = new ArchivioVisitaView(visitaViewModel);
		}

		public void SetButtonsVisibilityAndInfoMsg() {
			List<string> actions = visitaViewModel.BtnAbilitatiDettaglio;
			List<string> cascadeActions = visitaViewModel.AltriBtnAbilitatiDettaglio;

			//BUTTONS
			contattaCUPBtn.IsVisible = actions.Contains("ContattaCUP");
			esportaBtn.IsVisible = actions.Contains("EsportaRicetta");
			archiviaBtn.IsVisible = actions.Contains("Archivia");
			dettagliPrenotazioneBtn.IsVisible = actions.Contains("DettaglioPrenotazione");					
			chiamaCUPBtn.IsVisible = actions.Contains("ChiamaCUP");
			//END BUTTONS

			//SLIDE BUTTONS
			chiamaCupBtnSlide.IsVisible = cascadeActions.Contains("ChiamaCUP");
			esportaBtnSlide.IsVisible = cascadeActions.Contains("EsportaRicetta");
			archiviaBtnSlide.IsVisible = cascadeActions.Contains("Archivia");
			richiestaContattoBtnSlide.IsVisible = cascadeActions.Contains("RichiestaContatto");
			altreAzioniBtn.IsVisible = cascadeActions.ToList<string>().Count()>0;
			//END SLIDE BUTTONS

			//INFO MSG
			foreach (string action in actions)
				((App)Application.Current).menuView.infoPopUp += "£" + action;
			foreach (string action in cascadeActions)
				((App)Application.Current).menuView.infoPopUp += "£" + action;
			//END INFO MSG
		}

    }
}
