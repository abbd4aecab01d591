/*
 * Shows the state of a contact request already sent to a CUP for a prescription, and lets the user
 * either call that CUP or cancel the request. The constructor reads the request date, the CUP and
 * the expiry from the prescription, sets the shared menu header and info key, and builds the
 * description text. It then calls AttachEvents to wire the two buttons. Calling replaces the body
 * area with ChiamaCUP. Cancelling asks for confirmation, calls the backend and, on success,
 * returns to VisiteView built from the same prescription held in the fields the constructor
 * filled.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalriZa.PCL;
using JalriZa.Masterdetail;
using JalriZa.ViewModels;
using System.Globalization;
using JalriZa.BusinessObjects;

namespace JalriZa.AllView.Visite
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CancellaRichiestaContattoCUP : ContentView
    {

        /// <summary>
        /// The CUP the request was sent to; its Codice is what CallCUP_Clicked hands to ChiamaCUP.
        /// </summary>
        private CUP currentCUP;
        private DateTime dataRichiesta;
        private PrescrizioneVisita prescrizioneVisita;

        //isFromVisite serve per capire se provengo da Visite oppure da Esami
        private readonly bool isFromVisite;

        /// <summary>
        /// visita.prescrizione and its CupContatto_RVE138 must be non-null, or the dereferences
        /// below throw NullReferenceException before any text or events are set.
        /// </summary>
        public CancellaRichiestaContattoCUP(VisitaViewModel visita, bool _isFromVisite = false)
        {

            InitializeComponent();

            // The header dictionary must contain the key "RichiestaContattoCUP", otherwise the
            // indexer throws KeyNotFoundException.
            Dictionary<string, string> headerDict = HelpManager.GetHeaderDict();
            ((Label)((App)Application.Current).menuView.MenuHeader).Text = headerDict["RichiestaContattoCUP"];

            ((App)Application.Current).menuView.infoPopUp = "RichiestaContattoCUP£DettaglioRichiestaContatto";

            prescrizioneVisita = visita.prescrizione;

            isFromVisite = _isFromVisite;

            dataRichiesta = prescrizioneVisita.DataRichiestaContatto;
            currentCUP = prescrizioneVisita.CupContatto_RVE138;

            string priorita = visita.Priorita;

            // A request counts as expired when its expiry is at or before the current local time,
            // so an expiry equal to now is already expired.
            bool scaduta = visita.prescrizione.DataScadenzaContatto <= DateTime.Now;

            string currentCUPDescription = currentCUP.Descrizione;
            // The fixed Italian culture gives day/month/year with a 24-hour clock, e.g. two in the
            // afternoon prints as "14:00", whatever the device culture is.
            string currentDate = dataRichiesta.ToString("dd/MM/yyyy", new CultureInfo("it-IT"));
            string currentTime = dataRichiesta.ToString("HH:mm", new CultureInfo("it-IT"));

            // An expired request gets no callback promise, only the choice to call or cancel.
            if (scaduta)
            {
                DescriptionText.Text = "É stata inviata una richiesta di contatto al CUP " + currentCUPDescription + " in data " + currentDate + " alle ore " + currentTime +
                ". " + "\n\n " +
                "In qualsiasi momento puoi decidere di chiamare il CUP o annullare la richiesta di contatto.";
            }
            else
            {
                // Only the exact, case-sensitive value "B" gets the 2-working-day promise; any
                // other priority, including null, falls to 4 days.
                if (priorita == "B")
                {
                    DescriptionText.Text = "É stata inviata una richiesta di contatto al CUP di " + currentCUPDescription + " in data " + currentDate + " alle ore " + currentTime +
                    ". " + "\n\n " +
                    "Il CUP si impegna a ricontattarti entro 2 giorni lavorativi. " + "\n\n " +
                    "In qualsiasi momento puoi decidere di chiamare il CUP o annullare la richiesta di contatto.";
                }
                else
                {
                    DescriptionText.Text = "É stata inviata una richiesta di contatto al CUP di " + currentCUPDescription + " in data " + currentDate + " alle ore " + currentTime +
                    ". " + "\n\n " +
                    "Il CUP si impegna a ricontattarti entro 4 giorni lavorativi. " + "\n\n " +
                    "In qualsiasi momento puoi decidere di chiamare il CUP o annullare la richiesta di contatto.";
                }

            }

            // Runs last, so the buttons are live only once the fields they use have been filled.
            AttachEvents();

        }

        public void AttachEvents()
        {

            TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
            // The handler awaits the task, so any exception that CallCUP_Clicked does not catch
            // surfaces in this lambda.
            gestureRecognizer.Tapped += async (s, e) =>
            {
                await CallCUP_Clicked(s, e);
            };

            GestureManager.AddGesture(btnCallCUP, gestureRecognizer);

            TapGestureRecognizer gestureRecognizer2 = new TapGestureRecognizer();
            gestureRecognizer2.Tapped += async (s, e) =>
            {
                await CancelRequest_Clicked(s, e);
            };

            GestureManager.AddGesture(btnCancelRequest, gestureRecognizer2);

        }

        /// <summary>
        /// Any exception from the sound or from building ChiamaCUP is reported with the
        /// "DialerError" alert, and the current view stays in place.
        /// </summary>
        public async Task CallCUP_Clicked(object sender, EventArgs e)
        {

            try
            {

                await HelpManager.playEffect();

                ((App)Application.Current).menuView.BodyAreaContentView.Content = new ChiamaCUP(prescrizioneVisita, currentCUP.Codice, "RichiestaContatto");

            }
            catch (Exception ex)
            {

                await HelpManager.ShowAlert("DialerError", (string)"Info");

            }

        }

        private async Task CancelRequest_Clicked(object sender, EventArgs e)
        {
            await CancellaRichiesta();
        }

        private async Task CancellaRichiesta()
        {

            try
            {

                await HelpManager.playEffect();

                ContentView cv = HelpManager.GetContentViewFromKey("L’operazione che stai per compiere è definitiva. Confermi di voler continuare?");

                // Nothing further happens unless the user confirms in the popup.
                var l = await ((App)(Application.Current)).menuView.PopUpConfirm(cv);

                if (l)
                {

                    ((App)Application.Current).menuView.LoadingOverlay.IsVisible = true;

                    // The overlay stays visible for the whole backend call. The second argument is
                    // passed as true without further handling here.
                    bool result =
                        await BackendManager.RVE_138_CancelScheduleForm(prescrizioneVisita, true);

                    ((App)Application.Current).menuView.LoadingOverlay.IsVisible = false;

                    if (result == true)
                    {

                        ContentView cv2 = HelpManager.GetContentViewFromKey(HelpManager.GetHelpDict()["OperazioneAvvenutaConSuccesso"]);

                        ((App)Application.Current).menuView.PopUpSingle(cv2, () =>
                        {
                            // Both buttons of the success popup lead back to the list, so the user
                            // cannot stay on this screen after cancelling.
                            ReturnToVisiteEsami();
                            return false;
                        }, () =>
                        {
                            ReturnToVisiteEsami();
                            return false;
                        },
                        "Conferma", "Ok");

                    }
                    else
                    {

                        ContentView cv3 = HelpManager.GetContentViewFromKey("Ops! Sembra esserci qualche problema.\nLa richiesta di annullamento del contatto dal CUP non è andata a buon fine.\nRiprova più tardi.");

                        ((App)Application.Current).menuView.PopUpSingle(cv3, () => { return false; }, () => { return false; },
                        "Conferma", "Ok");

                    }

                }

            }
            catch
            {

                // The overlay is also hidden here because an exception thrown by the backend call
                // skips the earlier hide and would otherwise leave it on screen.
                ContentView cv4 = HelpManager.GetContentViewFromKey("Ops! Sembra esserci qualche problema.\nLa richiesta di annullamento del contatto dal CUP non è andata a buon fine.\nRiprova più tardi.");

                ((App)Application.Current).menuView.PopUpSingle(cv4, () => { return false; }, () => { return false; },
                        "Conferma", "Ok");

                ((App)Application.Current).menuView.LoadingOverlay.IsVisible = false;

            }

        }

        /// <summary>
        /// Always rebuilds VisiteView from the same prescription with a new view model, regardless
        /// of the isFromVisite flag.
        /// </summary>
        public void ReturnToVisiteEsami()
        {
            ((App)Application.Current).menuView.BodyAreaContentView.Content = new VisiteView(new VisitaViewModel(prescrizioneVisita));
        }

        /// <summary>
        /// Exposes the flag set once in the constructor. The code shown here never reads it, so
        /// only callers use it.
        /// </summary>
        public bool IsFromVisite
        {
            get
            {
                return this.isFromVisite;
            }
        }

    }

}
