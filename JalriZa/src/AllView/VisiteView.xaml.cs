/*
 * Shows the current user's visit and exam prescriptions in a list and opens the related detail,
 * preview and CUP pages. Init binds the lstVisite collection to ListaRicette and starts
 * InitializeAsync. InitializeAsync shows the loading overlay, awaits Refresh, hides the overlay
 * and then runs CheckCup. Refresh reloads the prescriptions from BackendManager, filters and
 * orders them, and scrolls back to lastOpened. The click handlers swap the menuView body content
 * for another page, most of them after HistoryManager.Push, and SetRatingTrigger counts detail
 * opens in store keys shared by every user of the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalriZa.ViewModels;
using JalriZa.State;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using JalriZa.Models;
using JalriZa.BusinessObjects;
using JalriZa.PCL;
using JalriZa.Masterdetail;

namespace JalriZa.AllView
{
    public partial class VisiteView : ContentView, IConfigurationSerializer
    {
        /// <summary>
        /// Bound as ItemsSource of ListaRicette in Init. Refresh clears it and refills it in place,
        /// so the list shows each reload without being rebound.
        /// </summary>
        public ObservableCollection<VisitaViewModel> lstVisite;

        /// <summary>
        /// Prescription to scroll back to after Refresh. It is matched by prescrizione.NRE and not
        /// by reference, because Refresh builds new view models every time.
        /// </summary>
        private readonly VisitaViewModel lastOpened;

        /// <summary>
        /// Leaves lastOpened null, so Refresh never scrolls.
        /// </summary>
        public VisiteView()
        {
            this.Init();
        }

        public VisiteView(VisitaViewModel last = null)
        {
            this.lastOpened = last;
            this.Init();
        }

        /// <summary>
        /// InitializeComponent must run first because the later lines use ListaRicette. The
        /// collection is assigned as ItemsSource before InitializeAsync starts, so the items
        /// Refresh adds appear in the bound list.
        /// </summary>
        public void Init()
        {
            this.InitializeComponent();
            Dictionary<string, string> headerDict = HelpManager.GetHeaderDict();
            ((App)Xamarin.Forms.Application.Current).menuView.infoPopUp = "VisiteEsami SPEC";
            ((App)Xamarin.Forms.Application.Current).menuView.MenuHeader.Text = headerDict["VisiteEdEsami"];
            ((App)Xamarin.Forms.Application.Current).menuView.isTopLevel(false);
            AppState.MenuManager.Level = MenuLevel.Ricette;
            this.lstVisite = new ObservableCollection<VisitaViewModel>();
            ((ItemsView<Cell>)this.ListaRicette).ItemsSource = this.lstVisite;
            // InitializeAsync is not awaited here. Its task is kept in Initialization so a caller
            // can await the first load.
            this.Initialization = this.InitializeAsync();
            // Resetting SelectedItem on every selection keeps rows from staying highlighted and
            // lets the same row be picked again.
            this.ListaRicette.ItemSelected += delegate (object sender, SelectedItemChangedEventArgs e)
            {
                ((ListView)sender).SelectedItem = null;
            };
        }

        public Task Initialization { get; private set; }

        /// <summary>
        /// If Refresh throws, the exception is caught and dropped. The overlay is then hidden and
        /// CheckCup runs whether or not the load succeeded.
        /// </summary>
        private async Task InitializeAsync()
        {
            ((App)Xamarin.Forms.Application.Current).menuView.LoadingOverlay.IsVisible = true;
            try
            {
                await this.Refresh();
            }
            catch
            {
            }
            ((App)Xamarin.Forms.Application.Current).menuView.LoadingOverlay.IsVisible = false;
            this.CheckCup();
        }

        /// <summary>
        /// Reads the user's ULSS code from the encrypted store, keyed by CurrentCF, and looks it up
        /// in AziendeULSS.VENETO. FirstOrDefault gives null when nothing matches.
        /// </summary>
        private void CheckCup()
        {
            string currentUlssCode = Store.GetEncrypted("ULSS", AppState.CurrentCF);
            AziendaULSS AZ_Locale = AziendeULSS.VENETO.Where((AziendaULSS x) => x.Codice == currentUlssCode).FirstOrDefault<AziendaULSS>();
            if (Store.ContainsKey("CUP", AppState.CurrentCF))
            {
                string CUP = Store.GetEncrypted("CUP", AppState.CurrentCF);
            }
            // When this user has no "NewVisiteEsami" key, an onboarding popup opens with its
            // rating close control hidden, and its confirm action opens ImpostazioneCup.
            if (!Store.ContainsKey("NewVisiteEsami", AppState.CurrentCF))
            {
                ((App)Xamarin.Forms.Application.Current).menuView.OnBoardingShowing = true;
                ((App)Xamarin.Forms.Application.Current).menuView.RatingClose.IsVisible = false;
                ContentView title = HelpManager.GetContentViewFromKey(HelpManager.GetHelpDict()["ImpostaCUP"], TextAlignment.Start);
                ((App)Xamarin.Forms.Application.Current).menuView.PopUpSingle(title, delegate
                {
                    this.OpenImpostazioneCup();
                    return false;
                }, null, "Per iniziare!", "Procedi", false, true, false, null, false, false, false);
            }
        }

        /// <summary>
        /// Replaces the body content without calling HistoryManager.Push, unlike Tap and the click
        /// handlers.
        /// </summary>
        private void OpenImpostazioneCup()
        {
            ((App)Xamarin.Forms.Application.Current).menuView.BodyAreaContentView.Content = new Visite.ImpostazioneCup("VisiteEsami");
        }

        /// <summary>
        /// History is pushed before the content is replaced, so going back returns to this list.
        /// </summary>
        public void Tap(VisitaViewModel v)
        {
            HistoryManager.Push();
            ((App)Xamarin.Forms.Application.Current).menuView.BodyAreaContentView.Content = new VisitaView(v);
        }

        /// <summary>
        /// The sender must be a CustomButton whose CommandParameter holds a VisitaViewModel, or the
        /// casts throw. Each open also counts toward the rating prompt.
        /// </summary>
        public async void ViewDetail(object sender, EventArgs e)
        {
            await HelpManager.playEffect(true);
            this.SetRatingTrigger();
            CustomButton btn = (CustomButton)sender;
            HistoryManager.Push();
            ((App)Xamarin.Forms.Application.Current).menuView.BodyAreaContentView.Content = new VisitaView((VisitaViewModel)btn.CommandParameter);
        }

        public async void PreviewDetail(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);
            this.SetRatingTrigger();
            // Assumes the tapped StackLayout's first gesture recognizer is a TapGestureRecognizer
            // whose CommandParameter carries the view model.
            TapGestureRecognizer tap = (TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0];
            VisitaViewModel viewModel = (VisitaViewModel)tap.CommandParameter;
            ((App)Xamarin.Forms.Application.Current).menuView.PopUpSingle(this.CreatePreview(viewModel), delegate
            {
                this.Tap(viewModel);
                return false;
            }, null, "Ricetta del " + viewModel.DataPrescrizione, "vedi dettagli", false, true, false, null, false, false, true);
        }

        /// <summary>
        /// Builds the popup body as a ScrollView inside a ContentView. A bold priority heading and
        /// a 2-unit black rule come first, then one VisitaListElementView for each visit in the
        /// prescription.
        /// </summary>
        public ContentView CreatePreview(VisitaViewModel visitaViewModel)
        {
            PrescrizioneVisita prescrizioneVis = visitaViewModel.prescrizione;
            ScrollView scrollPrev = new ScrollView();
            StackLayout stackPreview = new StackLayout
            {
                Margin = new Thickness(10.0, 0.0, 10.0, 25.0),
                Spacing = 2.0
            };
            // An empty or null Priorita shows the "not assigned" text. For example, Priorita "B"
            // gives "Priorità B, " followed by PrioritaTitle, a newline and PrioritaDesc.
            stackPreview.Children.Add(new CustomLabel
            {
                Text = string.IsNullOrEmpty(visitaViewModel.Priorita) ? "Ricetta con priorità\nnon assegnata" : "Priorità " + visitaViewModel.Priorita + ", " + visitaViewModel.PrioritaTitle + "\n" + visitaViewModel.PrioritaDesc,
                TextColor = StaticVariables.BLACK,
                FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                FontSize = (double)((App)Xamarin.Forms.Application.Current).Resources["fontM"],
                FontAttributes = FontAttributes.Bold
            });
            stackPreview.Children.Add(new BoxView
            {
                BackgroundColor = StaticVariables.BLACK,
                HeightRequest = 2.0,
                Margin = new Thickness(0.0)
            });
            ContentView CV = new ContentView();
            using (IEnumerator<JalriZa.BusinessObjects.Visita> enumerator = prescrizioneVis.Visite.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    JalriZa.BusinessObjects.Visita visita = enumerator.Current;
                    VisitaListElementView item = new VisitaListElementView(visita);
                    stackPreview.Children.Add(item);
                    // Each visit is compared with the last one in Visite, so separators go only
                    // between items. Three visits get two separators, and a single visit gets
                    // none.
                    if (visita != prescrizioneVis.Visite.Last<JalriZa.BusinessObjects.Visita>())
                    {
                        stackPreview.Children.Add(new BoxView
                        {
                            BackgroundColor = StaticVariables.BLACK,
                            HeightRequest = 2.0,
                            Margin = new Thickness(0.0)
                        });
                    }
                }
            }
            scrollPrev.Content = stackPreview;
            CV.Content = scrollPrev;
            return CV;
        }

        /// <summary>
        /// The view persists no configuration: an empty list is returned, and SetConfiguration
        /// ignores its input.
        /// </summary>
        public List<string> GetConfiguration()
        {
            return new List<string>();
        }

        public void SetConfiguration(List<string> configuration)
        {
        }

        public void SetRefreshStatuTo(bool status)
        {
            this.ListaRicette.IsRefreshing = status;
        }

        public async Task Refresh()
        {
            // The short delay makes the method yield before it touches the list.
            await Task.Delay(10);
            this.lstVisite.Clear();
            // The two contact lookups run only while their AppState flags are unset. Later
            // refreshes therefore skip them once the data has been loaded.
            if (!AppState.GotDatiContatto)
            {
                BackendManager.RVE_122_GetContactDetails(AppState.LoginCF);
            }
            if (!AppState.GotDatiContattoCUP)
            {
                await BackendManager.RVE_139_GetCUPContacts();
            }
            // Loaded for CurrentCF, which can differ from the LoginCF used for contact details.
            // The BindingContext is replaced with a new VisiteViewModel on every refresh.
            List<PrescrizioneVisita> lstPV = BackendManager.GetPrescrizioniVisite(AppState.CurrentCF);
            this.BindingContext = new VisiteViewModel(this);
            // Keeps only available or in-charge prescriptions that are neither archived nor in
            // error. Sorting ascending by DataPrescrizione and then reversing puts the newest
            // first: dates ordered 1, 3, 2 come out 3, 2, 1.
            foreach (PrescrizioneVisita prescrizione in (from x in lstPV
                                                         where (x.Stato == "DISPONIBILE" || x.Stato == "IN_CARICO") && x.Archiviata == false && x.InError == false
                                                         orderby x.DataPrescrizione
                                                         select x).Reverse())
            {
                VisitaViewModel item = new VisitaViewModel(prescrizione);
                this.lstVisite.Add(item);
            }
            int length = this.lstVisite.Count<VisitaViewModel>();
            // Singular only for exactly one item, so zero gives "hai 0 ricette disponibili".
            this.lblDisp.Text = "hai " + length.ToString() + ((length == 1) ? " ricetta disponibile" : " ricette disponibili");
            this.ListaRicette.ItemSelected += delegate (object sender, SelectedItemChangedEventArgs e)
            {
                ((ListView)sender).SelectedItem = null;
            };
            // Stops the pull-to-refresh spinner once the list is filled.
            this.SetRefreshStatuTo(false);
            if (this.lastOpened != null)
            {
                // If lastOpened's prescription is no longer in the filtered list, lastObj is null
                // and no scroll happens.
                VisitaViewModel lastObj = (from x in this.lstVisite
                                           where x.prescrizione.NRE == this.lastOpened.prescrizione.NRE
                                           select x).FirstOrDefault();
                if (lastObj != null)
                {
                    this.ListaRicette.ScrollTo(lastObj, ScrollToPosition.Start, false);
                }
            }
            // The error popup shows once, and the flag is reset so the next refresh does not show
            // it again.
            if (AppState.ErrorsEncountered)
            {
                ContentView title = HelpManager.GetContentViewFromKey(HelpManager.GetHelpDict()["UknownError"], TextAlignment.Start);
                ((App)Xamarin.Forms.Application.Current).menuView.PopUpSingle(title, null, null, "Info", "Ok", false, true, false, null, false, false, true);
                AppState.ErrorsEncountered = false;
            }
        }

        public async void BackgroundRefresh()
        {
        }

        /// <summary>
        /// With contact data loaded, a prescription whose Form is true opens RichiediContattoCUP
        /// and any other opens ContattaCUP. Without contact data, a CIE login gets a specific
        /// message, and other logins get a generic error carrying code RVE-122.
        /// </summary>
        private async void btnContattaCUP_Clicked(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);
            if (AppState.GotDatiContatto)
            {
                VisitaViewModel brancaViewModel = (VisitaViewModel)((CustomButton)sender).CommandParameter;
                HistoryManager.Push();
                if (brancaViewModel.prescrizione.Form)
                {
                    ((App)Xamarin.Forms.Application.Current).menuView.BodyAreaContentView.Content = new Visite.RichiediContattoCUP(brancaViewModel, null, false, false, "", "VisiteEdEsami", false);
                }
                else
                {
                    ((App)Xamarin.Forms.Application.Current).menuView.BodyAreaContentView.Content = new Visite.ContattaCUP(brancaViewModel, null, true);
                }
            }
            else if (AppState.FromCie)
            {
                ContentView error = HelpManager.GetContentViewFromKey(HelpManager.GetHelpDict()["CieNoDatiContattoError"], TextAlignment.Start);
                ((App)Xamarin.Forms.Application.Current).menuView.PopUpSingle(error, delegate
                {
                    return false;
                }, null, "Attenzione!", "Ok", false, true, false, null, false, false, true);
            }
            else
            {
                Label generic_error = new Label
                {
                    Text = HelpManager.GetHelpDict()["GenericError"],
                    TextColor = StaticVariables.BLACK,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(10.0, 10.0, 10.0, 0.0),
                    FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                    FontSize = (double)((App)Xamarin.Forms.Application.Current).Resources["fontM"]
                };
                // Puts the label in the accessibility tree and gives it the same text as its
                // spoken name.
                AutomationProperties.SetIsInAccessibleTree(generic_error, true);
                AutomationProperties.SetName(generic_error, HelpManager.GetHelpDict()["GenericError"]);
                Label errorCode = new Label
                {
                    Text = "COD.RVE-122",
                    TextColor = StaticVariables.BLACK,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Margin = new Thickness(10.0, 0.0, 10.0, 5.0),
                    FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                    FontSize = (double)((App)Xamarin.Forms.Application.Current).Resources["fontS"]
                };
                AutomationProperties.SetIsInAccessibleTree(errorCode, true);
                AutomationProperties.SetName(errorCode, "CODICE RVE-122");
                ContentView CV = new ContentView();
                ScrollView scrollView = new ScrollView();
                StackLayout stackerrors = new StackLayout
                {
                    Orientation = StackOrientation.Vertical
                };
                stackerrors.Children.Add(generic_error);
                stackerrors.Children.Add(errorCode);
                scrollView.Content = stackerrors;
                CV.Content = scrollView;
                ContentView contentCall = CV;
                // After a SPID login the popup only acknowledges the error. Otherwise its confirm
                // action requests the contact details again for LoginCF.
                if (AppState.FromSpid)
                {
                    ((App)Xamarin.Forms.Application.Current).menuView.PopUpSingle(contentCall, delegate
                    {
                        return false;
                    }, null, "Attenzione!", "Ok",  false, true, false, null, false, false, false);
                }
                else
                {
                    ((App)Xamarin.Forms.Application.Current).menuView.PopUpSingle(contentCall, delegate
                    {
                        BackendManager.RVE_122_GetContactDetails(AppState.LoginCF);
                        return false;
                    }, null, "Attenzione!", "Ok", false, true, false, null, false, false, false);
                }
            }
        }

        /// <summary>
        /// Opens the CUP cancellation page for the prescription carried by the button.
        /// </summary>
        private async void btnRichiestaContatto_Clicked(object sender, EventArgs e)
        {
            CustomButton btn = (CustomButton)sender;
            VisitaViewModel visitaViewModel = (VisitaViewModel)btn.CommandParameter;
            await HelpManager.playEffect(false);
            HistoryManager.Push();
            ((App)Xamarin.Forms.Application.Current).menuView.BodyAreaContentView.Content = new Visite.CancellaRichiestaContattoCUP(visitaViewModel, true);
        }

        /// <summary>
        /// Opens the booking details for the button's prescription, passing the prescription rather
        /// than the view model.
        /// </summary>
        private async void vediPrenotazione_Clicked(object sender, EventArgs e)
        {
            CustomButton btn = (CustomButton)sender;
            VisitaViewModel visitaViewModel = (VisitaViewModel)btn.CommandParameter;
            await HelpManager.playEffect(false);
            HistoryManager.Push();
            ((App)Xamarin.Forms.Application.Current).menuView.BodyAreaContentView.Content = new Visite.DettagliPrenotazione(visitaViewModel.prescrizione);
        }

        /// <summary>
        /// All keys use the "allusers" scope, so the count is shared by every user on the device.
        /// Counting stops for good once ratingSPECShowed is stored as true.
        /// </summary>
        private void SetRatingTrigger()
        {
            bool RatingShowed = false;
            int countClick = 0;
            if (Store.ContainsKey("ratingSPECShowed", "allusers"))
            {
                RatingShowed = Store.Get<bool>("ratingSPECShowed", "allusers");
            }
            if (!RatingShowed)
            {
                if (Store.ContainsKey("nClickVisita", "allusers"))
                {
                    countClick = Store.Get<int>("nClickVisita", "allusers");
                }
                countClick++;
                Store.Set<int>("nClickVisita", countClick, "allusers");
                // The flag is set only when the count reaches exactly 2. On a fresh store the
                // second open sets canRateSPEC, and later opens keep counting without setting it
                // again.
                if (countClick == 2)
                {
                    Store.Set<bool>("canRateSPEC", true, "allusers");
                }
            }
        }
    }
}
