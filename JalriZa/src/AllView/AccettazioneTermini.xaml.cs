/*
 * Shows an embedded HTML notice in a web view, and each tap of the accept button moves the page on
 * one step. The first tap swaps in a second HTML document. Any later tap records acceptance in the
 * store and switches the main page to PreLogin. The step is held in _state, and loadHtml reads
 * each document from the assembly's manifest resources.
 */
using System;
using System.Diagnostics;
using System.IO;
using JalriZa.Masterdetail;
using JalriZa.PCL;
using JalriZa.State;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView
{
    public partial class AccettazioneTermini : ContentPage
    {
        /// <summary>
        /// 0 while the first document is shown and 1 after the first tap. It never goes back, so
        /// every tap from then on takes the acceptance branch.
        /// </summary>
        public int _state = 0;

        public AccettazioneTermini()
        {
            InitializeComponent();
            loadHtml("JalriZa.PCL.Files.Informativa.html", webView);

            var tap = new TapGestureRecognizer();
            tap.Tapped += async (Object s, EventArgs e) =>
            {
                await HelpManager.playEffect(true);
                if (_state == 0)
                {
                    loadHtml("JalriZa.PCL.Files.TerminiFirstAccess2.html", webView);
                    _state = 1;
                }
                else
                {
                    // The flag is written under the "allusers" scope, not a per-user one.
                    Store.Set<bool>("AccettazioneTermini_08", true, "allusers");
                    var page = new PreLogin();

                    if (Store.ContainsKey("NoTutorial", "allusers") && Store.Get<bool>("NoTutorial", "allusers") == true)
                    {
                        await SwitchMainPage.Switch(page);
                    }
                    else
                    {
                        await SwitchMainPage.Switch(page);
                    }
                    // Awaited after the switch, so the tap handler finishes only once the new
                    // page's initialization task completes.
                    await page.Initialization;

                }

            };
            accettabutton.GestureRecognizers.Add(tap);
        }

        private void loadHtml(string fileName, WebView view)
        {
            if (string.IsNullOrEmpty(fileName) || view == null) return;
            // The name must be the full manifest resource name of a file embedded in the assembly
            // that defines CustomLabel.
            Stream stream1 = typeof(CustomLabel).Assembly.GetManifestResourceStream(fileName);
            String contenuto = "";

            using (StreamReader reader = new StreamReader(stream1))
            {
                contenuto = reader.ReadToEnd();
            }
            view.Source = new HtmlWebViewSource
            {
                Html = contenuto
            };
        }

    }
}
