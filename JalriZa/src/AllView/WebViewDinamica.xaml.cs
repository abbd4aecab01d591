/*
 * Shows a web page in a WebView, with a title taken from the same string as the address, and a
 * loading overlay while each page loads. The `_from` value given at construction decides which
 * page replaces the app's main page when the user taps back or presses the hardware back button.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalriZa.Masterdetail;
using JalriZa.PCL;
using JalriZa.PCL.DependencyServices;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewDinamica : ContentPage
    {
        /// <summary>
        /// Origin tag read by both back handlers; the parameterless constructor leaves it empty.
        /// </summary>
        private string _from = "";
       
        public WebViewDinamica()
        {
            InitializeComponent();
        }

        public WebViewDinamica(string url,string from="faq") {
            InitializeComponent();

            _from = from;

            DependencyService.Get<IClearCookies>().ClearAllCookies();

            // The overlay shows before the first navigation; `webOnEndNavigating` hides it.
            loadingOverlay.IsVisible = true;

            // Expects "address#Title_Text"; underscores become spaces. With no "#", IndexOf
            // returns -1, so the title and the address both become the whole url.
            string title = url.Substring(url.IndexOf("#") + 1).Replace("_", " ");
            string webUrl = url.IndexOf("#") < 0 ? url : url.Substring(0, url.IndexOf("#"));

            // Needed because the first-"#" split leaves a stray "#". For example, "a##B_C" first
            // gives the title "#B C" and the address "a", then here becomes the title "B C".
            if (url.Contains("##")) {
                title = url.Substring(url.IndexOf("##") + 2).Replace("_", " ");
                webUrl = url.Substring(0, url.IndexOf("##"));
            }

            txtTitle.Text = title;
            webView.Source = webUrl;
            attchEvents();

        }

        private void webOnNavigating(Object sender, WebNavigatingEventArgs e)
        {
            loadingOverlay.IsVisible = true;
        }

        private void webOnEndNavigating(Object sender, WebNavigatedEventArgs e)
        {
            loadingOverlay.IsVisible = false;
        }

        /// <summary>
        /// One recognizer is shared by both the back icon and its label, so either tap runs `back`.
        /// </summary>
        private void attchEvents() {
            var gesture = new TapGestureRecognizer();
            gesture.Tapped += back;
            GestureManager.AddGesture(btnBack, gesture);
            GestureManager.AddGesture(lblBack, gesture);
        }

        /// <summary>
        /// The button animation finishes before the main page is replaced. Any origin other than
        /// "avvisi" goes to the FAQ page.
        /// </summary>
        private async void back(Object sender, EventArgs e) {
            await HelpManager.animateView(btnBack);

            if ("avvisi".Equals(_from)) {
                Application.Current.MainPage = new ListaSegnalazioniPage();
            } else {
                Application.Current.MainPage = new FaqPage();
            }
        }

        protected override Boolean OnBackButtonPressed()
        {
            if ("faq".Equals(_from))
            {
                Application.Current.MainPage = new FaqPage();
            }
            if ("avvisi".Equals(_from))
            {
                Application.Current.MainPage = new ListaSegnalazioniPage();
            }
           
            // Returning true always consumes the press, even when `_from` matches neither value
            // and no page change happens.
            return true;
        }
    }
}
