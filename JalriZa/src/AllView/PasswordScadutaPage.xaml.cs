/*
 * Loads a given web address in a web view after clearing every stored cookie, showing a loading
 * overlay until webOnEndNavigating hides it. The back button, the back label and the hardware back
 * button each replace the app's main page with a new Login page.
 */
namespace JalriZa.AllView {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class PasswordScadutaPage : global::Xamarin.Forms.ContentPage {

        public PasswordScadutaPage(string uri = null) {
            this.InitializeComponent();
            // Cookies are cleared before the source is set, so the loaded page starts with no
            // earlier session cookies.
            global::Xamarin.Forms.DependencyService.Get<global::JalriZa.PCL.DependencyServices.IClearCookies>(global::Xamarin.Forms.DependencyFetchTarget.GlobalInstance).ClearAllCookies();
            this.loadingOverlay.IsVisible = true;
            if (uri != null) {
                this.PasswordScaduta.Source = uri;
            } else {
                // With a null uri, Login replaces this page at once, though the back handlers are
                // still attached afterwards.
                global::Xamarin.Forms.Application.Current.MainPage = new global::JalriZa.AllView.Login();
            }
            this.attchEvents();
        }
        
        private void webOnNavigating(object sender, global::Xamarin.Forms.WebNavigatingEventArgs e) {
        }
        
        private void webOnEndNavigating(object sender, global::Xamarin.Forms.WebNavigatedEventArgs e) {
            this.loadingOverlay.IsVisible = false;
        }
        
        private void attchEvents() {
            var tapped = new global::Xamarin.Forms.TapGestureRecognizer();
            // One recognizer serves both the button and the label, so tapping either runs back.
            tapped.Tapped += this.back;
            GestureManager.AddGesture(this.btnBack, tapped);
            GestureManager.AddGesture(this.lblBack, tapped);
        }

        private async void back(object sender, global::System.EventArgs e) {
            // The animation is awaited first so it can play before the page is swapped.
            await global::JalriZa.Masterdetail.HelpManager.animateView(this.btnBack);
            global::Xamarin.Forms.Application.Current.MainPage = new global::JalriZa.AllView.Login();
        }

        protected override bool OnBackButtonPressed() {
            global::Xamarin.Forms.Application.Current.MainPage = new Login();
            // Returning true suppresses the default back behaviour; Login is shown instead.
            return true;
        }
    }
}
