/*
 * Runs a SPID or CIE sign-in inside an authentication web view and, on success, turns the returned
 * profile into login state for the app. The constructor sets certificate validation and client
 * settings, clears the stored session, then starts authentication with the provider chosen by
 * AppState.FromCie. The success handler hides the view, stores contact data encrypted under cf,
 * and runs ProceedWithLogin, which fills AppState and calls backend and SanitaLogin steps in a
 * fixed order before opening the main page. Failures, the back button and the back tap replace
 * MainPage with a new Login page.
 */
using JaltaRia.AuthenticationSdk;
using JaltaRia.AuthenticationSdk.Session;
using JaltaRia.AuthenticationSdk.Controls;
using JaltaRia.AuthenticationSdk.Model;
using Newtonsoft.Json;
using JalriZa.Droid;
using JalriZa.Masterdetail;
using JalriZa.PCL;
using JalriZa.State;
using Splat;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace JalriZa.AllView {
	[Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class SpidLogin : ContentPage {

		/// <summary>
		/// The error alerts index this dictionary with "ErroreAutenticazioneSpid", so that key must
		/// exist or the indexer throws KeyNotFoundException.
		/// </summary>
		private Dictionary<String, String> helps = HelpManager.GetHelpDict();


		public SpidLogin()
		{
			this.InitializeComponent();
			// ServicePointManager is static, so this callback applies process-wide, not only to
			// this page.
			SetSSLChainVerificatioError();
			SetupClienAuth();
			authenticationView.OnAuthenticationSucceeded += AuthenticationView_OnAuthenticationSucceeded;
			authenticationView.OnAuthenticationError += AuthenticationView_OnAuthenticationError;
			authenticationView.Platform = JaltaRia.AuthenticationSdk.Model.Platform.Android;
			authenticationView.ModelName = Android.OS.Build.Model;
			var sessionManager = Locator.Current.GetService<ISessionManager>();
			sessionManager.DeleteSession();
			// Passes "cie" when AppState.FromCie is true, otherwise "spid".
			authenticationView.Authenticate(AppState.FromCie ? "cie" : "spid");
			attchEvents();         
        }

		private void attchEvents(){
			// One recognizer is shared by the button and the label, so tapping either runs back.
			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += back;
			GestureManager.AddGesture(btnBack, tapGestureRecognizer);
			GestureManager.AddGesture(lblBack, tapGestureRecognizer);
		}
		private async void back(object sender, EventArgs e)
		{
			// The animation is awaited first, so it plays before the page is replaced.
			await HelpManager.animateView(btnBack);
			App.Current.MainPage = new Login();
		}

        protected override void OnAppearing()
        {
			base.OnAppearing();
			// A sign-in finished outside the web view (the CIE app, a deep link) comes back through
			// MainActivity, which sends its URL here to end the flow of this page.
			MessagingCenter.Subscribe<Utility.AutenticationCallback>(this, "ExternalAuthenticationCallback", async (callback) =>
			{
				// A null or empty value means failure; the callback's own message is shown if
				// present, otherwise the help text.
				if (String.IsNullOrEmpty(callback.Value))
				{
					await DisplayAlert("Attenzione", callback.ErrorMessage ?? helps["ErroreAutenticazioneSpid"], "ok");
					App.Current.MainPage = new Login();
					return;
				}
				await authenticationView.ManageCallback(callback.Value);
			});
        }

        protected override void OnDisappearing()
        {
			base.OnDisappearing();
			// Pairs with the Subscribe in OnAppearing, so a hidden page stops receiving callbacks
			// and a page that reappears holds one subscription.
			MessagingCenter.Unsubscribe<Utility.AutenticationCallback>(this, "ExternalAuthenticationCallback");
        }

        protected override bool OnBackButtonPressed()
        {
			App.Current.MainPage = new Login();
			// Returning true consumes the press, so the system does not handle it; Login replaces
			// this page instead.
			return true;
        }


        private static void SetupClienAuth()
		{
			AuthenticationClient.ClientKey = "YOUR_CLIENT_KEY";
			AuthenticationClient.ClientSecret = "YOUR_CLIENT_SECRET";
			AuthenticationClient.AuthenticationEndpoint = StaticVariables.SERVER;
			AuthenticationClient.CallbackUrl = StaticVariables.SERVER + "/authentication/success";
		}

		private static void SetSSLChainVerificatioError()
		{
			ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, error) =>
			{
				// A certificate is accepted only when the policy errors equal None; any name or
				// chain error rejects it.
				if (SslPolicyErrors.None.Equals(error))
					return true;

				return false;
			};
		}

		private async void AuthenticationView_OnAuthenticationError(Exception exception)
		{
			await ErrorFeedback();
		}

		private async void AuthenticationView_OnAuthenticationSucceeded(UserProfile profile)
		{

			loadingOverlay.IsVisible = true;
			AutenticationWV.IsVisible = false;
			TopLabel.IsVisible = false;
			// Replace removes every "TINIT-", e.g. "TINIT-ABC" becomes "ABC".
			String cf = profile.Nickname.Replace("TINIT-", "");
			// The access token's UTF-8 bytes are Base64-encoded before reaching AppState.Token.
			String token = Convert.ToBase64String(Encoding.UTF8.GetBytes(profile.AccessToken));

			String mail = profile.Email ?? "";
			// Mobile wins; Phone is used when Mobile is null or empty, and "" when both are
			// missing.
			String cell = profile.Mobile; 
			if (String.IsNullOrEmpty(cell)) {
				cell = profile.Phone ?? "";

			}
			Store.SetEncrypted("mailuser", mail, cf);
			Store.SetEncrypted("celuser", cell, cf);
            try
            {
                await ProceedWithLogin(token, cf);
            }
            catch (System.Exception ex)
            {
                Console.Write(ex.StackTrace);
                await ErrorFeedback();
            }
            finally
            {
				// Runs even after ErrorFeedback has swapped the page.
				loadingOverlay.IsVisible = false;
			}
            
            
            

		}

		private async Task ErrorFeedback() {
			await DisplayAlert("Attenzione", helps["ErroreAutenticazioneSpid"], "ok");
			App.Current.MainPage = new Login();
		}

		private async Task ProceedWithLogin(String token, string cf) {

			// AppState is filled first because the following calls take AppState.CurrentCF.
			AppState.FromSpid = true;
			AppState.CurrentCF = cf;
			AppState.LoginCF = cf;
			AppState.CurrentCF = cf;
			AppState.Token = token;
			AppState.IsUtentePrincipale = true;

			String hasAssistace = await BackendManager.GetAssistance(AppState.CurrentCF);

			// When neither Servito nor Tutore is set, the GetAssistance text is shown and the flow
			// stops here.
			if (!AppState.Servito && !AppState.Tutore) {
				await DisplayAlert("Attenzione", hasAssistace, "Ok");
				return;
			}


			await SanitaLogin.ManageRelations(AppState.CurrentCF);

		    // The result only decides the final branch; the steps between still run when it is
		    // false.
		    bool hasUserBeenAuthenticated = await BackendManager.RetrievePatientData(AppState.CurrentCF);

			await SanitaLogin.ControlliSpecialistica(cf);
			await BackendManager.RetrivePhysicianData(AppState.CurrentCF);
			String MPI = Store.GetEncrypted("patientMPI", AppState.CurrentCF);

			await SanitaLogin.checkConsensi(AppState.CurrentCF, MPI);

			// Fails only when both flags are false, e.g. backend down and nothing stored.
			if (!AppState.Consensi.BackendIsWorking && !AppState.Consensi.ContainedInStore) {
                await ErrorFeedback();
				return;
			}
            if (hasUserBeenAuthenticated)
            {
                await SanitaLogin.ProceedToMainPage();
            }
            else
            {
                await ErrorFeedback();
            }

		}



	}

}
