/*
 * Shows an archived visit prescription. The menu header is set at construction, and Refresh then
 * fills the labels, the per-visit rows, the split barcode and the tap handlers from
 * prescrizioneVisita. That prescription comes from the VisitaViewModel passed to the constructor
 * or, after the parameterless constructor, from SetConfiguration, which reads back the JSON
 * written by GetConfiguration; one of the two must set it before Refresh runs. Restoring clears
 * the archived flag on the stored prescriptions with the same NumeroRicetta, then navigates to
 * VisitaView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using JalriZa.Masterdetail;
using JalriZa.ViewModels;
using JalriZa.AllView.Visite;
using JalriZa.PCL;
using Xamarin.Forms;
using JalriZa.State;

namespace JalriZa.AllView.Visite
{
    public partial class ArchivioVisitaView : IConfigurationSerializer
    {
        /// <summary>
        /// Source of every value Refresh shows; it stays null after the parameterless constructor
        /// until SetConfiguration assigns it.
        /// </summary>
        private global::JalriZa.BusinessObjects.PrescrizioneVisita prescrizioneVisita;
        /// <summary>
        /// Model handed to VisitaView by VaiRicetta; it is separate from the model Refresh sets as
        /// BindingContext.
        /// </summary>
        private global::JalriZa.ViewModels.VisitaViewModel visitaViewModel;
        Dictionary<string, string> helps = HelpManager.GetHelpDict();
        public ArchivioVisitaView()
        {
            InitializeComponent();
            Dictionary<string, string> headers = HelpManager.GetHeaderDict();
            ((App)App.Current).menuView.infoPopUp = $"DettaglioRicetta SPEC archiviate";
            ((App)App.Current).menuView.MenuHeader.Text = headers["ArchivioDettaglioRicetta"];
            AppState.MenuManager.Level = Models.MenuLevel.Primo;
            ((App)App.Current).menuView.isTopLevel(false);
        }

        /// <summary>
        /// Sets both fields from v before calling Refresh, which reads prescrizioneVisita at once.
        /// </summary>
        public ArchivioVisitaView(VisitaViewModel v)
        {
            InitializeComponent();
            Dictionary<string, string> headers = HelpManager.GetHeaderDict();
            ((App)App.Current).menuView.isTopLevel(false);
            visitaViewModel = v;
            prescrizioneVisita = v.prescrizione;
            ((App)App.Current).menuView.infoPopUp = $"DettaglioRicetta SPEC archiviate";
            ((App)App.Current).menuView.MenuHeader.Text = headers["ArchivioDettaglioRicetta"];

            // Refresh is not awaited, so the constructor returns while it may still be running.
            Refresh();
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void SetRefreshStatuTo(bool status) { }

        public async Task Refresh()
        {
            medicoLabel.Text = "medico prescrittore: " + prescrizioneVisita.MedicoPrescrittoreNome + " " + prescrizioneVisita.MedicoPrescrittoreCognome;


            // Uses the first visit's diagnostic question, or an empty text when there are no
            // visits or the value is null.
            lblQuesitoDiag.Text = prescrizioneVisita.Visite.FirstOrDefault()?.QuesitoDiagnostico ?? "";

            VisitaViewModel v = new VisitaViewModel(prescrizioneVisita);

            BindingContext = v;
                
            // A StateString of a single space is treated like an empty one and hides the state
            // row.
            stateLayout.IsVisible = !String.IsNullOrEmpty(v.StateString) && v.StateString != " ";

            // Assumes stateLayout's second child is a CustomLabel; the cast throws otherwise.
            if (prescrizioneVisita.Stato == "EROGATA")
            {
                ((CustomLabel)stateLayout.Children[1]).HorizontalTextAlignment = TextAlignment.Start;
            }

            lblNVisite.Text = prescrizioneVisita.Visite.Count().ToString();
            // Only a count of exactly 1 takes the singular text, so 0 and 2 or more take the
            // plural.
            lblNVisiteDesc.Text = prescrizioneVisita.Visite.Count() == 1 ? " prestazione prescritta" : " prestazioni prescritte";

            foreach(BusinessObjects.Visita visita in prescrizioneVisita.Visite)
                AddVisita(visita);

            SetBarcode(prescrizioneVisita, ((App)App.Current).MainPage.Width);

            AttachEvent();

            if (prescrizioneVisita.Stato == "EROGATA")
            {
                restoreBtn.IsVisible = false;
            }
            else
            {
                restoreBtn.IsVisible = true;
            }

        }
        
        private void AttachEvent()
        {
            //Bottone barcode
            var barcode = new TapGestureRecognizer();
            // Plays the effect, pushes history, and only then replaces the body content with the
            // barcode view.
            barcode.Tapped += async (s, e) =>
            {
                await HelpManager.playEffect(false);
                HistoryManager.Push();
                ((App)App.Current).menuView.BodyAreaContentView.Content = new BarCodeView(prescrizioneVisita);
            };

            GestureManager.AddGesture(barcodeDetail, barcode);


            //Download pdf
            TapGestureRecognizer pdfGest = new TapGestureRecognizer();
            pdfGest.Tapped += async (s, e) => 
            {
                await HelpManager.animateView(lblEsporta);
                // The URL is built from NRE and the current CF before the popup appears;
                // confirming the popup opens it with Device.OpenUri.
                string url = BackendManager.RVE21_GetPDFPrescriptionRequest(prescrizioneVisita.NRE, AppState.CurrentCF);
                ((App)App.Current).menuView.PopUpSingle(GetPopUpView(), () =>
                {
                    Device.OpenUri(new Uri(url));
                    return false;
                }, null, "Attenzione", "Ok", false, true, false, null, false, false, true);
            };

            GestureManager.AddGesture(esportaBtn, pdfGest);
        }


        public void SetBarcode(BusinessObjects.PrescrizioneVisita bindingContext, double width) 
        {
            // NRE needs at least 15 characters, or Substring throws; for example, characters 0–4
            // form the first block and characters 5–14 form the second.
            string first = bindingContext.NRE.Substring(0, 5);
            string second = bindingContext.NRE.Substring(5, 10);

            // Each block is wrapped in asterisks, so an NRE starting "ABCDE" gives "*ABCDE*".
            barcode1.Text = "*" + first + "*";
            barcodeNum.Text = "*" + first + "* / *" + second + "*";
            barcode2.Text = "*" + second + "*";
        }

        private ContentView GetPopUpView() =>
            new ContentView
            {
                Content = new CustomLabel
                {
                    Text = helps["Esporta"],
                    FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                    FontSize = (double)Application.Current.Resources["fontM"],
                    TextColor = StaticVariables.BLACK,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(10, 10, 10, 20)
                }
            };

        public void AddVisita(BusinessObjects.Visita visita)
        {
            // Inserting at Count - 6 keeps the last six children at the bottom of visiteList; with
            // 8 children the first visit goes in at index 2, and the next at index 3, so visits
            // keep their order.
            visiteList.Children.Insert(visiteList.Children.Count - 6, new VisitaRicettaView(visita));
        }

        /// <summary>
        /// Returns a single element, the prescription as JSON, which SetConfiguration reads back as
        /// element 0.
        /// </summary>
        public List<string> GetConfiguration()
        {
            List<string> rsp = new List<string>();
            rsp.Add(JsonConvert.SerializeObject(prescrizioneVisita));
            return rsp;
        }




        public void SetConfiguration(List<string> configuration)
        {
            // Only configuration[0] is read, and the view model is rebuilt from it before the
            // refresh.
            prescrizioneVisita = JsonConvert.DeserializeObject<BusinessObjects.PrescrizioneVisita>(configuration[0]);
            visitaViewModel = new VisitaViewModel(prescrizioneVisita);
            this.Refresh();

        }
        /// <summary>
        /// Does nothing.
        /// </summary>
        public void BackgroundRefresh() { }

        public void VaiRicetta()
        {
            ((App)Xamarin.Forms.Application.Current).menuView.BodyAreaContentView.Content = new VisitaView(visitaViewModel);
        }
        /// <summary>
        /// Loads contact and CUP contact details only when AppState shows they have not been
        /// fetched yet.
        /// </summary>
        public async void restoreBtn_Clicked(object sender, EventArgs e) 
        {
            if (!AppState.GotDatiContatto)
                await BackendManager.RVE_122_GetContactDetails(AppState.LoginCF);

            if (!AppState.GotDatiContattoCUP)
                await BackendManager.RVE_139_GetCUPContacts();

            List<BusinessObjects.PrescrizioneVisita> prescrizioni = BackendManager.GetPrescrizioniVisite(AppState.CurrentCF);

            // Every stored prescription with a matching NumeroRicetta is unarchived, and the list
            // is saved only when at least one matched.
            if (prescrizioni.Where(x => x.NumeroRicetta == prescrizioneVisita.NumeroRicetta).Any())
            {
                prescrizioni.Where(x => x.NumeroRicetta == prescrizioneVisita.NumeroRicetta).ToList().ForEach(y =>
                {
                    y.Archiviata = false;
                });

                BackendManager.SetPrescrizioniVisite(prescrizioni, AppState.CurrentCF);
            }


            // The success popup is built and shown whether or not a match was found.
            var txtLbl = new CustomLabel()
            {
                Text = "Operazione avvenuta con successo!",
                TextColor = StaticVariables.BLACK,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 10, 10, 20),
                FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                FontSize = (double)((App)App.Current).Resources["fontM"]
            };

            AutomationProperties.SetIsInAccessibleTree(txtLbl, true);
            AutomationProperties.SetName(txtLbl, "Operazione avvenuta con successo!");

            var popUpView = new ContentView
            {
                Content = new ScrollView
                {
                    Content = new StackLayout()
                    {
                        Orientation = StackOrientation.Vertical,
                        Children = { txtLbl }
                    }
                }
            };

            ((App)App.Current).menuView.PopUpSingle(popUpView, () =>
            {
                // Both popup callbacks navigate to VisitaView with the stored visitaViewModel.
                VaiRicetta();
                return false;
            }, () =>
            {
                VaiRicetta();
                return false;
            }, "Conferma", "Ok", false, true, false, null, false, false, true);
        }
    }
}
