/*
 * Lets the user pick how to sign in: it either replaces the app's main page with the credential
 * login or starts SPID sign-in through the shared auth service.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScegliLogin : ContentPage
    {
        /// <summary>
        /// The two buttons open the login with the app's credentials and the SPID sign-in.
        /// </summary>
        public ScegliLogin()
        {
            InitializeComponent();
            versione.Text = $"vers. {StaticVariables.VERSIONE}";
            btnAccediSanita.Clicked += (s, e) => Application.Current.MainPage = new SanitaLogin();
            btnAccendiSpid.Clicked += (s, e) =>
            {
                // The service comes from the container as a singleton, so the provider set here
                // stays on the instance that BeginAuth then runs on.
                Services.AuthService authService = IocContainer.GetSingleton<Services.AuthService>();
                authService.SetProvider(Services.AuthService.ProviderType.Spid);
                authService.BeginAuth();
            };
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the default back navigation is
            // skipped in favour of this page swap.
            Application.Current.MainPage = new Login();
            return true;
        }
    }
}
