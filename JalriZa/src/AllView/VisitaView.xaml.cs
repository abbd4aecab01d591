/*
 * Shows the detail of one visit prescription inside the app's shared body area and wires up its
 * action buttons. The constructor that takes a view model copies its prescription and calls
 * Refresh. Refresh rebuilds the view model from that prescription, binds it, fills the labels and
 * the split barcode, picks an info message for available prescriptions, and then attaches tap
 * handlers. Each handler plays an effect and then does one of three things: swaps the menu's body
 * content for another view, opens a popup, or rewrites the stored prescription list. Refresh reads
 * the prescription at every step, so it must run after that field is set.
 */
using JalriZa.BusinessObjects;
using JalriZa.Masterdetail;
using JalriZa.PCL;
using JalriZa.State;
using JalriZa.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitaView : ContentView, IConfigurationSerializer
    {
        /// <summary>
        /// The prescription every label, barcode and handler reads from; it is set only by the
        /// view-model constructor.
        /// </summary>
        private PrescrizioneVisita prescrizioneVisita;
        /// <summary>
        /// Replaced in Refresh by a fresh view model built from the prescription, so the instance
        /// passed to the constructor is not the one bound.
        /// </summary>
        private VisitaViewModel visitaViewModel;
        private Dictionary<string, string> helps = HelpManager.GetHelpDict();

        /// <summary>
        /// Sets only the shared menu header and info key; the prescription stays unset and Refresh
        /// is not called.
        /// </summary>
        public VisitaView()
        {
            InitializeComponent();
            Dictionary<string, string> hDict = HelpManager.GetHeaderDict();
            ((App)App.Current).menuView.infoPopUp = "DettaglioPrescrizioneVisitaBase";
            ((App)App.Current).menuView.MenuHeader.Text = hDict["DettaglioRicetta"];
        }
        /// <summary>
        /// Takes the prescription from the given view model before calling Refresh, because Refresh
        /// dereferences it immediately.
        /// </summary>
        public VisitaView(VisitaViewModel v)
        {
            InitializeComponent();
            Dictionary<string, string> hDict = HelpManager.GetHeaderDict();
            this.visitaViewModel = v;
            this.prescrizioneVisita = v.prescrizione;
            ((App)App.Current).menuView.infoPopUp = "DettaglioPrescrizioneVisitaBase";
            ((App)App.Current).menuView.MenuHeader.Text = hDict["DettaglioRicetta"];
            // Refresh is asynchronous but is called here without being awaited, so construction
            // returns whatever it has done up to that point.
            Refresh();
        }

        /// <summary>
        /// Has no body, so calling it changes nothing in this view.
        /// </summary>
        public void SetRefreshStatuTo(bool status)
        {
        }

        /// <summary>
        /// Fills the view in a fixed order: labels, binding, one AddVisita call per visit, the
        /// availability message, the barcode, button state, and finally the tap handlers.
        /// </summary>
        public async Task Refresh()
        {
            this.medicoLabel.Text = "medico prescrittore: " + this.prescrizioneVisita.MedicoPrescrittoreNome + " " + this.prescrizioneVisita.MedicoPrescrittoreCognome;
            // Shows the diagnostic question of the first visit only; with no visits, or a null
            // question, the label gets an empty string.
            lblQuesitoDiag.Text = prescrizioneVisita.Visite.FirstOrDefault()?.QuesitoDiagnostico ?? "";
            visitaViewModel = new VisitaViewModel(prescrizioneVisita);
            this.BindingContext = this.visitaViewModel;
            // The state area appears only when the view model produces a non-empty state string.
            this.stateLayout.IsVisible = !string.IsNullOrEmpty(visitaViewModel.StateString);
            int nVisite = prescrizioneVisita.Visite.Count();
            this.lblNVisite.Text = nVisite.ToString();
            // Picks singular wording only when the count is exactly 1; 0 and 2 or more both get
            // the plural text.
            this.lblNVisiteDesc.Text = nVisite == 1 ? " prestazione prescritta" : " prestazioni prescritte";
            foreach (Visita visita in prescrizioneVisita.Visite)
            {
                AddVisita(visita);
            }

            // A message is chosen only for prescriptions whose state is "DISPONIBILE"; in any
            // other state the label is left as it is.
            if (visitaViewModel.prescrizione.Stato == "DISPONIBILE")
            {
                // Branch order decides the text. For example, a laboratory prescription with
                // priority "U" fails this test because Laboratorio is true; if it also has
                // Chiamata, Prenotabile and Form all false, it gets the second message, not the
                // laboratory one further down.
                if (visitaViewModel.Priorita == "U" && !prescrizioneVisita.Laboratorio)
                {
                    nonPrenotabileLabel.Text = "Prestazione non prenotabile tramite app\nPresentarsi al Pronto Soccorso o seguire indicazioni ricevute dal proprio medico";
                    nonPrenotabileLabel.IsVisible = true;
                    AutomationProperties.SetName(nonPrenotabileLabel, $"{nonPrenotabileLabel.Text}");
                    nonPrenotabileSeparator.IsVisible = true;

                } else if (!prescrizioneVisita.Chiamata &&
                     !prescrizioneVisita.Prenotabile &&
                     !prescrizioneVisita.Form)
                {
                    nonPrenotabileLabel.Text = "Prestazione non prenotabile tramite app\nVerificare le modalità di accesso previste dalla struttura sanitaria";
                    nonPrenotabileLabel.IsVisible = true;
                    AutomationProperties.SetName(nonPrenotabileLabel, $"{nonPrenotabileLabel.Text}");
                    nonPrenotabileSeparator.IsVisible = true;
                }
                else if (prescrizioneVisita.Laboratorio)
                {
                    // Reached only when Laboratorio is true and at least one of Chiamata,
                    // Prenotabile or Form is set, so priority alone then picks between the two
                    // laboratory texts.
                    if (visitaViewModel.Priorita == "U")
                    {
                        nonPrenotabileLabel.Text = "Per utilizzare questa ricetta segui le indicazioni del medico prescrittore o recati al Pronto Soccorso";
                        nonPrenotabileLabel.IsVisible = true;
                        AutomationProperties.SetName(nonPrenotabileLabel, $"{nonPrenotabileLabel.Text}");

                        nonPrenotabileSeparator.IsVisible = true;
                    } else
                    {
                        nonPrenotabileLabel.Text = "Per utilizzare questa ricetta verifica le modalità di accesso e/ o contatto CUP previste dalla struttura sanitaria";
                        nonPrenotabileLabel.IsVisible = true;
                        AutomationProperties.SetName(nonPrenotabileLabel, $"{nonPrenotabileLabel.Text}");

                        nonPrenotabileSeparator.IsVisible = true;
                    }
                }
                
            }
            // Passes the main page width along with the prescription; the barcode texts come from
            // the prescription's NRE.
            this.SetBarcode(prescrizioneVisita, ((App)App.Current).MainPage.Width);
            SetButtonsVisibilityAndInfoMsg();
            AttachEvents();
            // Gives the slide-out actions panel a spoken name and keeps it in the accessibility
            // tree.
            AutomationProperties.SetName(altreAzioniSlide, "Altre azioni");
            AutomationProperties.SetIsInAccessibleTree(altreAzioniSlide, true);

        }

        /// <summary>
        /// Creates one recognizer per action and adds it to the matching button or buttons, so the
        /// standard and slide-out versions of an action share the same handler.
        /// </summary>
        private void AttachEvents()
        {
            TapGestureRecognizer tapgrBarcode = new TapGestureRecognizer();
            tapgrBarcode.Tapped += async (s, e) =>
            {
                await HelpManager.playEffect(false);

                // Handlers that navigate call HistoryManager.Push before replacing the body
                // content with the next view.
                HistoryManager.Push();
                ((App)App.Current).menuView.BodyAreaContentView.Content = new BarCodeView(prescrizioneVisita);
            };
            barcodeDetail.AddGesture(tapgrBarcode);

            TapGestureRecognizer tapgrEsporta = new TapGestureRecognizer();
            tapgrEsporta.Tapped += async (s, e) =>
            {
                // The two export labels animate one after the other before the effect plays.
                await HelpManager.animateView(lblEsporta);
                await HelpManager.animateView(lblEsportaSlide);
                await HelpManager.playEffect(false);
                // Builds the PDF request URL from the prescription's NRE and the current fiscal
                // code before the popup opens; the URL is opened only if the popup's confirm
                // callback runs.
                string url = BackendManager.RVE21_GetPDFPrescriptionRequest(prescrizioneVisita.NRE, AppState.CurrentCF);

                ((App)App.Current).menuView.PopUpSingle(GetPopUpView(),
                    () =>
                    {
                        ExportVisita(url);
                        return false;
                    }, null, "Attenzione");
            };
            esportaBtn.AddGesture(tapgrEsporta);
            esportaBtnSlide.AddGesture(tapgrEsporta);

            TapGestureRecognizer tapgrChiamaCUP = new TapGestureRecognizer();
            tapgrChiamaCUP.Tapped += async (s, e) =>
            {
                await HelpManager.playEffect(false);
                HistoryManager.Push();
                // Chooses the ChiamaCUP target from the prescription state. In "IN_CARICO", an
                // in-app booking uses the booked CUP and any other booking uses the delivering
                // AULSS. In any other state, a pending recontact uses the RVE138 contact code;
                // otherwise the view is opened with only the prescription and false.
                if (prescrizioneVisita.Stato == "IN_CARICO")
                {
                    if (prescrizioneVisita.PrenotataInApp)
                    {
                        ((App)Application.Current).menuView.BodyAreaContentView.Content = new Visite.ChiamaCUP(prescrizioneVisita, prescrizioneVisita.PrenotazioneBooked.CUP, "DettaglioVisita");
                    }
                    else
                    {
                        ((App)Application.Current).menuView.BodyAreaContentView.Content = new Visite.ChiamaCUP(prescrizioneVisita, prescrizioneVisita.AULSSErogazionePrestazionePrenotata, true, "DettaglioVisita");
                    }
                }
                else
                {
                    if (prescrizioneVisita.AttesaRicontatto)
                    {
                        ((App)App.Current).menuView.BodyAreaContentView.Content = new Visite.ChiamaCUP(prescrizioneVisita, prescrizioneVisita.CupContatto_RVE138.Codice, "DettaglioVisita");
                    } else
                    {
                        ((App)App.Current).menuView.BodyAreaContentView.Content = new Visite.ChiamaCUP(prescrizioneVisita, false);
                    }
                }
            };
            chiamaCupBtnSlide.AddGesture(tapgrChiamaCUP);
            chiamaCUPBtn.AddGesture(tapgrChiamaCUP);

            TapGestureRecognizer tapgrArchivia = new TapGestureRecognizer();
            tapgrArchivia.Tapped += async (s, e) =>
            {
                await HelpManager.playEffect(false);
                // Loads the stored list for the current fiscal code, marks every entry with the
                // same prescription number as archived, duplicates included, and saves the list
                // back only if at least one entry matched.
                List<PrescrizioneVisita> prescrizioniVisita = BackendManager.GetPrescrizioniVisite(AppState.CurrentCF);

                if (prescrizioniVisita.Where(x => x.NumeroRicetta == prescrizioneVisita.NumeroRicetta).Any())
                {
                    prescrizioniVisita.Where(x => x.NumeroRicetta == prescrizioneVisita.NumeroRicetta).ToList().ForEach(y => y.Archiviata = true);
                    BackendManager.SetPrescrizioniVisite(prescrizioniVisita, AppState.CurrentCF);
                }
                

                // The success popup is built and shown whether or not a matching entry was found.
                var lb = new CustomLabel
                {
                    Text = "Operazione avvenuta con successo!",
                    TextColor = StaticVariables.BLACK,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Margin =  new Thickness(10, 10, 10, 20),
                    FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                    FontSize = (double)((App)Application.Current).Resources["fontM"]
                };
                AutomationProperties.SetIsInAccessibleTree(lb, true);
                AutomationProperties.SetName(lb, "Operazione avvenuta con successo!");

                ContentView contentView = new ContentView
                {
                    Content = new ScrollView
                    {
                        Content = new StackLayout
                        {
                            Orientation = StackOrientation.Vertical,
                            Children = 
                            {
                                lb
                            }
                        }
                    }
                };

                ((App)App.Current).menuView.PopUpSingle(contentView, 
                    () =>
                    {
                        VaiRicettaArchiviata();
                        return false;
                    }, 
                    () =>
                    {
                        VaiRicettaArchiviata();
                        return false;
                    }
                    , "Conferma");
            };
            archiviaBtnSlide.AddGesture(tapgrArchivia);
            archiviaBtn.AddGesture(tapgrArchivia);

            TapGestureRecognizer tgBtnCloseSlide = new TapGestureRecognizer();
            // Closing the slide restores and re-enables the standard buttons and turns
            // accessibility back on for the main layout, undoing what the "Altre azioni" handler
            // does.
            tgBtnCloseSlide.Tapped += async (s, e) =>
            {
                await HelpManager.playEffect(false);

                stackBtnStandard.IsEnabled = true;
                altreAzioniSlide.IsVisible = false;
                stackBtnStandard.IsVisible = true;
                MyAccessibilityManager.SetAccessibility(mainLayout, true);
            };
            btnCloseSlide.AddGesture(tgBtnCloseSlide);

            TapGestureRecognizer tapgrAltreAzioni = new TapGestureRecognizer();
            tapgrAltreAzioni.Tapped += async (s, e) =>
            {
                await HelpManager.playEffect(false);
                // While the slide is open, the standard buttons are disabled and hidden and the
                // main layout is removed from accessibility, so only the slide's actions can be
                // reached.
                stackBtnStandard.IsEnabled = false;
                altreAzioniSlide.IsVisible = true;
                stackBtnStandard.IsVisible = false;
                MyAccessibilityManager.SetAccessibility(mainLayout, false);
            };
            altreAzioniBtn.AddGesture(tapgrAltreAzioni);

            

            TapGestureRecognizer tapgrDettagliPrenotazione = new TapGestureRecognizer();
            tapgrDettagliPrenotazione.Tapped += async (s, e) =>
            {
                await HelpManager.playEffect(false);
                HistoryManager.Push();
                ((App)App.Current).menuView.BodyAreaContentView.Content = new Visite.DettagliPrenotazione(prescrizioneVisita);
            };
            dettagliPrenotazioneBtn.AddGesture(tapgrDettagliPrenotazione);

            TapGestureRecognizer tapgrContattaCUP = new TapGestureRecognizer();
            tapgrContattaCUP.Tapped += async (s, e) =>
            {
                await HelpManager.playEffect(false);
                // With contact data available, the Form flag picks between the contact-request
                // view and the contact view, and both receive the bound view model. Without
                // contact data, only an error popup is shown, and no history push happens.
                if (AppState.GotDatiContatto)
                {
                    HistoryManager.Push();
                    if (visitaViewModel.prescrizione.Form)
                    {
                        ((App)App.Current).menuView.BodyAreaContentView.Content = new Visite.RichiediContattoCUP(visitaViewModel);
                    }
                    else
                    {
                        ((App)App.Current).menuView.BodyAreaContentView.Content = new Visite.ContattaCUP(visitaViewModel);
                    }
                }
                else
                {
                    if (AppState.FromCie)
                    {
                        // Login through CIE gets a dedicated message from the help dictionary
                        // instead of the generic error.
                        ContentView contentView = HelpManager.GetContentViewFromKey(HelpManager.GetHelpDict()["CieNoDatiContattoError"], TextAlignment.Start);

                        ((App)App.Current).menuView.PopUpSingle(contentView,
                            () =>
                            {
                                return false;
                            }, null, "Attenzione!");
                    }
                    else
                    {
                        Label lblGenericError = new Label
                        {
                            Text = HelpManager.GetHelpDict()["GenericError"],
                            TextColor = StaticVariables.BLACK,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.Start,
                            HorizontalTextAlignment = TextAlignment.Start,
                            Margin =  new Thickness(10, 10, 10, 0),
                            FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                            FontSize = (double)((App)Application.Current).Resources["fontM"]
                        };
                        AutomationProperties.SetIsInAccessibleTree(lblGenericError, true);
                        AutomationProperties.SetName(lblGenericError, HelpManager.GetHelpDict()["GenericError"]);

                        // The code label sits under the generic error text in a smaller font and
                        // is read aloud with its own spoken name.
                        Label lblCodice = new Label
                        {
                            Text = "COD.RVE-122",
                            TextColor = StaticVariables.BLACK,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.Start,
                            HorizontalTextAlignment = TextAlignment.Start,
                            Margin =  new Thickness(10, 0, 10, 5),
                            FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                            FontSize = (double)((App)Application.Current).Resources["fontS"]
                        };
                        AutomationProperties.SetIsInAccessibleTree(lblCodice, true);
                        AutomationProperties.SetName(lblCodice, "CODICE RVE-122");

                        ContentView contentView = new ContentView
                        {
                            Content = new ScrollView
                            {
                                Content = new StackLayout
                                {
                                    Orientation = StackOrientation.Vertical,
                                    Children =
                                    {
                                        lblGenericError,
                                        lblCodice
                                    }
                                }
                            }
                        };

                        // Both popups share the same content and arguments; only the non-SPID
                        // confirm callback requests the contact details again, and it uses the
                        // login fiscal code, not the current one.
                        if (AppState.FromSpid)
                        {
                            ((App)App.Current).menuView.PopUpSingle(contentView,
                            () =>
                            {
                                return false;
                            }, null, "Attenzione!", "Ok", false, true, false, null, false, false, false);
                        }
                        else
                        {
                            ((App)App.Current).menuView.PopUpSingle(contentView,
                            () =>
                            {
                                BackendManager.RVE_122_GetContactDetails(AppState.LoginCF);
                                return false;
                            }, null, "Attenzione!", "Ok", false, true, false, null, false, false, false);
                        }
                        
                    }
                    
                }
            };
            contattaCUPBtn.AddGesture(tapgrContattaCUP);

            TapGestureRecognizer tapgrCancelContattaCUP = new TapGestureRecognizer();
            tapgrCancelContattaCUP.Tapped += async (s, e) =>
            {
                await HelpManager.playEffect(false);

                HistoryManager.Push();
                ((App)App.Current).menuView.BodyAreaContentView.Content = new Visite.CancellaRichiestaContattoCUP(visitaViewModel, false);
            };
            // Only the slide-out button gets this handler; it opens the cancellation view for the
            // contact request with false as its second argument.
            richiestaContattoBtnSlide.AddGesture(tapgrCancelContattaCUP);

        }

        
        /// <summary>
        /// Hands the URL to the platform through Device.OpenUri; a malformed string makes the Uri
        /// constructor throw before anything opens.
        /// </summary>
        private void ExportVisita(string url)
        {
            Device.OpenUri(new Uri(url));
        }

        /// <summary>
        /// Splits the NRE into its first 5 characters and the 10 that follow, so it needs at least
        /// 15 characters; a shorter NRE makes Substring throw, and characters after the fifteenth
        /// are ignored.
        /// </summary>
        public void SetBarcode(PrescrizioneVisita bindingContext, double width)
        {
            string part1 = bindingContext.NRE.Substring(0, 5);
            string part2 = bindingContext.NRE.Substring(5, 10);

            // Each part is wrapped in asterisks. For example, an NRE "ABCDE0123456789" gives
            // barcode1 "*ABCDE*", barcode2 "*0123456789*" and the number line "*ABCDE* /
            // *0123456789*".
            this.barcode1.Text = "*"+part1+"*";
            this.barcodeNum.Text = "*"+part1+"* / *"+part2+"*";
            this.barcode2.Text = "*"+part2+"*";
        }
    }

}
