/*
 * Shows a consent notice from an embedded HTML resource in a WebView and lets the user go on to
 * manage consents only after the notice has been read. The constructor sets the shared menu's
 * header and info popup key and picks the navigation level, then loads the page. A WebView
 * navigation to a URL ending in "#CUSTOM" marks the notice as read. That unlocks GoToManage, which
 * otherwise only shows a popup. The configuration and refresh members do almost nothing, and
 * SetConfiguration only marks the menu as top level.
 */
using System;
using System.Collections.Generic;
using JalriZa.Masterdetail;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InformativaConsensi : ContentView, IConfigurationSerializer
    {
        /// <summary>
        /// Set only by informativa_Navigating and never reset, so once read the manage button stays
        /// unlocked for this view.
        /// </summary>
        bool hasReadAll;
        Dictionary<string, string> helps = HelpManager.GetHelpDict();

        public void BackgroundRefresh()
        {
        }

        public List<string> GetConfiguration()
        {
            return new List<string>();
        }

        public async System.Threading.Tasks.Task Refresh()
        {
            await System.Threading.Tasks.Task.Delay(10);
        }

        public void SetConfiguration(List<string> configuration)
        {
            ((App)Application.Current).menuView.isTopLevel(true);
        }

        public void SetRefreshStatuTo(bool status) { }

        public InformativaConsensi()
        {
            InitializeComponent();

            Dictionary<string, string> headers = HelpManager.GetHeaderDict();
            ((App)Application.Current).menuView.infoPopUp = "ConsensiInformativa";
            ((App)Application.Current).menuView.MenuHeader.Text = headers["Consensi"];

            //correggo il livello di navigazione sulla base del paziente selezionato
            if (State.AppState.IsUtentePrincipale)
            {
                // The main user goes to the second menu level and any other patient to the first.
                State.AppState.MenuManager.Level = Models.MenuLevel.Secondo;
            }
            else
            {
                State.AppState.MenuManager.Level = Models.MenuLevel.Primo;
            }
            // The resource is looked up by its manifest name in the assembly that holds
            // PCL.CustomLabel.
            loadHtml("JalriZa.PCL.Files.InformativaConsensi.html", informativa);
        }

        void loadHtml(string fileName, WebView view)
        {
            // Returns without changing the view when the name is null or empty or no WebView is
            // given.
            if (string.IsNullOrEmpty(fileName) || view == null) { return; }

            var htmlAssembly = typeof(PCL.CustomLabel).Assembly;
            var stream = htmlAssembly.GetManifestResourceStream(fileName);
            string text = "";
            using (var reader = new System.IO.StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }
            var html = new HtmlWebViewSource();
            html.Html = text;
            view.Source = html;
        }

        void GoToManage(object sender, EventArgs e)
        {
            if (hasReadAll)
            {
                // History is cleared before the body is replaced with the first consent step.
                HistoryManager.Clear();
                ((App)Application.Current).menuView.BodyAreaContentView.Content = new ConsensiStep1();
            }
            else
            {
                var popUpView = HelpManager.GetContentViewFromKey(helps["LeggiTutto"]);
                ((App)Application.Current).menuView.PopUpSingle(popUpView, null, null, "Gestione dei Consensi", "Ok");
            }
        }

        void informativa_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.EndsWith("#CUSTOM"))
            {
                // Cancelling keeps the notice on screen, so the "#CUSTOM" link acts only as the
                // read confirmation that shows btnOk at full opacity.
                e.Cancel = true;
                btnOk.Opacity = 1;
                hasReadAll = true;
            }
        }
    }
}
