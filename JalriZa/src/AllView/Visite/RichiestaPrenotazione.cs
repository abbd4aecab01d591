/*
 * Shows a chosen appointment slot for a prescribed visit and lets the user confirm the booking or
 * go back. The constructor configures the shared menu view (header, info key, back level) and
 * fills the labels from the visit and availability view models. Confirming asks for confirmation,
 * shows the loading overlay, records the CUP code on the prescription and sends the booking
 * request. ManageResponseMsg maps the returned string to a popup. The popup callbacks then replace
 * the body area with the booking details page, the CUP contact form, or a new instance of this
 * view.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView.Visite {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class RichiestaPrenotazione : global::Xamarin.Forms.ContentView {
        
        /// <summary>
        /// Visit whose prescription is booked, updated with the selected CUP and handed to the
        /// details page, the contact form and RefreshPage.
        /// </summary>
        private global::JalriZa.ViewModels.VisitaViewModel visita;
        
        /// <summary>
        /// Selected slot: its date, time and place fill the labels, its Prenotazione is sent to the
        /// booking call, and RefreshPage passes it unchanged to the new instance.
        /// </summary>
        private global::JalriZa.ViewModels.PrenotazioneViewModel disponibilita;
        
        /// <summary>
        /// CUP whose Codice is both written onto the prescription and passed to the booking call.
        /// </summary>
        private readonly CUP currentCUP;
        
        /// <summary>
        /// Fiscal code read once in the constructor and passed to both RVE_137 calls, so a later
        /// change of State.AppState.CurrentCF does not reach this instance.
        /// </summary>
        private readonly string cf;
        
        /// <summary>
        /// Set to true when the user taps Cambia, just before the simulated back press.
        /// </summary>
        private bool backFromModifica;

        /// <summary>
        /// Builds the page for one visit, slot and CUP. It also reconfigures the shared menu view,
        /// so each new instance, including one made by RefreshPage, resets the header, info key and
        /// menu level.
        /// </summary>
        public RichiestaPrenotazione(global::JalriZa.ViewModels.VisitaViewModel _visita, global::JalriZa.ViewModels.PrenotazioneViewModel _disponibilita, CUP _currentCUP) {
            this.InitializeComponent();
            // The dictionary indexer below throws if the "RichiestaPrenotazione" key is missing,
            // so that entry must exist.
            Dictionary<string, string> headerDict = Masterdetail.HelpManager.GetHeaderDict();
            ((App)global::Xamarin.Forms.Application.Current).menuView.isTopLevel(false);
            ((App)global::Xamarin.Forms.Application.Current).menuView.infoPopUp = "RichiestaPrenotazione£RiepilogoPrenotazioneSincrona";
            ((App)global::Xamarin.Forms.Application.Current).menuView.MenuHeader.Text = headerDict["RichiestaPrenotazione"];
            // Marks the page as second level, the same change as isTopLevel(false) on the menu
            // view.
            State.AppState.MenuManager.Level = Models.MenuLevel.Secondo;
            visita = _visita;
            disponibilita = _disponibilita;
            currentCUP = _currentCUP;
            cf = State.AppState.CurrentCF;
            // Requires at least one visit in the prescription, since index 0 is read without a
            // check. Descriptions are lowercased and joined with newlines: "Visita A", "Visita B"
            // becomes "visita a\nvisita b".
            string descrVisita = visita.prescrizione.Visite[0].Descrizione.ToLower();
            for (int i = 1; i < visita.prescrizione.Visite.Count; i++) {
                descrVisita += "\n" + visita.prescrizione.Visite[i].Descrizione.ToLower();
            }
            DescrVisita.Text = descrVisita;
            DataVisita.Text = disponibilita.DataDisponibilita;
            OraVisita.Text = disponibilita.OraDisponibilita;
            LuogoVisita.Text = disponibilita.Luogo;
            // The cancellation warnings appear only when the cancellation deadline is already past
            // at the moment the page is built. They are not re-evaluated while the page stays
            // open.
            if (disponibilita.DataFineCancellazionePrenotazione < DateTime.Now) {
                warningCancellazioneLbl.IsVisible = true;
                warningCancellazioneTitle.IsVisible = true;
            }
            // Static label and button texts are set in code rather than bound.
            lblPrenotazionePrestazione.Text = "stai per prenotare \n la seguente prestazione";
            lblData.Text = "data";
            lblOra.Text = "ora";
            btnCambia.Text = "Cambia";
            btnConferma.Text = "Conferma";
        }

        /// <summary>
        /// async void, so any exception from playEffect is not observed by the caller. The back
        /// navigation is triggered by simulating the MasterPage back button.
        /// </summary>
        public async void Cambia_Clicked(object sender, EventArgs e) {
            backFromModifica = true;
            await Masterdetail.HelpManager.playEffect(false);
            ((MasterPage)((App)global::Xamarin.Forms.Application.Current).MainPage).SendBackButtonPressed();
        }

        /// <summary>
        /// Any exception from the popup or the booking call shows the generic error popup. The loading overlay
        /// below is then hidden on every path, including when the user cancels.
        /// </summary>
        public async void Conferma_Clicked(object sender, EventArgs e) {
            try {
                await Masterdetail.HelpManager.playEffect(false);
                ContentView msg = Masterdetail.HelpManager.GetContentViewFromKey("L’operazione che stai per compiere è definitiva. Confermi di voler continuar" +
                            "e?", TextAlignment.Start);
                // When the user picks Annulla the booking is skipped, and execution falls through
                // to hiding the overlay.
                bool answer = await ((App)global::Xamarin.Forms.Application.Current).menuView.PopUpConfirm(msg, null, "Attenzione!", "Conferma", "Annulla");
                if (answer) {
                    ((App)global::Xamarin.Forms.Application.Current).menuView.BlueLoadingOverlay.IsVisible = true;
                    // The CUP code is stored on the prescription before the call, so it stays set
                    // even if the booking fails or throws.
                    visita.prescrizione.CUPSelezionato = currentCUP.Codice;
                    // Any exception here or in ManageResponseMsg, including the 15 second wait
                    // path, lands in the catch below, while the overlay stays visible until then.
                    string responseMsg = await BackendManager.RVE_28_AppointmentBook(visita.prescrizione, disponibilita.Prenotazione, currentCUP.Codice);
                    // Passing true routes any response not matched by name into the delayed
                    // timeout check.
                    await ManageResponseMsg(responseMsg, true);
                }
            }
            catch {
                // The generic error popup has no callbacks, so the user stays on this page.
                ContentView msg = Masterdetail.HelpManager.GetContentViewFromKey("Ops, si è verificato un errore!\nTi invitiamo a riprovare più tardi.", TextAlignment.Start);
                ((App)global::Xamarin.Forms.Application.Current).menuView.PopUpSingle(msg, null, null, "Attenzione", "Ok", false, true, false, null, false, false, true);
            }
            ((App)global::Xamarin.Forms.Application.Current).menuView.BlueLoadingOverlay.IsVisible = false;
        }

        /// <summary>
        /// Matches the response by exact, case-sensitive string comparison. Each branch shows one
        /// popup, and the callbacks on it decide which page replaces this one.
        /// </summary>
        private async System.Threading.Tasks.Task ManageResponseMsg(string responseMsg, bool isFirstCall) {
            // stabilisco il rating
            if (!string.IsNullOrEmpty(responseMsg) && responseMsg != "Error") {
                // Runs for every non-empty response except "Error", including refusals such as
                // "NonPiùDisp" and unknown strings that go to the timeout branch.
                SetRatingTrigger();
            }
            // ok
            if (responseMsg == "OK") {
                // Both the close and the Ok callbacks lead to the booking details page.
                ContentView msg = Masterdetail.HelpManager.GetContentViewFromKey("Operazione avvenuta con successo!", TextAlignment.Start);
                ((App)global::Xamarin.Forms.Application.Current).menuView.PopUpSingle(msg
                            , new Func<object>(() => { ReturnToDettaglioPrenotazione(); return false; })
                            , new Func<object>(() => { ReturnToDettaglioPrenotazione(); return false; })
                            , "Richiesta di prenotazione", "Ok", false, true, false, null, false, false, true);
            }
            else if (responseMsg == "OK+/-30MIN") {
                // The time shown comes from the prescription's PrenotazioneBooked, not from the
                // slot the user chose.
                DateTime startTime = visita.prescrizione.PrenotazioneBooked.DataDisponibilita;
                // The fixed it-IT culture with the "HH:mm" and "dd/MM/yyyy" patterns gives
                // 24-hour, day-first text, for example "09:05" for five past nine.
                string slotHour = startTime.ToString("HH:mm", new System.Globalization.CultureInfo("it-IT"));
                string slotDate = startTime.ToString("dd/MM/yyyy", new System.Globalization.CultureInfo("it-IT"));
                ContentView msg = Masterdetail.HelpManager.GetContentViewFromKey("Operazione avvenuta consuccesso!\nAttenzione: per esigenze organizzative" +
                                " l’appuntamento è stato fissato alle ore " +
                                slotHour + " del giorno " + slotDate + ".", TextAlignment.Start);
                ((App)global::Xamarin.Forms.Application.Current).menuView.PopUpSingle(msg
                            , new Func<object>(() => { ReturnToDettaglioPrenotazione(); return false; })
                            , new Func<object>(() => { ReturnToDettaglioPrenotazione(); return false; })
                            , "Richiesta di prenotazione", "Ok", false, true, false, null, false, false, true);
            }
            // RicettaGiàPresaInCarico
            else if (responseMsg == "RicettaGiàPresaInCarico") {
                // The third argument is true here. A false result shows the generic error and
                // keeps the user on this page. A true result reports the prescription as already
                // taken and moves to the details page.
                bool popupRicetta = await BackendManager.RVE_137_Update(visita.prescrizione, cf, true);
                if (!popupRicetta) {
                    ContentView msg = Masterdetail.HelpManager.GetContentViewFromKey("Ops, si è verificato un errore!\nTi invitiamo a riprovare più tardi.", TextAlignment.Start);
                    ((App)global::Xamarin.Forms.Application.Current).menuView.PopUpSingle(msg, null, null, "Attenzione", "Ok", false, true, false, null, false, false, true);
                }
                else {
                    ContentView msg = Masterdetail.HelpManager.GetContentViewFromKey("Sembra che questa ricetta sia già stata presa in carico da un CUP", TextAlignment.Start);
                    ((App)global::Xamarin.Forms.Application.Current).menuView.PopUpSingle(msg
                                , new Func<object>(() => { ReturnToDettaglioPrenotazione(); return false; })
                                , new Func<object>(() => { ReturnToDettaglioPrenotazione(); return false; })
                                , "Attenzione!", "Ok", false, true, false, null, false, false, true);
                }
            }
            //NonPiùDisp
            else if (responseMsg == "NonPiùDisp") {
                // Both callbacks open the CUP contact form for this visit.
                ContentView msg = Masterdetail.HelpManager.GetContentViewFromKey("Ops! Sembra esserci qualche problema. Riprova più tardi.", TextAlignment.Start);
                ((App)global::Xamarin.Forms.Application.Current).menuView.PopUpSingle(msg
                            , new Func<object>(() => { GoToPrenotazioneForm(); return false; })
                            , new Func<object>(() => { GoToPrenotazioneForm(); return false; })
                            , "", "Ok", false, true, false, null, false, false, true);
            }
            //NUOVA DISPONIBILITA
            else if (responseMsg == "NuovaDisponibilità") {
                // Both callbacks rebuild this view with the same visit, slot and CUP through
                // RefreshPage.
                ContentView msg = Masterdetail.HelpManager.GetContentViewFromKey("L'opzione selezionata non è più disponibile. Ti invitiamo a scegliere un nuo" +
                                "vo appuntamento.", TextAlignment.Start);
                ((App)global::Xamarin.Forms.Application.Current).menuView.PopUpSingle(msg
                            , new Func<object>(() => { RefreshPage(); return false; })
                            , new Func<object>(() => { RefreshPage(); return false; })
                            , "Attenzione!", "Ok", false, true, false, null, false, false, true);
            }
            // aperto vista di attesa -> se rve è andata in dubbio allora provo ad aggiornare VE e stampo o messaggio di errore o il fatto che ho prenotato
            else  if (isFirstCall) {
                // Waits 15000 ms, that is 15 seconds, before checking the outcome, and the loading
                // overlay stays visible during the whole wait.
                await System.Threading.Tasks.Task.Delay(15000);
                // A true result is reported as a successful booking and leads to the details page.
                // A false result shows the generic error.
                bool popup = await BackendManager.RVE_137_PrenotazioneTimeoutUpdate(visita.prescrizione, cf);
                if (popup) {
                    ContentView msg = Masterdetail.HelpManager.GetContentViewFromKey("Operazione avvenuta con successo!", TextAlignment.Start);
                    ((App)global::Xamarin.Forms.Application.Current).menuView.PopUpSingle(msg
                                , new Func<object>(() => { ReturnToDettaglioPrenotazione(); return false; })
                                , new Func<object>(() => { ReturnToDettaglioPrenotazione(); return false; })
                                , "Richiesta di prenotazione", "Ok", false, true, false, null, false, false, true);
                }
                else {
                    ContentView msg = Masterdetail.HelpManager.GetContentViewFromKey("Ops, si è verificato un errore!\nTi invitiamo a riprovare più tardi.", TextAlignment.Start);
                    ((App)global::Xamarin.Forms.Application.Current).menuView.PopUpSingle(msg, null, null, "Attenzione", "Ok", false, true, false, null, false, false, true);
                }
            }
            // errore
            else {
                // Shows the generic error popup without callbacks, so the user stays on this page.
                ContentView msg = Masterdetail.HelpManager.GetContentViewFromKey("Ops, si è verificato un errore!\nTi invitiamo a riprovare più tardi.", TextAlignment.Start);
                ((App)global::Xamarin.Forms.Application.Current).menuView.PopUpSingle(msg, null, null, "Attenzione", "Ok", false, true, false, null, false, false, true);
            }
        }

        /// <summary>
        /// Returns the same instance held by the page, not a copy.
        /// </summary>
        public global::JalriZa.ViewModels.VisitaViewModel GetCurrentPrescrizioneVisita() {
            return visita;
        }

        /// <summary>
        /// Returns the CUP that was passed to the constructor.
        /// </summary>
        public CUP GetCurrentCUP() {
            return currentCUP;
        }

        /// <summary>
        /// Funzione che permette di ritornare alla pagina di dettaglio delle prenotazioni, utilizzata come callback nella popup precedente
        /// </summary>
        public void ReturnToDettaglioPrenotazione() {
            ((App)Xamarin.Forms.Application.Current).menuView.BodyAreaContentView.Content = new DettagliPrenotazione(this.visita.prescrizione);
        }

        /// <summary>
        /// Funzione che permette di andare alla pagina di invio del form per contattare il CUP
        /// </summary>
        public void GoToPrenotazioneForm() {
            ((App)Xamarin.Forms.Application.Current).menuView.BodyAreaContentView.Content = new RichiediContattoCUP(this.visita, null, false, false, "", "", false);
        }

        /// <summary>
        /// Funzione che permette di ricaricare la pagina della richiesta di prenotazione (utilizzata in caso in cui ci siano più utenti che prenotino nello stesso slot)
        /// </summary>
        public void RefreshPage() {
            ((App)Xamarin.Forms.Application.Current).menuView.BodyAreaContentView.Content = new RichiestaPrenotazione(this.visita, this.disponibilita, this.currentCUP);
        }

        public void TrackBackAction() {
        }

        /// <summary>
        /// Sets "canRateSPEC" under the "allusers" key only when "ratingSPECShowed" is missing or
        /// false. The existing value is never reset to false here.
        /// </summary>
        private void SetRatingTrigger() {
            bool ratingPreferiti = false;
            // ContainsKey is checked first, so a missing key defaults to false instead of being
            // read.
            if (Store.ContainsKey("ratingSPECShowed", "allusers")) {
                ratingPreferiti = Store.Get<bool>("ratingSPECShowed", "allusers");
            }
            if (!ratingPreferiti) {
                Store.Set<bool>("canRateSPEC", true, "allusers");
            }
        }
    }
}
