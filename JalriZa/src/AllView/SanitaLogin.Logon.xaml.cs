using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PerpetualEngine.Storage;
#if __ANDROID__
using Android.Content;
using Android.OS;
using Android.Webkit;
using JaltaRia.AuthenticationSdk;
#endif
using Newtonsoft.Json.Linq;
using JalriZa.PCL;
using JalriZa.State;
using XLabs.Platform.Services;
using JalriZa.AllView.Onboarding;
using JalriZa.Masterdetail;

namespace JalriZa.AllView
{
	public partial class SanitaLogin : ContentPage
	{
        async void OnLogon(object sender, EventArgs e)
        {
	        AppState.FromSpid = false;
	        AppState.FromCie = false;
	        // Be sure that every input is in the right format or return error
	        if (!await PerformInputValidation())
	        {
		        return;
	        }

            string cf = txtCF.Text.ToUpper().Replace(" ", "");
            string pwd = txtPassword.Text;

                if (agg != null && agg.obbligatorio)
                {                    
					await ShowUpdateAlert();
                    return;
                }
            act = await ShowLoading(cf);      
            ManageVersionsUpdates(cf);
            if (Reachability.InternetConnectionStatus() == NetworkStatus.NotReachable)
            {
                GoOffline(cf, pwd, "NoNetwork");
                return;
            }
            
            

            try
            {
	            
                JObject resp = await BackendManager.RVE1_PhysicianAuthentication(cf, pwd, cf, cf);
                // If the physician is authenticated on the Backend and also the user is authenticated --> proceede
                if (resp != null && !String.IsNullOrEmpty(AppState.Token))
                {
                    Store.SetEncrypted("previousCF", cf.ToUpper(), "allusers");
                    Store.Copy(cf.ToUpper());

                    // Add new CF to the saved list
                    addCFToList(cf.ToUpper());

                    // Save the CF and the password for future logon
                    Store.SetEncrypted("pwd", CryptUtility.ComputeHash(pwd), cf);
                    AppState.CurrentCF = cf;
                    AppState.LoginCF = cf;
					AppState.IsUtentePrincipale = true;
                    // Get some info about the user we have just logged in
                    String assistance = await BackendManager.GetAssistance(cf);
                    if(!AppState.Servito && !AppState.Tutore)
                    {
						await ShowAlert("Attenzione", assistance);
						ReturnToLogin();
						return;
                    }

                    // we have to check whether the user is tutor of other people. If yes, the tutelati are fetched (we do not save anything yet).
                    await ManageRelations(cf);
                    
					bool hasUserBeenAuthenticated = await BackendManager.RetrievePatientData(cf, act);
					if (Store.ContainsKey("FromAppFase1Specialistica", AppState.CurrentCF))
					{
	                    Store.Delete("prescrizioniVisite", AppState.CurrentCF);
	                    Store.Delete("History_Date_Visite", AppState.CurrentCF);
						if (AppState.Tutore)
						{
							foreach (string cfTutelato in AppState.Tutelati)
							{
			                    Store.Delete("prescrizioniVisite", cfTutelato);
			                    Store.Delete("History_Date_Visite", cfTutelato);
							}
						}
	                    Store.Delete("FromAppFase1Specialistica", AppState.CurrentCF);
					}

					await ControlliSpecialistica(cf);

                    await BackendManager.RetrivePhysicianData(cf, act);
                    string mpi = Store.GetEncrypted("patientMPI", cf);// Set previously in RetrivePatientData
                    

                    await checkConsensi(cf, mpi);
					if (!AppState.Consensi.BackendIsWorking && !AppState.Consensi.ContainedInStore) {
						await ShowAlert("Attenzione", helps["NoNetwork"]);
						ReturnToLogin();
						return; 
					}

                    // Check the status code that we received from our backend. If it is OK --> proceed to Main page
                    if (hasUserBeenAuthenticated == true)
                    {
                        // Perform other stuff
                        await ProceedToMainPage(act);
                    }
                    else
                    {
                        GoOffline(cf, pwd, "UknownError");
                    }
                }
                // Login error
                else
                {
                    if (resp != null && resp["codiceEsito"] != null)
                    {
                        string value = resp["codiceEsito"].Value<string>();
                        if (value != null)
                        {
                            switch (value)
                            {
                                case "ERR_00056":
                                    await SwitchMainPage.Switch(new PasswordScadutaPage(resp["otl"].Value<string>()));
                                    break;
                                case "ERR_00064":
                                    await ShowAlert("Attenzione", helps["ProvatoTroppePassword"]);
                                    ReturnToLogin();
                                    break;
                                case "ERR_00063":
                                    await ShowAlert("Attenzione", helps["ErroreAutenticazione"]);
                                    ReturnToLogin();
                                    break;
                                case "ERR_00054":
                                    await ShowAlert("Attenzione", helps["ErroreAutenticazione"]);
                                    ReturnToLogin();
                                    break;
                                default:
                                    await ShowAlert("Attenzione", helps["ErroreAutenticazione"]);
                                    ReturnToLogin();
                                    break;
                            }
                        }
                        else
                        {
                            await ShowAlert("Attenzione", helps["UknownError"]);
                            ReturnToLogin();
                        }
                    }
                    else
                    {
                        GoOffline(cf, pwd, "UknownError");
                    } 
                }
                
            }
            catch (Exception)
            {
                GoOffline(cf, pwd, "UknownError");
            }
        }

		public static async Task ControlliSpecialistica(string cf) {
			
			// Se Updated, segnalo l'update a true
			if (Store.Get<bool>("AppUpdated", "allusers")) {
				if (!Store.ContainsKey("UpdateSpecialistica", AppState.CurrentCF)) {
					Store.Set<bool>("UpdateSpecialistica", true, AppState.CurrentCF);
				}
			}
			else {
				if (!Store.ContainsKey("UpdateSpecialistica", AppState.CurrentCF)) {
					Store.Set<bool>("UpdateSpecialistica", false, AppState.CurrentCF);
				}
			}
		}


		public static async Task ManageRelations(string cf) {

			List<string> oldTutelati = new List<string>();
			if (Store.ContainsKey("ListaTutelati", cf))
			{
				oldTutelati = Store.Get<List<string>>("ListaTutelati", cf);
			}

			if (AppState.Tutore)
			{
				await BackendManager.GetRelations(cf);   //Mi salva in AppState.Tutelati
			}

			foreach (String cfTutelato in oldTutelati)
			{
				if (!AppState.Tutelati.Contains(cfTutelato))
				{
					Store.DeleteSavedData(cfTutelato + cf);
				}
			}

		}



		public static async Task ProceedToMainPage(ActivityIndicatorView act = null) {

			if (AppState.Consensi.C1) {
				await BackendManager.RetriveRicetteData(AppState.CurrentCF, act);
				await BackendManager.RetrieveVisiteData(AppState.CurrentCF, act);
				Store.Set<string>("LastUpdate", DateTime.Now.ToString(), AppState.CurrentCF);
			}
			else {
				Store.DeleteSavedData(AppState.CurrentCF);
			}

			RemoveAndroidCookies();
			if (!Store.ContainsKey("Onboarding", AppState.CurrentCF))
			{
				await SwitchMainPage.Switch(new Benvenuto());
			}
			else 
			{
				await SwitchMainPage.Switch(new MasterPage());
			}

			String cfNotification = AppState.CurrentCF;
			String mpiNotification = "";
			if (Store.ContainsKey("patientMPI", cfNotification))
			{
				mpiNotification = Store.GetEncrypted("patientMPI", cfNotification);
			}
			await RegisterForNotification(cfNotification, mpiNotification);
			foreach (String cf in AppState.Tutelati)
			{
				cfNotification = cf;
				if (Store.ContainsKey("patientMPI", cfNotification))
				{
					mpiNotification = Store.GetEncrypted("patientMPI", cfNotification);
				}
			}
			await FetchForRecipesInBackground(AppState.CurrentCF, act);
		}

		public static async Task checkConsensi(string cf, string mpi)
        {
            JObject vecchiConsensi = AppState.Consensi.ValueInStore(cf);
            await BackendManager.ITI67_GetConsensi(mpi, cf);

	        bool check1 = AppState.Consensi.C1;
			bool check2 = AppState.Consensi.C3;
            

			//Se prima avevo il consenso alla pec ma ora non ce l'ho più, deve fare ritelefonata
			if (vecchiConsensi != null && (bool)vecchiConsensi["c3"] && !check2)
			{
			    Store.DeleteSavedData(cf);
			}
			//Se adesso ho il consenso ma prima no, ricarico il docuemnto di riferimento
			if (vecchiConsensi != null && !(bool)vecchiConsensi["c3"] && check2)
			{
				Store.Set<DateTime>("ITI67_Date", DateTime.Now.AddDays(-StaticVariables.SearchRangeInDays), cf);
				Store.Delete("FirstDownload", cf);
				Store.Delete("History_Date", cf);
				Store.Delete("History_Date_Visite", cf);
			}

		}



        void ReturnToLogin()
        {
	        act.IsVisible = false;
	        MyAccessibilityManager.SetAccessibility(mainScroll, true);
		}


		public static async Task FetchForRecipesInBackground(string username, ActivityIndicatorView act = null)
        {

			if (!Store.ContainsKey("FirstDownload", username)) { //se è la prima volta che lancio in background l'app, mi scarico lo storico delle ricette dal backend
				Store.Set<DateTime>("ITI67_Date", StaticVariables.FIRST_DATE_RICETTE, username);

				bool conta = false;
				for (int count = 0; !conta && count < 10; count ++ )
				{//faccio fino a 10 tentativi, aspettando tra uno tentativo fallito e l'altro di 5 secondi (con la Task.Delay) 
					await Task.Delay(5000);
					conta = await BackendManager.RetriveRicetteDataHistory(username, act);
				}

				if (conta && AppState.Consensi.C1 && AppState.Token != null) {//se sono_riuscito a scaricare le ricette e c'è il consenso1, dico di non scaricarsi più lo storico per sempre
					Store.Set<string>("FirstDownload", "1", username);
					MessagingCenter.Send<string>("", "Refresh");
				}
			}
			else { //se non è la prima volta, mi riscarico la ricetta con la data di interesse
                await BackendManager.RetrievePatientData(username, act, true);
                await BackendManager.RetrivePhysicianData(username, act, true);
                MessagingCenter.Send<string>("", "Refresh");
			}
		}

		/// <summary>
		/// Aggiorna la registrazione del dispositivo per le notifiche, se abilitate
		/// </summary>
		/// <param name="cf">The code fiscal of the user</param>
		/// <param name="mpi">The master patient index of the user</param>
		/// <returns></returns>
		public static async Task RegisterForNotification(string cf, String mpi)
        {
            try
            {
                if (Store.ContainsKey("notification_enable", AppState.CurrentCF) && Store.Get<bool>("notification_enable", AppState.CurrentCF))
                {
                    Backend.Notification.NotificationRegisterClient nrc = new Backend.Notification.NotificationRegisterClient();

                    try
                    {
                        await nrc.UpdateRegisterDeviceAsync();
                    }
                    catch (Backend.Notification.NotificationException.CreateNotificationException)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

		/// <summary>
		/// Workaround che permettere di disconnettere correttamente i PersistentCookie webkit di android, se no
		/// la seconda volta che si fa logon in spid poi dà buggato
		/// </summary>
		public static void RemoveAndroidCookies() {
			if ((int)Build.VERSION.SdkInt >= 21) {
				// Do something for lollipop and above versions
				CookieManager.Instance.RemoveAllCookies(null);
			}
			else {
				// do something for phones running an SDK before lollipop
				var cookieSyncManager = CookieSyncManager.CreateInstance(Forms.Context);
				cookieSyncManager.StartSync();
				CookieManager.Instance.RemoveAllCookie();
				cookieSyncManager.StopSync();
			}
		}

		static void ManageVersionsUpdates(string username)
        {
            //Controlla se il campo APP_VERSION è presente o se è diverso da StaticVariables.VERSIONE e in tal caso lo aggiorna

            if (!Store.ContainsKey("APP_VERSION", "") || Store.Get<string>("APP_VERSION", "") != StaticVariables.VERSIONE)
            {
 
                Store.Set<string>("APP_VERSION", StaticVariables.VERSIONE, "");
            }
			
        }

        void addCFToList(string CF)
        {
            if (Store.ContainsKey("listCF", "allusers"))
            {
                List<string> lista = Store.Get<List<string>>("listCF", "allusers");
                if (!lista.Contains(CF))
				{   //se non contiene già il nuovo CF, lo aggiunge alla lista
                    lista.Add(CF);
                    Store.Set<List<string>>("listCF", lista, "allusers");
                }
            }
            else
            {
                List<string> lista1 = new List<string>();
                lista1.Add(CF);
                Store.Set<List<string>>("listCF", lista1, "allusers");
            }
        }

        async void hideShowPassword(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);

            txtPassword.IsPassword = !txtPassword.IsPassword;
            if (txtPassword.IsPassword)
            {
                btnHideShow.Text = "y";
                lblHideShow.Text = "Mostra";
            }
            else
            {
                btnHideShow.Text = "z";
                lblHideShow.Text = "Nascondi";
            }
        }

        async void goToForgotPassword(object sender, EventArgs e)
        {

            await HelpManager.playEffect(false);
            App.Current.MainPage = new RecuperaPasswordPage();
        }

        public async Task ShowAlert(string title, string text, string buttonText = "ok")
        {
            PopUpTitle.Text = HelpManager.CapitalizeFirst(title);
            PopUpText.Text = text;
            PopUpButton.Text = HelpManager.CapitalizeFirst(buttonText);
            PopUp.IsVisible = true;
            LoadingOverlay.IsVisible = true;
            PopUp.VerticalOptions = LayoutOptions.Center;

			MyAccessibilityManager.SetAccessibility(mainScroll, false);
			await semaphore.WaitAsync();
			MyAccessibilityManager.SetAccessibility(mainScroll, true);
		}
        public async Task ShowUpdateAlert()
        {
            PopUpTitle.Text = HelpManager.CapitalizeFirst(agg.titolo);
            PopUpText.Text = HelpManager.CapitalizeFirst(agg.testo);
            PopUp.IsVisible = true;
            LoadingOverlay.IsVisible = true;
            PopUp.VerticalOptions = LayoutOptions.Center;
            GotoStoreButton.IsVisible = true;
            GoToStoreClose.IsVisible = agg.obbligatorio;
            PopUpButton.IsVisible = false;
            popUpClose.IsVisible = !agg.obbligatorio;

			MyAccessibilityManager.SetAccessibility(mainScroll, false);
			await semaphore.WaitAsync();
			MyAccessibilityManager.SetAccessibility(mainScroll, true);
		}

		public void CloseAlert()
        {
            PopUp.IsVisible = false;
            LoadingOverlay.IsVisible = false;
        }
        private async Task<ActivityIndicatorView> ShowLoading(string cf)
        {
            if (Store.ContainsKey("ITI67_Date", cf) || Store.ContainsKey("First_message", cf))
            {
                act.Text = helps["logon1"];
                act.Description = "";
            }
            else
            {
                act.Text = helps["logon2"];
                act.Description = helps["logon3"];
                Store.Set<string>("First_message", "1", cf);
            }
            
            act.IsVisible = true;
	        MyAccessibilityManager.SetAccessibility(mainScroll, false);

			return act;
        }

        private async void GoOffline(string cf, string pwd, string text = "NoNetwork")
        {
            if ((Store.ContainsKey("pwd", cf) && Store.GetEncrypted("pwd", cf) == CryptUtility.ComputeHash(pwd))
                && Store.ContainsKey("medicoCRM", cf) && Store.ContainsKey("Servito", cf) && Store.ContainsKey("Tutore", cf))
            {
                // Everything is ok: proceed to main page
                AppState.CurrentCF = cf;
                AppState.LoginCF = cf;
                AppState.IsUtentePrincipale = true;
                AppState.Consensi.LoadFromstore(cf);
                AppState.Servito = Store.Get<bool>("Servito", cf);
                AppState.Tutore = Store.Get<bool>("Tutore", cf);
                if (Store.ContainsKey("PrenotazioneVisite", cf))
                {
                    AppState.PrenotazioneVisite = Store.Get<bool>("PrenotazioneVisite", cf);
                }
                if (Store.ContainsKey("MainTutelatiPrenotazioneVisite", cf))
                {
                    AppState.MainTutelatiPrenotazioneVisite = Store.Get<bool>("MainTutelatiPrenotazioneVisite", cf);
                }
                if (Store.ContainsKey("ListaTutelati", cf))
                {
                    AppState.Tutelati = Store.Get<List<string>>("ListaTutelati", cf);
                }
                if (!Store.ContainsKey("Onboarding", AppState.CurrentCF))
                {
                    await SwitchMainPage.Switch(new Benvenuto());
                }
                else
                {
                    await SwitchMainPage.Switch(new MasterPage());
                }
                ((App)Application.Current).menuView.SetOffline(true, text);
            }
            else
            {
                if (Store.ContainsKey("pwd", cf) && Store.GetEncrypted("pwd", cf) != CryptUtility.ComputeHash(pwd))
                {
                    await ShowAlert("Attenzione", helps["ErroreAutenticazione"]);
                    await SwitchMainPage.Switch(new Login());
                }
                else
                {
                    await ShowAlert("Attenzione", helps[text]);
                    await SwitchMainPage.Switch(new Login());
                }
            }
        }
        
		private void LblNonSoAccedere_Clicked(object sender, EventArgs e)
        {
            try
            {
                Device.OpenUri(new Uri("https://health-portal.example/site/verifica-dati/home.php"));
            }
            catch { }
        }

		protected override bool OnBackButtonPressed()
		{
			App.Current.MainPage = new Login();
			return true;
		}

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
        }
    }
}
