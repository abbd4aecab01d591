/*
 * Shows the password-reset web page in a WebView after clearing cookies, with navigation handlers
 * showing and hiding a loading overlay. Both the back control and the hardware back button replace
 * the app's main page with the login page.
 */
using System;
using JalriZa.Masterdetail;
using JalriZa.PCL.DependencyServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecuperaPasswordPage : ContentPage
    {
        public RecuperaPasswordPage()
        {
            InitializeComponent();
            // Called before the source is set, so the cleared cookie state applies to the first
            // load.
            DependencyService.Get<IClearCookies>().ClearAllCookies();
            // The overlay starts visible and is hidden only when a navigation completes, in
            // webOnEndNavigating.
            loadingOverlay.IsVisible = true;
            string url = StaticVariables.RESET_PASSWORD;
            cambioPasswordWebView.Source = url;
            attchEvents();
        }

        private void webOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            loadingOverlay.IsVisible = true;
        }

        private void webOnEndNavigating(object sender, WebNavigatedEventArgs e)
        {
            loadingOverlay.IsVisible = false;
        }

        private void attchEvents()
        {
            TapGestureRecognizer tapBack = new TapGestureRecognizer();
            tapBack.Tapped += back;
            GestureManager.AddGesture(stkBack, tapBack);
        }

        private async void back(object sender, EventArgs e)
        {
            // Awaited so the button animation finishes before the page is replaced.
            await HelpManager.animateView(btnBack);
            Application.Current.MainPage = new SanitaLogin();
        }

        protected override bool OnBackButtonPressed()
        {
            Application.Current.MainPage = new SanitaLogin();
            // Returning true marks the press as handled, so the default back navigation does not
            // also run.
            return true;
        }
    }
}
