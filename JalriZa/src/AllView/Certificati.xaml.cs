/*
 * Builds the certificates screen as a content view: after loading its XAML it binds a
 * CertificatiVM that is handed this view, then sets the shared menu header text from the header
 * dictionary. Certificate entries arrive one at a time through AppendDGC, each becoming a DGC view
 * at the end of CertificatiList. ResetCertificati empties that list back to its first two fixed
 * children.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalriZa.AllView.Element;
using System.Net.Http;
using System.Collections.Generic;
using JalriZa.ViewModels;
using JalriZa.Masterdetail;
using System.Net;
using System.Threading.Tasks;
using JalriZa.State;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Certificati : ContentView
    {

        public Certificati()
        {
            InitializeComponent();
            DownloadFile();
            // The view model receives this view instance, so it can reach the view's public
            // members such as AppendDGC and ResetCertificati.
            CertificatiVM viewModel = new CertificatiVM(this);
            BindingContext = viewModel;            
            // The dictionary must hold a "Certificati" key, or the indexer throws
            // KeyNotFoundException; the cast also assumes the running application is App.
            Dictionary<string, string> data = HelpManager.GetHeaderDict();
            ((Label)((App)Application.Current).menuView.MenuHeader).Text = data["Certificati"];
            ((App)Application.Current).menuView.infoPopUp = AppState.IsUtentePrincipale ? "Certificati" : "Certificati";
        }
        public void DownloadFile()
        {            
        }
        private async Task<byte[]> DownloadImageAsync(string imageUrl)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | 
                SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            var handler = new HttpClientHandler();
            var client = new HttpClient(handler);

            try
            {
                using (var httpResponse = await client.GetAsync(imageUrl))
                {
                    if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return await httpResponse.Content.ReadAsByteArrayAsync();
                    }
                    else
                    {                        
                        return null;
                    }
                }
            }
            catch (Exception)
            {               
                return null;
            }
        }
        public void AppendDGC(DGCBindingObject dgc)
        {
            // Each call appends one new view, so passing the same object twice shows it twice.
            DGC newDGC = new DGC();
            newDGC.DocumentReference = dgc.DocumentReference;
            newDGC.ScaricaPDFCertificatoCommand = dgc.ScaricaPDFCertificatoCommand;
            CertificatiList.Children.Add(newDGC);
        }
        public void ResetCertificati()
        {
            // The first two children (the vaccination certificate and the "Non sono presenti
            // certificati" block) survive a reset, kept by reference so they are re-added as the
            // same views.
            var layout = CertificatiList.Children[0];
            // This needs at least two children; with fewer, the indexer throws
            // ArgumentOutOfRangeException before anything is cleared.
            var error = CertificatiList.Children[1];
            CertificatiList.Children.Clear();
            CertificatiList.Children.Add(layout);
            CertificatiList.Children.Add(error);
        }
    }
}
