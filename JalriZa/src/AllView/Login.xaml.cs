/*
 * Code-behind for the login page: it shows popups and a loading indicator, navigates to the FAQ
 * and password-recovery pages, and lets a user sign in offline after a network error. Static
 * helpers run after a login and reconcile data kept in Store with fresh backend results, deciding
 * what saved data to delete or download again. Store keys are scoped by a per-user string (cf or
 * username), by "allusers" for device-wide flags, or by an empty scope for the app version. The
 * popup methods await the shared semaphore, so the calling flow resumes only when that semaphore
 * is released elsewhere.
 */
using Android.Content;
using JalriZa.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Webkit;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using JalriZa.PCL;
using JalriZa.State;
using System.Net.Http;
using Plugin.Messaging;
using JalriZa.Masterdetail;
using Refractored.XamForms.PullToRefresh;
using Exception = System.Exception;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JalriZa.BusinessObjects;

namespace JalriZa.AllView
{
	public partial class Login : ContentPage
	{
		/// <summary>
		/// Sets FaqPage as the main page first and only then awaits its Initialization task, so the
		/// page is already on screen while it loads.
		/// </summary>
		private async void openFaq(object sender, EventArgs e)
		{

			await HelpManager.playEffect(false);
			var page = new FaqPage ();
			Application.Current.MainPage = page;
			await page.Initialization;
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();
			versione.Text = $"vers. {StaticVariables.VERSIONE}";
			//Accessibilità
			AutomationProperties.SetIsInAccessibleTree(stkVers, true);
			AutomationProperties.SetName (stkVers, AppVersionReader());

			// On a first run, or while FirstLogonShown is false, the flag is set and AppUpdated
			// defaults to false only if it is missing; on any later run a missing AppUpdated is
			// written as true.
			if (!Store.ContainsKey("FirstLogonShown", "allusers") || !Store.Get<bool>("FirstLogonShown", "allusers"))
			{
				Store.Set<bool>("FirstLogonShown", true, "allusers");
				if (!Store.ContainsKey("AppUpdated", "allusers"))
					Store.Set<bool>("AppUpdated", false, "allusers");
			}
			else if (!Store.ContainsKey("AppUpdated", "allusers"))
			{
				Store.Set<bool>("AppUpdated", true, "allusers");
			}

			// The notice is kept in the agg field because ShowUpdateAlert reads its title, text
			// and mandatory flag; OnAppearing then stays suspended on the semaphore inside that
			// alert.
			agg = LoginSingleton.getAggiornamento();
			if (agg != null)
				await ShowUpdateAlert();
		}

		public static async Task ControlliSpecialistica(string cf)
		{

			// This flag is keyed by AppState.CurrentCF, not by the cf parameter, and is written
			// only once: true if AppUpdated is set, otherwise false.
			if (Store.Get<bool>("AppUpdated", "allusers") && !Store.ContainsKey("UpdateSpecialistica", AppState.CurrentCF))
					Store.Set<bool>("UpdateSpecialistica", true, AppState.CurrentCF);
			else if (!Store.ContainsKey("UpdateSpecialistica", AppState.CurrentCF))
				Store.Set<bool>("UpdateSpecialistica", false, AppState.CurrentCF);
			
			// With no saved ULSS the code stays empty, so checkRegione is found only if a SELRIVO
			// entry has an empty Codice.
			var currentUlssCode = "";
			if (Store.ContainsKey ("ULSS", cf))
				currentUlssCode = Store.GetEncrypted ("ULSS", cf);
			var checkRegione = AziendeULSS.SELRIVO.Where (x => x.Codice == currentUlssCode).FirstOrDefault ();
			if (checkRegione != null)
            {
				//SELRIVO
				if (!Store.ContainsKey("CUP", cf) || String.IsNullOrEmpty(Store.GetEncrypted("CUP", cf)))
				{
					
					// The first structure becomes the CUP only when the entry lists a single
					// ListaULSS; for example, one item stores ListaULSS[0].Codice, while three
					// items leave the CUP unset.
					if (String.IsNullOrEmpty(currentUlssCode) || 
					    		!AziendeULSS.SELRIVO.Where (x => x.ListaULSS.Count > 1).
					    Select (x => x.Codice).Contains(currentUlssCode))
					{
						//se c'è una sola ulss salvo quella dell' struttura singola e basta (Monzambano)
						checkRegione.ListaULSS[0].Selezionato = true;
						//salvare cup
						Store.SetEncrypted("CUP", checkRegione.ListaULSS[0].Codice, cf);
					}
				}
				else
				{
					// se presente verificare che sia in lista struttura regionale
					var CUP_salvato = AziendeULSS.SELRIVO.Where (x => x.Codice == currentUlssCode).FirstOrDefault().ListaULSS.Where (x => x.Codice == Store.GetEncrypted ("CUP", cf)).FirstOrDefault ();
					// A saved CUP that is not among the structures of the current ULSS entry is
					// blanked, and the booking first-access marker is deleted with it.
					if (CUP_salvato == null)
					{
						//azzerare cup                       
						Store.SetEncrypted("CUP", "", cf);
						//**RESET Prenotazione
						Store.Delete("FirstAccessVisiteEsami", cf);
					}
				}
            }
		}

		public static async Task ManageRelations(string cf)
		{

			// The previous dependants list is read before the backend call so it can be compared
			// with AppState.Tutelati afterwards.
			List <string> oldTutelati = new List<string>();
			if (Store.ContainsKey("ListaTutelati", cf))
				 oldTutelati = Store.Get<List<string>>("ListaTutelati", cf);

			// Relations are fetched only for guardians; otherwise the cleanup compares against
			// whatever AppState.Tutelati already holds.
			if (AppState.Tutore)
			{
				await BackendManager.GetRelations(cf);
			}

			//pulisco le vecchie relazioni
			foreach (var tut in oldTutelati)
			   if(!AppState.Tutelati.Contains(tut))
				Store.DeleteSavedData(tut);
		
		}

		/// <summary>
		/// Compares the stored consents, captured before the backend refresh, with the new C3
		/// value; with no stored consents (null), neither branch runs.
		/// </summary>
		public static async Task checkConsensi(string cf, string mpi)
		{

			//verifico vecchi consensi
			var vecchiConsensi = AppState.Consensi.ValueInStore(cf);
			await BackendManager.ITI67_GetConsensi(mpi, cf);
			var c1 = AppState.Consensi.C1;
			var c3 = AppState.Consensi.C3;
			//verifico se consenso dematerializzata c'era
			// e nel frattempo è stato revocato
			if (vecchiConsensi != null && vecchiConsensi["c3"].Value<bool>() && !c3)
				Store.DeleteSavedData(cf);
			//se il consenso dematerializzata è stato dato
			//forzo la scaricata dei dati a 10 anni
			if (vecchiConsensi != null && !vecchiConsensi["c3"].Value<bool>() && c3)
			{
				// Moves the download window back SearchRangeInDays days from now and drops the
				// history markers, so the next fetches download the whole range again.
				Store.Set<DateTime>("ITI67_Date", DateTime.Now.AddDays(-StaticVariables.SearchRangeInDays), cf);
				Store.Delete("FirstDownload", cf);            
				//forzo anche la retrive che ciclo in background
				Store.Delete("History_Date", cf);
				Store.Delete("History_Date_Visite", cf);
			}

		}

		/// <summary>
		/// Only hides the loading indicator; the page itself stays unchanged.
		/// </summary>
		private void ReturnToLogin()
		{
			
			act.IsVisible = false;
					
		}

		/// <summary>
		/// The first download starts at FIRST_DATE and is marked done only after a success with C1
		/// consent and a token; otherwise the next call repeats the full download.
		/// </summary>
		public static async Task FetchForRecipesInBackground(string username, ActivityIndicatorView act)
		{
			if(!Store.ContainsKey("FirstDownload", username))
			{
				Store.Set<DateTime>("ITI67_Date", StaticVariables.FIRST_DATE, username);
				bool res = false;

				// Up to 10 attempts, each preceded by a 5-second delay, so a run that fails every
				// time spends about 50 seconds waiting.
				for(int count=0;!res && count<10; count++)
				{
					await Task.Delay(5000);
					res = await BackendManager.RetriveRicetteDataHistory(username, act);
				}

				if(res && AppState.Consensi.C1 && AppState.Token != null){
					
					Store.Set<string>("FirstDownload", "1", username);
					MessagingCenter.Send<String> ("", "Refresh");
				}
               
			}
			else
			{
				// Once the first download is done, later calls refresh patient and physician data
				// and then broadcast Refresh.
				await BackendManager.RetrievePatientData(username, act, true);               
				await BackendManager.RetrivePhysicianData(username, act, true);
				MessagingCenter.Send<String> ("", "Refresh");
			}

		}

		/// <summary>
		/// Hack for versions lower thant API 21
		/// </summary>
		public static void RemoveAndroidCookies()
		{
			// API 21 and later clear cookies directly with no callback; older versions need
			// CookieSyncManager to bracket the removal.
			if ((int)Build.VERSION.SdkInt >= 21)
			{
				CookieManager.Instance.RemoveAllCookies(null);
			}
			else
			{
				var cookieSyncMngr = CookieSyncManager.CreateInstance(Xamarin.Forms.Forms.Context);
				cookieSyncMngr.StartSync();
				var cookieManager = CookieManager.Instance;
				cookieManager.RemoveAllCookie();
				cookieSyncMngr.StopSync();

			}
		}

		private static void ManageVersionsUpdates(string username)
		{
			// Writes the current version whenever the stored one is missing or different; nothing
			// else depends on the comparison here.
			if (!Store.ContainsKey("APP_VERSION", "") || Store.Get<string>("APP_VERSION", "") != StaticVariables.VERSIONE)
			{
				//Update the AppVersion variable
					Store.Set<string>("APP_VERSION", StaticVariables.VERSIONE, "");
			
			}

		}
        
        private void addCFToList(String CF)
		{
			// Keeps the device-wide list free of duplicates and saves it again only when a new
			// code was added.
			if (Store.ContainsKey("listCF", "allusers"))
			{
				var listcf = Store.Get<List<String>>("listCF", "allusers");
				if (!listcf.Contains(CF))
				{
					listcf.Add(CF);
					Store.Set<List<String>>("listCF", listcf, "allusers");
				}
			}
			else
			{
				var listaCF = new List<String>();
				listaCF.Add(CF);
				Store.Set<List<String>>("listCF", listaCF, "allusers");
			}


		}


		private async void goToForgotPassword(object sender, EventArgs e)
		{
			await HelpManager.playEffect(false);
			Application.Current.MainPage = new RecuperaPasswordPage();
		}

		public async Task ShowAlert(string title, string text, string buttonText = "ok")
		{

			PopUpTitle.Text = HelpManager.CapitalizeFirst(title);
			PopUpText.Text = text;
			PopUpButton.Text = HelpManager.CapitalizeFirst(buttonText);
			PopUp.IsVisible = true;
			LoadingOverlay.IsVisible = true;
			PopUp.VerticalOptions = LayoutOptions.Center;

			// The dimmed background is shown only after the semaphore wait returns.
			await semaphore.WaitAsync ();
			PupUpBackground.IsVisible = true;
		}

		public async Task ShowUpdateAlert()
		{
			// For a mandatory update only the store-close button is offered; for an optional one
			// only the plain close button is offered.
			PopUpTitle.Text = HelpManager.CapitalizeFirst(agg.titolo);
			PopUpText.Text = HelpManager.CapitalizeFirst(agg.testo);
			PopUp.IsVisible = true;
			LoadingOverlay.IsVisible = true;
			PopUp.VerticalOptions = LayoutOptions.Center;
			GotoStoreButton.IsVisible = true;
			GoToStoreClose.IsVisible = agg.obbligatorio;
			PopUpButton.IsVisible = false;
			popUpClose.IsVisible = !agg.obbligatorio;

			PupUpBackground.IsVisible = true;

			await semaphore.WaitAsync();
		}


		/// <summary>
		/// Hides the popup layers but does not release the semaphore.
		/// </summary>
		public void CloseAlert()
		{
			PopUp.IsVisible = false;
			LoadingOverlay.IsVisible = false;
			PupUpBackground.IsVisible = false;
		}

		private async Task<ActivityIndicatorView> ShowLoading(string cf){
			
			//se l'utente è stato già loggato almeno una volta
			//oppure se l'utente ha già provato a riscaricare almeno una volta
			if(Store.ContainsKey("ITI67_Date", cf) || Store.ContainsKey("First_message", cf))
			{
				act.Text = helps ["logon1"];
				act.Description = "";
			}else{
				act.Text = helps ["logon2"];
				act.Description = helps ["logon3"];
				Store.Set<string>("First_message", "1", cf);
			}
			
			act.IsVisible = true;

			// Returns the page's shared indicator, the same one ReturnToLogin hides.
			return act;
		}

		//nel caso di errore di rete controlla se può accedere con credenziali offline
		private async void GoOffline(string cf, string pwd, string text = "NoNetwork")
		{
			//controllare se l'username esiste come utente e se la password è uguale
			if(Store.ContainsKey("pwd", cf) && 
			   Store.GetEncrypted("pwd", cf) == CryptUtility.ComputeHash(pwd) &&
			   Store.ContainsKey("medicoCRM", cf) && Store.ContainsKey("Servito", cf) &&
			   Store.ContainsKey("Tutore", cf)
			   ){
				// Offline entry needs a matching stored password hash plus the saved medicoCRM,
				// Servito and Tutore keys; AppState is then restored from the values saved at the
				// last login.
				AppState.CurrentCF = cf;
				AppState.LoginCF = cf;
				AppState.IsUtentePrincipale = true;
                AppState.Consensi.LoadFromstore(cf);
				//prendere i dati di quando è stato loggato l'ultima volta
				AppState.Servito = Store.Get<bool>("Servito", cf);
				AppState.Tutore = Store.Get<bool>("Tutore", cf);
				if (Store.ContainsKey ("PrenotazioneVisite", cf))
					AppState.PrenotazioneVisite = Store.Get<bool> ("PrenotazioneVisite", cf);
				if (Store.ContainsKey ("MainTutelatiPrenotazioneVisite", cf))
					AppState.MainTutelatiPrenotazioneVisite = Store.Get<bool> ("MainTutelatiPrenotazioneVisite", cf);
				if (Store.ContainsKey ("ListaTutelati", cf))
					AppState.Tutelati = Store.Get<List<string>> ("ListaTutelati", cf);
				//prosegue nell'utilizzo dell'app con i dati che ha
				await SwitchMainPage.Switch(new MasterPage());
				((App)Application.Current).menuView.SetOffline(true, text);
			}else if(Store.ContainsKey("pwd", cf) && 
			   Store.GetEncrypted("pwd", cf) != CryptUtility.ComputeHash(pwd)){
				
				// A known user with a different password hash gets the authentication error, then
				// a fresh login page.
				await ShowAlert("Attenzione", helps["ErroreAutenticazione"], "ok");
				
				await SwitchMainPage.Switch(new Login());
			}else{
				
				// An unknown user sees the message for the given text key, which defaults to
				// NoNetwork.
				await ShowAlert("Attenzione", helps[text], "ok");
				
				await SwitchMainPage.Switch(new Login ());
			}
		}

		void LblNonSoAccedere_Clicked(object sender, EventArgs e)
		{
			// Any failure to open the link is ignored, so the tap simply does nothing.
			try
			{
				Device.OpenUri(new System.Uri("https://health-profile.example/site/verifica-dati/home.php"));
			}
			catch
			{
			}
		}

		/// <summary>
		/// Restituisce versione leggibile per AppVersion a screen reader
		/// es: 2.0.3 restituisce "versione 2 punto 0 punto 3".
		/// </summary>
		/// <returns></returns>
		private string AppVersionReader()
		{
			// For example, version 2.0.3 becomes "versione 2 punto 0 punto 3".
			return ("versione " + StaticVariables.VERSIONE).Replace(".", " punto ");
		}
	}
}
