/*
 * Shows either the terms text or the privacy text as HTML, read from embedded resources, depending
 * on an index. Set applies the index by updating the app's shared menu view (popup key and header
 * label), loading the matching file into the web view, and setting the menu level to Primo. The
 * index is saved and restored as configuration, and restoring it calls Set again.
 */
using Plugin.Messaging;
using JalriZa.Models;
using JalriZa.PCL;
using JalriZa.State;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TerminiEPrivacy : ContentView, IConfigurationSerializer
    {
        private int _idx;
        /// <summary>
        /// Read once at construction; Set indexes it with the "Termini" and "Privacy" keys, so a
        /// missing key throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> headers = Masterdetail.HelpManager.GetHeaderDict();
        public TerminiEPrivacy()
        {
            InitializeComponent();
        }

        public TerminiEPrivacy(int index)
        {
            InitializeComponent();
            _idx = index;
            // Index 0 selects terms and 1 selects privacy; any other value loads no page but still
            // resets the menu level.
            Set();
        }

        public void Set()
        {
            switch (_idx)
            {
                case 0:
                    ((App)Application.Current).menuView.infoPopUp = "Termini";
                    ((Label)((App)Application.Current).menuView.MenuHeader).Text = headers["Termini"];
                    loadHtml("JalriZa.PCL.Files.Termini2.html", webView);
                    break;
                case 1:
                    ((App)Application.Current).menuView.infoPopUp = "Privacy";
                    ((Label)((App)Application.Current).menuView.MenuHeader).Text = headers["Privacy"];
                    loadHtml("JalriZa.PCL.Files.Informativa.html", webView);
                    break;
            }

            AppState.MenuManager.Level = MenuLevel.Primo;
        }
        
        private void loadHtml(string fileName, WebView view)
        {
            if (string.IsNullOrEmpty(fileName) || view == null)
                return;
            // The resource is looked up in the assembly that defines CustomLabel, under its full
            // dotted resource name.
            var stream = typeof(CustomLabel).Assembly.GetManifestResourceStream(fileName);
            string text = "";
            using (var reader = new System.IO.StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }
            HtmlWebViewSource sourceOffLine = new HtmlWebViewSource();
            sourceOffLine.Html = text;
            view.Source = sourceOffLine;
        }


        /// <summary>
        /// Configuration is a one-element list holding the index as a decimal string.
        /// </summary>
        public List<string> GetConfiguration()
        {
            return new List<string>() { _idx.ToString() };
        }

        public void SetConfiguration(List<string> configuration)
        {
            // For example, ["1"] parses to 1, and Set then shows the privacy page.
            _idx = int.Parse(configuration[0]);
            Set();
        }

        public async Task Refresh()
        {

        }

        public void BackgroundRefresh()
        {

        }

        public void SetRefreshStatuTo(bool status)
        {

        }
    }
}
