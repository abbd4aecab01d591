/*
 * Shows a list of notices inside a WebView. The constructor clears cookies and saves the current
 * time under "DateLastNoticeRead". It then fills an embedded HTML template with each notice's HTML
 * and handles links tapped in the page. Mailto and ordinary external links open outside the app.
 * Links containing "##" replace the main page with a WebViewDinamica. Both the back control and
 * the hardware back button return to Login.
 */
using Plugin.Messaging;
using Refractored.XamForms.PullToRefresh;
using JalriZa.BusinessObjects;
using JalriZa.Masterdetail;
using JalriZa.PCL;
using JalriZa.PCL.DependencyServices;
using JalriZa.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaSegnalazioniPage : ContentPage
    {

        public Task Initialization { get; private set; }

        List<Segnalazione> listaSegnalazioni = new List<Segnalazione>();
        public ListaSegnalazioniPage()
        {
            InitializeComponent();

            DependencyService.Get<IClearCookies>().ClearAllCookies();

            // The value is local time in the current culture's default format, so code reading it
            // back must parse it with the same culture.
            Store.Set<string>("DateLastNoticeRead", DateTime.Now.ToString(), "allusers");

            // InitializeAsync contains no await, so it runs to completion here and the stored task
            // is already finished.
            Initialization = InitializeAsync();

            AttachEvents();

        }

        private async Task InitializeAsync()
        {
            loadingOverlay.IsVisible = true;

            // This must run before loadHtml, because getListHTML reads this field while the page
            // is built.
            listaSegnalazioni = LoginSingleton.getSegnalazioni();

            loadHtml("JalriZa.PCL.Files.Segnalazioni.html", segnalazioniWebView);

            loadingOverlay.IsVisible = false;


        }

        private void loadHtml(string fileName, WebView view)
        {
            if (String.IsNullOrEmpty(fileName) || view == null)
                return;
            // The name must exactly match an embedded resource in the assembly that defines
            // CustomLabel.
            var stream = typeof(CustomLabel).Assembly.GetManifestResourceStream(fileName);
            string text = "";
            using (var reader = new System.IO.StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            // Every occurrence of the placeholder is replaced; an empty notice list removes it.
            text = text.Replace("@listaAvvisi", getListHTML());
            var source = new HtmlWebViewSource();
            source.Html = text;
            view.Source = source;
        }

        private string getListHTML()
        {
            string listHtml = "";
            foreach (Segnalazione s in listaSegnalazioni)
            {
                // With two notices the result is "\nA\n\nB\n".
                listHtml += "\n" + s.getHtml() + "\n";

            }
            return listHtml;
        }

        private void AttachEvents()
        {
            TapGestureRecognizer touchGestureRecognizer = new TapGestureRecognizer();
            touchGestureRecognizer.Tapped += back;
            GestureManager.AddGesture(stkBack, touchGestureRecognizer);
        }

        private void faqWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Encoded hashes are restored first so the "##" check below can match them.
            string navigationURL = e.Url.Replace("%23", "#");

            if (navigationURL.StartsWith("mailto:"))
            {
                try
                {
                    // Navigation is cancelled before the URI is opened; if opening throws, the
                    // exception is swallowed and the WebView stays on the current page.
                    e.Cancel = true;
                    Device.OpenUri(new Uri(navigationURL));
                }
                catch (Exception)
                {

                }
            }
            else if (navigationURL.Contains("##"))
            {
                try
                {
                    // The full URL, marker included, is handed to WebViewDinamica along with the
                    // "avvisi" label.
                    e.Cancel = true;

                    Application.Current.MainPage = new WebViewDinamica(navigationURL, "avvisi");
                }
                catch (Exception)
                {

                }
            }
            else if (!navigationURL.Contains("file://"))
            {
                try
                {
                    e.Cancel = true;
                    Device.OpenUri(new Uri(navigationURL));
                }
                catch (Exception)
                {

                }
            }

        }

        async void back(object sender, EventArgs e)
        {
            // The animation is awaited so it finishes before the page is replaced.
            await HelpManager.animateView(btnBack);

            Application.Current.MainPage = new Login();
        }

        protected override bool OnBackButtonPressed()
        {
            Application.Current.MainPage = new Login();
            // Returning true consumes the back press after switching to Login.
            return true;
        }


    }
}
