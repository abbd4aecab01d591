/*
 * Builds the screen that shows how a prescribed visit can be booked at a CUP. The constructor
 * fills the header labels from the stored ULSS/CUP codes for the current CF, then starts
 * InitializeAsync without awaiting it and wires the taps. Refresh asks the backend for
 * appointments and either adds availability rows, flags direct acceptance, or swaps the body to
 * the contact-request form. InitializeAsync then picks the info popup and which panels are shown
 * from isAccettazioneDiretta. Tap handlers replace the body content with other views and read the
 * same shared fields.
 */
using Refractored.XamForms.PullToRefresh;
using JalriZa.BusinessObjects;
using JalriZa.Masterdetail;
using JalriZa.Models;
using JalriZa.PCL;
using JalriZa.State;
using JalriZa.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView.Visite
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContattaCUP : ContentView
    {
        /// <summary>
        /// The CUP whose code is sent to the appointment search and to the next screens. It is the
        /// one passed in, or the one found from the stored code.
        /// </summary>
        private CUP currentCUP;
        private AziendaULSS currentULSS;
        private VisitaViewModel prescrizioneVisita;

        /// <summary>
        /// Chooses the "Multi" or "Unico" info popup key in InitializeAsync.
        /// </summary>
        private readonly bool hasMoreCup;
        private readonly bool isFromVisite;
        /// <summary>
        /// Set only by Refresh when the backend answers Diretta. InitializeAsync and the
        /// send-message tap read it afterwards.
        /// </summary>
        private bool isAccettazioneDiretta;

        public ContattaCUP(VisitaViewModel visitaViewModel, CUP _currentCUP = null, bool _isFromVisite = false)
        {
            InitializeComponent();

            Dictionary<string, string> HEADER_DICT = HelpManager.GetHeaderDict();

            ((App)Application.Current).menuView.isTopLevel(false);
            ((App)Application.Current).menuView.MenuHeader.Text = HEADER_DICT["ContattaIlCup"];

            // Marks the menu as being one level down, together with the isTopLevel(false) call
            // above.
            AppState.MenuManager.Level = MenuLevel.Secondo;

            prescrizioneVisita = visitaViewModel;
            currentCUP = _currentCUP;
            isFromVisite = _isFromVisite;
            isAccettazioneDiretta = false;


            // Both stored keys for the current CF are needed. Without them no header labels are
            // built and currentCUP keeps whatever was passed in, possibly null.
            if (Store.ContainsKey("ULSS", AppState.CurrentCF)
                && Store.ContainsKey("CUP", AppState.CurrentCF))
            {

                // A CUP passed by the caller wins over the stored one. Only its Codice is used for
                // the ULSS lookup.
                string currentCUPCode = (currentCUP == null ? Store.GetEncrypted("CUP", AppState.CurrentCF) : currentCUP.Codice);
                string currentAZULSSCode = Store.GetEncrypted("ULSS", AppState.CurrentCF);

                // The ULSS is found by searching each ULSS's list for the CUP code, not by the
                // stored ULSS code. It is null when no list contains that code, and then the block
                // below is skipped.
                currentULSS = AziendeULSS.VENETO.Where(x => x.ListaULSS.Any(y => y.Codice == currentCUPCode)).FirstOrDefault();

                if (currentULSS != null)
                {
                    // Only when no CUP was passed in is the stored code resolved to a CUP object,
                    // from the ULSS just found.
                    if (currentCUP == null)
                        currentCUP = currentULSS.ListaULSS.Where(x => x.Codice == currentCUPCode).FirstOrDefault();

                    btnCercaInAltroCUP.IsVisible = true;
                    FlexLayout main = new FlexLayout
                    {
                        Children =
                        {
                             new Label
                             {
                                 Text = "Ricetta del ",
                                 HorizontalOptions = LayoutOptions.Start,
                                 VerticalOptions = LayoutOptions.Start,
                                 FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                                 TextColor = StaticVariables.BLACK,
                                 FontSize = (double)((App)Application.Current).Resources["fontM"]
                             },
                             new CustomLabel
                             {
                                 Text = prescrizioneVisita.DataPrescrizione,
                                 HorizontalOptions = LayoutOptions.Start,
                                 VerticalOptions = LayoutOptions.Start,
                                 FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                                 TextColor = StaticVariables.BLACK,
                                 FontSize = (double)((App)Application.Current).Resources["fontM"],
                                 FontAttributes = FontAttributes.Bold
                             },
                        },
                        Margin = new Thickness(10, 0, 10, 0),

                    };
                    // The row is exposed as a single accessible element named with the full
                    // phrase, so the two labels are read as one.
                    AutomationProperties.SetIsInAccessibleTree(main, true);
                    AutomationProperties.SetName(main, "Ricetta del " + prescrizioneVisita.DataPrescrizione);
                    ceRicettaContainer.Children.Add(main);


                    // Adds one label per prescribed visit. The visible text is lowercased, while
                    // the accessible name keeps the original case.
                    foreach (var item in prescrizioneVisita.prescrizione.Visite)
                    {

                        Label valuerLbl = new Label

                        {
                            Text = ("- " + item.Descrizione.ToLower()),
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Start,
                            FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                            TextColor = StaticVariables.BLACK,
                            FontSize = (double)((App)Application.Current).Resources["fontM"],
                            Margin = new Thickness(10, 0, 10, 0),

                        };
                        AutomationProperties.SetIsInAccessibleTree(valuerLbl, true);
                        AutomationProperties.SetName(valuerLbl, "- " + item.Descrizione);
                        ceRicettaContainer.Children.Add(valuerLbl);
                    }
                    


                    lblULSS.Text = currentULSS.Descrizione;
                    AutomationProperties.SetIsInAccessibleTree(lblULSS, true);
                    AutomationProperties.SetName(lblULSS, currentULSS.Descrizione);
                    lblCUP.Text = currentCUP.Descrizione;
                    AutomationProperties.SetIsInAccessibleTree(lblCUP, true);
                    AutomationProperties.SetName(lblCUP, currentCUP.Descrizione);
                    lblAccettazioneDiretta.Text = "verifica le modalità di accesso previste dalla struttura sanitaria";
                    AutomationProperties.SetName(lblAccettazioneDiretta, "verifica le modalità di accesso previste dalla struttura sanitaria");
                }

            }
            // Not awaited, so it runs only up to its first await here. AttachEvents can therefore
            // run before Refresh has finished and the panels are chosen.
            InitializeAsync();
            AttachEvents();

        }

        /// <summary>
        /// Shows the loading overlay and runs Refresh, then picks the info popup and which panels
        /// are visible. Any exception from Refresh sets stay to false, so no panel or popup is
        /// chosen and the bookable layout is not shown. The overlay is always hidden at
        /// the end, on every path.
        /// </summary>
        private async Task InitializeAsync()
        {
            bool stay = true;

            try
            {
                ((App)Application.Current).menuView.LoadingOverlay.IsVisible = true;
                stay = await Refresh();
            }
            catch (Exception)
            {
                stay = false;
            }

            if (stay)
            {

                // Each of the four popup keys combines the single or multi CUP case with direct
                // acceptance versus bookable.
                if (hasMoreCup)
                {
                    if (isAccettazioneDiretta)
                    {
                        ((App)Application.Current).menuView.infoPopUp = "ContattaCUPAccettazioneDirettaMulti£AccettazioneDiretta";
                    }
                    else
                    {
                        ((App)Application.Current).menuView.infoPopUp = "ContattaCUPPrenotabileMulti£AccettazioneDiretta";
                    }
                }
                else
                {
                    if (isAccettazioneDiretta)
                    {
                        ((App)Application.Current).menuView.infoPopUp = "ContattaCUPAccettazioneDirettaUnico£PrenotazioneSincrona";
                    }
                    else
                    {
                        ((App)Application.Current).menuView.infoPopUp = "ContattaCUPPrenotabileUnico£PrenotazioneSincrona";
                    }

                }


                if (isAccettazioneDiretta)
                {
                    // The "\n" splits the message over two lines. The same string is used as the
                    // accessible name.
                    string text = "prestazione erogabile \n in accettazione diretta";

                    lblprenotazionediretta.Text = text;
                    AutomationProperties.SetName(lblprenotazionediretta, text);

                    STVisitaMedicaPrenotabile.IsVisible = false;
                    STVisitaMedicaAccettazioneDiretta.IsVisible = true;

                    // In direct acceptance the "other options" button is hidden and the call and
                    // search-other-CUP actions are shown as main buttons instead.
                    btnNotSuitableOption.IsVisible = false;
                    CercaAltroCUPMainBtn.IsVisible = true;
                    ChiamaCUPMainBtn.IsVisible = true;

                }
                else
                {
                    string text = "puoi prenotare direttamente \n questa prestazione se lo desideri";

                    lblprenotazionediretta.Text = text;
                    AutomationProperties.SetName(lblprenotazionediretta, text);

                    STVisitaMedicaPrenotabile.IsVisible = true;
                    STVisitaMedicaAccettazioneDiretta.IsVisible = false;

                    btnInviaRichiestaContattoCUP.IsVisible = true;
                }


            }

            ((App)Application.Current).menuView.LoadingOverlay.IsVisible = false;
        }

        /// <summary>
        /// Needs currentCUP to be non-null, since its Codice is read at once. A throw here is
        /// caught by InitializeAsync, which then treats the result as stay = false. Returns false
        /// only when it has already navigated away to the contact form.
        /// </summary>
        public async Task<bool> Refresh()
        {
            bool stay = true;
            var tuple = await BackendManager.RVE_27_AppointmentSearch(prescrizioneVisita.prescrizione, currentCUP.Codice);
            var response = tuple.Item1;
            var listaPrenotazioni = tuple.Item2;

            // An empty or null list with a NONE answer is treated as Form. For example, (NONE, 0
            // items) becomes Form and goes to RichiediContattoCUP. (Disponibilita, 0 items) stays
            // Disponibilita and shows an empty panel.
            if(listaPrenotazioni == null || listaPrenotazioni.Count == 0)
            {
                if(response == StaticVariables.RispostaPrenotazione.NONE)
                {
                    response = StaticVariables.RispostaPrenotazione.Form;
                }
            }

            if (response == StaticVariables.RispostaPrenotazione.Disponibilita)
            {
                // A Disponibilita answer can still carry a null list, so the null check is kept.
                if (listaPrenotazioni != null)
                {
                    foreach (var prenotazione in listaPrenotazioni)
                    {
                        // One DisponibilitaListElementView per appointment, stacked with a 6-unit
                        // bottom gap, each given the visit, the wrapped appointment and the CUP.
                        STVisitaMedicaPrenotabile.Children.Add(new DisponibilitaListElementView(prescrizioneVisita, new PrenotazioneViewModel(prenotazione), currentCUP)
                        {
                            Margin = new Thickness(0, 0, 0, 6)
                        });
                    }
                }


            }
            else if (response == StaticVariables.RispostaPrenotazione.Form)
            {
                // Returning false keeps InitializeAsync from setting panels on this view after the
                // body has been replaced.
                stay = false;
                ((App)Application.Current).menuView.BodyAreaContentView.Content = new RichiediContattoCUP(prescrizioneVisita, currentCUP, false, false, "", "VisiteEdEsami", true);
            }
            else if (response == StaticVariables.RispostaPrenotazione.Diretta)
            {
                // Only sets the flag. The layout change happens in InitializeAsync after this
                // method returns.
                isAccettazioneDiretta = true;
            }

            return stay;
        }

        public void AttachEvents()
        {
            // Closing the slide undoes what the open gesture at 286 does: it re-enables
            // accessibility on mainLayout, shows the options button again and hides the slide.
            TapGestureRecognizer closeViewGesture = new TapGestureRecognizer();
            closeViewGesture.Tapped += (s, e) =>
            {
                MyAccessibilityManager.SetAccessibility(mainLayout, true);
                btnNotSuitableOption.IsVisible = true;
                altreAzioniSlide.IsVisible = false;
            };
            GestureManager.AddGesture(btnCloseSlide, closeViewGesture);


            // The same recognizer is attached to both call buttons, so either one runs
            // ChiamaCUP_Clicked.
            TapGestureRecognizer chiamaCUPGesture = new TapGestureRecognizer();
            chiamaCUPGesture.Tapped += async (s, e) =>
            {
                await ChiamaCUP_Clicked(s, e);
            };
            GestureManager.AddGesture(btnChiamaCUP, chiamaCUPGesture);
            GestureManager.AddGesture(ChiamaCUPMainBtn, chiamaCUPGesture);


            // Both search buttons open ContattaAltroCup with the current visit and CUP.
            TapGestureRecognizer cercaAltroCUPGesture = new TapGestureRecognizer();
            cercaAltroCUPGesture.Tapped += (s, e) => 
            {
                ((App)Application.Current).menuView.BodyAreaContentView.Content = new ContattaAltroCup(prescrizioneVisita, currentCUP, false, false, "", true);
            };
            GestureManager.AddGesture(btnCercaInAltroCUP, cercaAltroCUPGesture);
            GestureManager.AddGesture(CercaAltroCUPMainBtn, cercaAltroCUPGesture);


            TapGestureRecognizer openAltreAzioniGesture = new TapGestureRecognizer();
            openAltreAzioniGesture.Tapped += (s, e) =>
            {
                btnNotSuitableOption.IsVisible = false;
                altreAzioniSlide.IsVisible = true;
                // Accessibility on mainLayout is turned off while the slide is open, so screen
                // readers do not reach the controls behind it.
                MyAccessibilityManager.SetAccessibility(mainLayout, false);
            };
            GestureManager.AddGesture(btnNotSuitableOption, openAltreAzioniGesture);


            // isAccettazioneDiretta is read at tap time, so the last argument reflects the Refresh
            // result: "" for direct acceptance, "Prenotazione" otherwise.
            TapGestureRecognizer inviaMessaggioGesture = new TapGestureRecognizer();
            inviaMessaggioGesture.Tapped += (s, e) =>
            {
                ((App)Application.Current).menuView.BodyAreaContentView.Content = new RichiediContattoCUP(prescrizioneVisita, currentCUP, false, false, "", (isAccettazioneDiretta?"":"Prenotazione"), false);
            };
            GestureManager.AddGesture(btnInviaRichiestaContattoCUP, inviaMessaggioGesture);
        }

        /// <summary>
        /// Plays the effect and calls HistoryManager.Push before the body is replaced, so both
        /// happen while this view is still the content. The call screen gets the raw prescription,
        /// the CUP code and "ContattaCUP" as its origin.
        /// </summary>
        public async Task ChiamaCUP_Clicked(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);
            HistoryManager.Push();
            ((App)Application.Current).menuView.BodyAreaContentView.Content = new ChiamaCUP(prescrizioneVisita.prescrizione, currentCUP.Codice, "ContattaCUP");
        }

        /// <summary>
        /// Exposes the constructor flag. It is not changed after construction.
        /// </summary>
        public bool IsFromVisite
        {
            get { return this.isFromVisite; }
        }

        /// <summary>
        /// Gives callers the same VisitaViewModel instance that this view renders and passes to the
        /// next screens.
        /// </summary>
        public VisitaViewModel GetCurrentPrescrizioneVisita()
        {
            return prescrizioneVisita;
        }
    }
}
