/*
 * Shows the details of a booked visit from a prescription and offers three actions on it: opening
 * the ChiamaCUP view, opening the saved booking PDF and cancelling the booking. The constructor
 * loads the encrypted PDF for the booking code and current user from Store, sets the shared menu
 * header and base help key, then calls Refresh. Refresh fills the labels, binds a VisitaViewModel,
 * adds one VisitaPrenotazioneView per visit, wires the tap gestures and picks the visible buttons.
 * Which buttons show depends on whether the current time is past the booking's cancellation
 * deadline. Cancellation asks for confirmation, tries a backend delete and, if that fails, a
 * delayed timeout update, then reports the outcome and navigates back to VisiteView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JalriZa.BusinessObjects;
using JalriZa.Masterdetail;
using JalriZa.Models;
using JalriZa.PCL;
using JalriZa.State;
using JalriZa.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView.Visite
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DettagliPrenotazione : ContentView
    {
        PrescrizioneVisita prescrizioneVisita;
        /// <summary>
        /// Built from the booked appointment; its DataFineCancellazionePrenotazione drives both the
        /// deadline label and the choice of buttons.
        /// </summary>
        PrenotazioneViewModel disponibilita;
        /// <summary>
        /// Holds the base64 PDF read once here, or null when Store has no entry, so a PDF stored
        /// after this view is created is not seen.
        /// </summary>
        string pdfBase64String;
        Dictionary<string, string> helps = HelpManager.GetHelpDict();

        public DettagliPrenotazione(PrescrizioneVisita _visita)
        {
            prescrizioneVisita = _visita;
            disponibilita = new PrenotazioneViewModel(_visita.PrenotazioneBooked);

            // The key combines the booking code with the current fiscal code, so each user's
            // stored PDF for the same booking is looked up separately.
            if (Store.ContainsKey("pdf_" + _visita.PrenotazioneBooked.CodicePrenotazione, AppState.CurrentCF))
            {
                pdfBase64String = Store.GetEncrypted("pdf_" + _visita.PrenotazioneBooked.CodicePrenotazione, AppState.CurrentCF);
            }
            else
            {
                pdfBase64String = null;

            }

            InitializeComponent();

            var headerDict = HelpManager.GetHeaderDict();
            var helpDict = HelpManager.GetHelpDict();

            // Settiamo settings menu
            App app = (App)Xamarin.Forms.Application.Current;
            // This resets the help key list to the base entry; SetButtonsVisibilityAndInfoMsg
            // later appends further keys to it.
            app.menuView.infoPopUp = "DettaglioPrenotazioneBase";
            app.menuView.MenuHeader.Text = headerDict["DettaglioPrenotazione"];
            app.menuView.isTopLevel(false);

            AppState.MenuManager.Level = MenuLevel.Ricette;

            Refresh();
        }

        public void Refresh()
        {
            medicoLabel.Text = "medico prescrittore: " + prescrizioneVisita.MedicoPrescrittoreNome + " " + prescrizioneVisita.MedicoPrescrittoreCognome;
            // With no visits FirstOrDefault yields null, and the label falls back to an empty
            // string.
            lblQuesitoDiag.Text = prescrizioneVisita.Visite.FirstOrDefault()?.QuesitoDiagnostico ?? "";

            // Both parts come from the same deadline, e.g. 14:30 on 05/03/2024 gives "entro le ore
            // 14:30 del giorno 05/03/2024".
            string tmpText = $"puoi cancellare questa prenotazione entro le ore {disponibilita.DataFineCancellazionePrenotazione:HH:mm} del giorno {disponibilita.DataFineCancellazionePrenotazione:dd/MM/yyyy}";
            cancellaPrenotazioneLabel.Text = tmpText;
            AutomationProperties.SetName(cancellaPrenotazioneLabel, tmpText);
            AutomationProperties.SetIsInAccessibleTree(cancellaPrenotazioneLabel, true);

            VisitaViewModel model = new VisitaViewModel(prescrizioneVisita);
            this.BindingContext = model;

            // The state row is hidden when the view model has no state text.
            stateLayout.IsVisible = !string.IsNullOrEmpty(model.StateString);

            // Each visit shares the same PrenotazioneViewModel, so every child view sees the same
            // deadline.
            foreach (BusinessObjects.Visita v in prescrizioneVisita.Visite)
            {
                AddVisita(v, disponibilita);
            }

            AttachEvents();
            SetButtonsVisibilityAndInfoMsg();
        }

        public void AttachEvents()
        {
            TapGestureRecognizer btnCloseSlideRecognizer = new TapGestureRecognizer();
            // Closing the slide re-enables and shows the standard button row and restores
            // accessibility on the main layout, undoing what the "other actions" tap does below.
            btnCloseSlideRecognizer.Tapped += async (s, e) =>
            {
                await HelpManager.playEffect();

                stackBtnStandard.IsEnabled = true;
                altreAzioniSlide.IsVisible = false;
                stackBtnStandard.IsVisible = true;

                MyAccessibilityManager.SetAccessibility(mainLayout, true);


            };
            GestureManager.AddGesture(btnCloseSlide, btnCloseSlideRecognizer);

            TapGestureRecognizer altreAzioniRecognizer = new TapGestureRecognizer();
            altreAzioniRecognizer.Tapped += async (s, e) =>
            {
                await HelpManager.playEffect();

                stackBtnStandard.IsEnabled = false;
                altreAzioniSlide.IsVisible = true;

                stackBtnStandard.IsVisible = false;

                // Taking the main layout out of accessibility keeps screen readers on the open
                // slide.
                MyAccessibilityManager.SetAccessibility(mainLayout, false);

            };
            GestureManager.AddGesture(altreAzioniBtn, altreAzioniRecognizer);

            TapGestureRecognizer chiamaCupBtnRecognizer = new TapGestureRecognizer();
            chiamaCupBtnRecognizer.Tapped += async (s, e) =>
            {
                await HelpManager.playEffect();

                ChiamaCup();

            };
            GestureManager.AddGesture(chiamaCUPBtn, chiamaCupBtnRecognizer);
            // One recognizer serves both the standalone button and the slide button, so both run
            // the same ChiamaCup path.
            GestureManager.AddGesture(chiamaCupBtnSlide, chiamaCupBtnRecognizer);


            TapGestureRecognizer esportaPromemoriaBtnRecognizer = new TapGestureRecognizer();
            esportaPromemoriaBtnRecognizer.Tapped += async (s, e) =>
            {
                await EsportaPrenotazione();
            };
            GestureManager.AddGesture(esportaPromemoriaBtn, esportaPromemoriaBtnRecognizer);

            TapGestureRecognizer cancellaPrenotazioneBtnRecognizer = new TapGestureRecognizer();
            cancellaPrenotazioneBtnRecognizer.Tapped += async (s, e) =>
            {
                // Goes through the wrapper so the loading overlay is hidden even when cancellation
                // throws.
                await CancellaPrenotazione_Clicked(s, e);
            };
            GestureManager.AddGesture(cancellaPrenotazioneBtnSlide, cancellaPrenotazioneBtnRecognizer);
        }

        /// <summary>
        /// Metodi per il popolamento dinamico delle visite
        /// </summary>

        public void AddVisita(Visita visita, PrenotazioneViewModel disponibilita)
        {
            // Inserting at index 0 reverses the order: visits A, B, C in Visite show as C, B, A.
            visiteList.Children.Insert(0, new VisitaPrenotazioneView(visita, disponibilita));
        }

        public void ChiamaCup()
        {
            // Bookings made in the app use the CUP stored on the booking; others use the AULSS
            // that provides the booked service.
            if (prescrizioneVisita.PrenotataInApp)
            {
                ((App)Xamarin.Forms.Application.Current).menuView.BodyAreaContentView.Content = new ChiamaCUP(prescrizioneVisita, prescrizioneVisita.PrenotazioneBooked.CUP, "DettaglioPrenotazione");
            }
            else
            {
                ((App)Xamarin.Forms.Application.Current).menuView.BodyAreaContentView.Content = new ChiamaCUP(prescrizioneVisita, prescrizioneVisita.AULSSErogazionePrestazionePrenotata, true, "DettaglioPrenotazione");
            }
        }

        public async Task CancellaPrenotazione()
        {
            ContentView cancellaPrenotazioneInfo_TEST = HelpManager.GetContentViewFromKey("L’operazione che stai per compiere è definitiva. Confermi di voler continuare?", TextAlignment.Start);

            // Nothing happens unless the user confirms; the overlay shown next is not hidden here
            // but by CancellaPrenotazione_Clicked, so direct callers must hide it themselves.
            if (await ((App)Xamarin.Forms.Application.Current).menuView.PopUpConfirm(cancellaPrenotazioneInfo_TEST, null, "Attenzione!", "Conferma", "Annulla"))
            {

                ((App)Application.Current).menuView.BlueLoadingOverlay.IsVisible = true;


                // The literal status string is passed as it stands to the delete call.
                if (await BackendManager.RVE_29_AppointmentDelete(prescrizioneVisita, "DISPONIBILE".ToString(), true))
                {
                    ContentView cancellaPrenotazioneSuccessInfo_TEST = HelpManager.GetContentViewFromKey("Operazione avvenuta con successo!", TextAlignment.Start);
                    ((App)Xamarin.Forms.Application.Current).menuView.PopUpSingle(cancellaPrenotazioneSuccessInfo_TEST, () =>
                    {
                        // Both popup callbacks navigate back, so either button leaves this view
                        // after a successful cancellation.
                        ReturnToVisiteEdEsami();
                        return false;
                    }, () =>
                    {
                        ReturnToVisiteEdEsami();
                        return false;
                    },
                    "Conferma", "Ok");
                }
                else
                {
                    // After a failed delete the code waits 15 seconds, with the overlay still
                    // shown, before trying the timeout update as a second way to complete the
                    // cancellation.
                    await Task.Delay(15000);

                    // A true result is reported to the user as a successful cancellation, just
                    // like a successful delete.
                    if (await BackendManager.RVE_137_PrenotazioneTimeoutUpdate(prescrizioneVisita, AppState.CurrentCF))
                    {
                        ContentView cancellaPrenotazioneSuccessInfo_TEST = HelpManager.GetContentViewFromKey("Operazione avvenuta con successo!", TextAlignment.Start);
                        ((App)Xamarin.Forms.Application.Current).menuView.PopUpSingle(cancellaPrenotazioneSuccessInfo_TEST, () =>
                        {
                            ReturnToVisiteEdEsami();
                            return false;
                        }, () =>
                        {
                            ReturnToVisiteEdEsami();
                            return false;
                        },
                        "Conferma", "Ok");
                    }
                    else
                    {
                        // Both backend calls failed: an error popup appears and the view stays
                        // open.
                        ContentView cancellaPrenotazioneSuccessInfo_TEST = HelpManager.GetContentViewFromKey("Ops, si è verificato un errore!\nTi invitiamo a riprovare più tardi.", TextAlignment.Start);
                        ((App)Xamarin.Forms.Application.Current).menuView.PopUpSingle(cancellaPrenotazioneSuccessInfo_TEST, null, null, "Attenzione", "Ok");
                    }
                }

            }
        }

        /// <summary>
        /// Apre il pdf salvato della prenotazione
        /// </summary>
        public async Task EsportaPrenotazione()
        {
            await HelpManager.playEffect();
            await HelpManager.animateView(lblEsporta);

            ContentView esportaPromemoriaPrenotazioneInfo_TEST = new ContentView()
            {
                Content = new CustomLabel
                {
                    Text = helps["Esporta"],
                    FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                    FontSize = (double)Application.Current.Resources["fontM"],
                    TextColor = StaticVariables.BLACK,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(10, 10, 10, 20),
                }
            };

            // The help popup is shown only when a PDF was loaded; its OK callback opens the file,
            // so EsportaPrenotazioneAction only runs with a non-empty string.
            if (!string.IsNullOrEmpty(pdfBase64String))
            {
                ((App)Xamarin.Forms.Application.Current).menuView.PopUpSingle(esportaPromemoriaPrenotazioneInfo_TEST, () =>
                {
                    EsportaPrenotazioneAction();
                    return false;
                }, null, "Attenzione", "Ok");
            }
            else
            {
                // A missing or empty PDF shows the generic error popup instead.
                ContentView noPdfInfo_TEST = HelpManager.GetContentViewFromKey("Ops, si è verificato un errore!\nTi invitiamo a riprovare più tardi.", TextAlignment.Start);
                ((App)Xamarin.Forms.Application.Current).menuView.PopUpSingle(noPdfInfo_TEST, null, null, "Attenzione", "Ok");
            }
        }

        public void EsportaPrenotazioneAction()
        {
            string nre = prescrizioneVisita.NRE;

            // Convert.FromBase64String throws FormatException if the stored text is not valid
            // base64. The file name embeds the prescription NRE, e.g. NRE "123" gives
            // "PrenotazioneRicetta_NRE_123.pdf".
            FileUtility.OpenFile(System.Convert.FromBase64String(pdfBase64String), "PrenotazioneRicetta_" + "NRE_" + nre + ".pdf", "application/pdf");
        }

        /// <summary>
        /// Replaces the body area with a new VisiteView over a fresh view model built from the same
        /// prescription.
        /// </summary>
        public void ReturnToVisiteEdEsami()
        {
            ((App)Xamarin.Forms.Application.Current).menuView.BodyAreaContentView.Content = new VisiteView(new VisitaViewModel(prescrizioneVisita));
        }

        /// <summary>
        /// Metodi per la cancellazione della prenotazione
        /// </summary>
        public async Task CancellaPrenotazione_Clicked(object sender, System.EventArgs e)
        {
            // Any exception from confirmation, the backend calls or the popups is swallowed, so
            // the overlay line below always runs.
            try
            {
                await CancellaPrenotazione();
            }
            catch { }

            ((App)Application.Current).menuView.BlueLoadingOverlay.IsVisible = false;
        }

        public void SetButtonsVisibilityAndInfoMsg()
        {
            esportaPromemoriaBtn.IsVisible = true;
            ((App)Xamarin.Forms.Application.Current).menuView.infoPopUp += "£EsportaPrenotazione";

            // The comparison uses local time. Once the deadline has passed only the standalone CUP
            // button shows and cancellation is not offered.
            if (DateTime.Now > disponibilita.DataFineCancellazionePrenotazione)
            {
                chiamaCUPBtn.IsVisible = true;
                ((App)Xamarin.Forms.Application.Current).menuView.infoPopUp += "£ChiamaCUP";
            }
            else
            {
                // Before the deadline the CUP and cancel actions sit in the slide, reached through
                // the "other actions" button.
                altreAzioniBtn.IsVisible = true;

                chiamaCupBtnSlide.IsVisible = true;
                cancellaPrenotazioneBtnSlide.IsVisible = true;
                ((App)Xamarin.Forms.Application.Current).menuView.infoPopUp += "£ChiamaCUP";
                ((App)Xamarin.Forms.Application.Current).menuView.infoPopUp += "£CancellaPrenotazione";
            }
        }
    }
}
