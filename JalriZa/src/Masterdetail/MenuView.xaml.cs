/*
 * Runs the side menu and the main content area of the app. The constructor wires a tap gesture to
 * every menu entry, fills the header and the linked-profile rows, and keeps each entry's
 * visibility in step with AppState.MenuManager. Most menu taps play a sound, clear HistoryManager
 * and put a new page into bodyAreaContentView.Content, then slide the panel through AnimatePanel,
 * guarded by the shared _panelMoving and _panelShowing flags. changeProfile and ReturnToMainUser
 * switch AppState between the logged-in user and a linked profile, reload that profile's consents
 * and choose labels and the landing page from them. Several entries check consent C1 and show the
 * missing-consents popup when it is not granted.
 */
using System;
using JalriZa.PCL;
using Xamarin.Forms;
using XLabs.Platform.Services;
using Android.OS;
using JalriZa.AllView;
using JalriZa.AllView.Visite;
using JalriZa.State;
using JalriZa.Utility;
using PerpetualEngine.Storage;
using System.Threading.Tasks;
using Android.Provider;
using System.Linq;

namespace JalriZa.Masterdetail
{
    public partial class MenuView : ContentView
    {
        /// <summary>
        /// Help key of the page on screen (a HelpManager.HELP/HELPTUT key, parts joined by "£" as
        /// HelpManager.ShowAlert takes them). Every page sets it; the info button shows it.
        /// </summary>
        public string infoPopUp;

        // Names for the side menu and the info message: nome/cognome of the logged-in user,
        // nomeTutelato/cognomeTutelato of the profile on screen, from the store ("" if missing).
        private string nome => Stored("nome", AppState.LoginCF);
        private string cognome => Stored("cognome", AppState.LoginCF);
        private string nomeTutelato => Stored("nome", AppState.CurrentCF);
        private string cognomeTutelato => Stored("cognome", AppState.CurrentCF);
        /// <summary>
        /// ContainsKey is checked first, so a missing key gives the fallback instead of reading the
        /// store. Example: for a fiscal code with no stored "cognome", Stored("cognome", cf)
        /// returns "".
        /// </summary>
        private static string Stored(string key, string cf, string fallback = "") => Store.ContainsKey(key, cf) ? Store.GetEncrypted(key, cf) : fallback;

        // Help texts of the profile on screen (HELP or HELPTUT).
        private System.Collections.Generic.Dictionary<string, string> helps => HelpManager.GetHelpDict();

        /// <summary>
        /// InitializeComponent has to run first, because every later step reads or writes the named
        /// elements it creates.
        /// </summary>
        public MenuView()
        {
            InitializeComponent();
            // AttachEvent runs once, here, so each menu element gets exactly one recognizer from
            // this constructor.
            AttachEvent();
            // sideMenu's X follows _panelShowing, so a layout pass after a slide (for example when
            // a menu level is shown) leaves the panel where AnimatePanel put it.
            RelativeLayout.SetXConstraint(sideMenu, Constraint.RelativeToParent(p => _panelShowing ? 0 : -_panelWidth));
            // The menu starts on the logged-in user's profile; its entries follow AppState.MenuManager.
            menuUsername.Text = nome + " " + cognome;
            SetImage();
            changeMenuLabels();
            popolaProfiliCollegati();
            // The subscription is made before handleVisibilities, so a PropertyChanged raised
            // during that first call already reaches applyMenuVisibilities. Every later change
            // re-applies all entries, not only the one that changed.
            AppState.MenuManager.PropertyChanged += (s, e) => applyMenuVisibilities();
            AppState.MenuManager.handleVisibilities();
        }

        /// <summary>
        /// Shows, hides or greys each side-menu entry as AppState.MenuManager says. A Disabilitato
        /// entry stays tappable: its handler shows the missing-consents popup. The rows about the
        /// dependant show only while a linked profile is on screen.
        /// </summary>
        private void applyMenuVisibilities()
        {
            var m = AppState.MenuManager;
            // Example: Nascosto gives IsVisible false; Disabilitato gives a visible entry at
            // opacity 0.5; any other value gives a visible entry at full opacity.
            void show(View v, Models.MenuVisibility mv) { v.IsVisible = mv != Models.MenuVisibility.Nascosto; v.Opacity = mv == Models.MenuVisibility.Disabilitato ? 0.5 : 1; }
            show(Ricette, m.LeMieRicette); show(Medico, m.IlMioMedico); show(Certificati, m.IMieiCertificati); show(Profilo, m.IlMioProfilo);
            show(ProfiliCollegati, m.ProfiliCollegati); show(GestioneConsensi, m.GestioneConsensi); show(GestioneConsensiTutelato, m.GestioneConsensiTutelato);
            show(DatiContatto, m.DatiContatto); show(CambioPassword, m.CambioPw); show(ImpostazioneCup, m.ImpostazioneCup); show(ImpostazioneCupTut, m.ImpostazioneCupTut);
            show(RiepilogoRicette, m.RiepilogoRicette); show(IMieiFarmaci, m.IMieiFarmaci); show(VisiteEdEsami, m.VisiteEdEsami); show(ArchivioRicette, m.ArchivioRicette);
            // Termini, Privacy and Crediti all follow the single m.Link value, so the three appear
            // or hide together.
            show(Termini, m.Link); show(Privacy, m.Link); show(Crediti, m.Link); show(logOut, m.Esci);
            // The greeting phrase and the return-to-main link are both bound to the same flag, so
            // they never show apart.
            fraseMainViewTutelato.IsVisible = returnToMainProfile.IsVisible = !AppState.IsUtentePrincipale;
        }

        /// <summary>
        /// Rebuilds the linked-profile rows under lblProfiliCollegatiStack, one per AppState.Tutelati
        /// entry (stored name, else the fiscal code); tapping a row switches to that profile. The
        /// header row shows only when there is a linked profile.
        /// </summary>
        public void popolaProfiliCollegati()
        {
            // The old rows are removed first, so calling this again replaces the list instead of
            // appending duplicates.
            stkProfili.Children.Clear();
            // With zero linked profiles the header is hidden and the loop adds nothing.
            lblProfiliCollegatiStack.IsVisible = AppState.Tutelati.Count > 0;
            foreach (var cf in AppState.Tutelati)
            {
                // The name falls back to the fiscal code itself. Example: cf "X" with no stored
                // names gives n = "X" and c = "", so the row reads "X ".
                string n = Stored("nome", cf, cf), c = Stored("cognome", cf);
                var row = new CustomLabel { Text = n + " " + c, Margin = new Thickness(30, 8, 10, 8), TextColor = StaticVariables.BLACK };
                var tap = new TapGestureRecognizer();
                // Since C# 5 each foreach iteration has its own cf, so every row's handler
                // switches to its own profile and passes its own n and c. The sound is awaited
                // before the switch starts.
                tap.Tapped += async (s, e) => { await HelpManager.playEffect(false); await changeProfile(cf, n, c); };
                GestureManager.AddGesture(row, tap);
                stkProfili.Children.Add(row);
            }
        }

        // First button of the missing-consents popup.
        private void GoToGestioneConsensi() => _ = LoadGestioneConsensi();

        /// <summary>
        /// One-button alert (the info button's message for a dependant); onClose runs, with null,
        /// once the button is tapped.
        /// </summary>
        private static class MessageService
        {
            /// <summary>
            /// The method is async void, so callers continue at once and do not wait for the alert
            /// to be dismissed.
            /// </summary>
            public static async void Show(string title, string message, string button, Action<object> onClose)
            {
                await Application.Current.MainPage.DisplayAlert(title, message, button);
                onClose?.Invoke(null);
            }
        }

        /// <summary>
        /// Switches the app to the linked profile cf. It sets the shared AppState flags, loads that
        /// profile's consents and stops early when C1 is missing. Otherwise it refreshes labels,
        /// booking access and backend data while online, recomputes menu visibilities and opens the
        /// Ricette page.
        /// </summary>
        public async Task changeProfile(string cf, string nomeTutelato = "", string cognomeTutelato = "")
        {
            // The overlay stays up through the backend calls below and is hidden only after the
            // menu visibilities are recomputed.
            loadingOverlay.IsVisible = true;
            // CurrentCF and the main-user flags are set first, because Consensi.LoadFromstore,
            // changeMenuLabels and MenuManager.handleVisibilities all read the current profile.
            AppState.CurrentCF = cf;
            AppState.IsUtentePrincipale = false;
            AppState.BindableState.IsUtentePrincipale = false;
            stkProfili.IsVisible = false;

            Selfie.Text = HelpManager.getUserIcon(cf);

            // These are the dependant's consents, so the C1 check below is about the dependant and
            // not the logged-in user.
            AppState.Consensi.LoadFromstore(cf);

            // Without C1 the switch is undone through ReturnToMainUser and the HELPTUT consent
            // text is shown in a single-button popup. None of the loading below runs.
            if (! AppState.Consensi.C1)
            {
                this.ReturnToMainUser(null, null);

                ContentView cv = HelpManager.GetContentViewFromKey(HelpManager.HELPTUT["ConsensiMancanti"]);

                this.PopUpSingle(cv, null, null, "Info", "Ok", false);

                return;
            }

            menuUsername.Text = nomeTutelato + " " + cognomeTutelato;
            // The phrase greets the logged-in user (nome comes from LoginCF), while menuUsername
            // now shows the dependant.
            fraseMainViewTutelato.Text = nome + ",\nstai visualizzando il profilo di";
            changeMenuLabels();

            // The panel is closed only when it is showing and not already sliding, so a panel that
            // is already closed is not toggled open.
            if (!_panelMoving && _panelShowing)
            {
                AnimatePanel();
            }

            // When offline, both the booking flag and all three retrievals are skipped, so
            // TutelatoPrenotazioneVisite keeps whatever value it had before.
            var status = Reachability.InternetConnectionStatus();

            if(status != XLabs.Platform.Services.NetworkStatus.NotReachable)
            {
                // se il profilo corrente è di un tutelato, verifico se deve avere l'accesso a prenotazione visite
                if (AppState.MainTutelatiPrenotazioneVisite)
                {
                    // Example: with booking on at main level and one dependant, access is granted
                    // without a backend call. With three dependants it comes from
                    // GetCurrentProfilePren(cf), and any exception from that call yields false.
                    if (AppState.Tutelati.Count() > 1)
                    {
                        try
                        {
                            AppState.TutelatoPrenotazioneVisite = await BackendManager.GetCurrentProfilePren(cf);
                        }
                        catch
                        {
                            AppState.TutelatoPrenotazioneVisite = false;
                        }
                    }
                    else
                    {
                        AppState.TutelatoPrenotazioneVisite = true;
                    }
                }
                else
                {
                    AppState.TutelatoPrenotazioneVisite = false;
                }

                // The three retrievals are awaited one after another in this order, each for the
                // dependant's cf.
                await BackendManager.RetriveRicetteData(cf);
                await BackendManager.RetrieveVisiteData(cf);
                await BackendManager.RetrivePhysicianData(cf);

            }

            // Visibilities are recomputed only after the consents, the booking flag and the data
            // are in place.
            AppState.MenuManager.handleVisibilities();

            loadingOverlay.IsVisible = false;

            await HelpManager.playEffect(false);

            // The check is repeated because the panel can be opened by a tap during the awaited
            // calls above.
            if (!_panelMoving && _panelShowing)
            {
                AnimatePanel();
            }

            // apro la homepage ricette se i consensi sono ok
            if (AppState.Consensi.C1)
            {
                // History is cleared so the new profile starts from Ricette with no back steps
                // from the previous profile's pages.
                HistoryManager.Clear();
                bodyAreaContentView.Content = new Ricette();
            }
            else
            { 
                this.ShowPopupConsensiMancanti();
            }

            // UpdateSpecialistica is stored per fiscal code and written only when absent. Its
            // first value is true if the shared "allusers" AppUpdated flag is set, false
            // otherwise. Example: a profile first opened after an update gets true, and that value
            // is never overwritten here.
            if (Store.Get<bool>("AppUpdated", "allusers") == true)
            {
                if(! Store.ContainsKey("UpdateSpecialistica", AppState.CurrentCF))
                {
                    Store.Set<bool>("UpdateSpecialistica", true, AppState.CurrentCF);
                }
            }
            else
            {
                if (!Store.ContainsKey("UpdateSpecialistica", AppState.CurrentCF))
                {
                    Store.Set<bool>("UpdateSpecialistica", false, AppState.CurrentCF);
                }
            }

            if(Store.ContainsKey("ULSS", cf) )
            {
                var t = Store.GetEncrypted("ULSS", cf);
            }

            // The menu returns to its first level, so the next opening of the panel shows the main
            // entries.
            MenuRicetteVisite.IsVisible = false;
            MenuBase.IsVisible = true;

            // Connectivity is read again after the awaited loading, so the background fetch uses
            // the current state.
            status = Reachability.InternetConnectionStatus();

            if(status != XLabs.Platform.Services.NetworkStatus.NotReachable)
                await SanitaLogin.FetchForRecipesInBackground(cf);
        }

        /// <summary>
        /// Picks the dependant wordings (MENULABELSTUT) or the user's own wordings (MENULABELS).
        /// Each entry gets both its visible text and its AutomationProperties name, so screen
        /// readers announce the same words.
        /// </summary>
        private void changeMenuLabels()           
        {
            if (AppState.IsUtentePrincipale)
            {
                RicetteLabel.Text = HelpManager.MENULABELS["Ricette"];
                AutomationProperties.SetName(Ricette, HelpManager.MENULABELS["Ricette"]);
                CertificatiLabel.Text = HelpManager.MENULABELS["Certificati"];
                AutomationProperties.SetName(Certificati, HelpManager.MENULABELS["Certificati"]);
                MedicoLabel.Text = HelpManager.MENULABELS["Medico"];
                AutomationProperties.SetName(Medico, HelpManager.MENULABELS["Medico"]);
                IMieiFarmaciLabel.Text = HelpManager.MENULABELS["IMieiFarmaci"];
                AutomationProperties.SetName(IMieiFarmaci, HelpManager.MENULABELS["IMieiFarmaci"]);
            }
            else
            {
                RicetteLabel.Text = HelpManager.MENULABELSTUT["Ricette"];
                AutomationProperties.SetName(Ricette, HelpManager.MENULABELSTUT["Ricette"]);
                CertificatiLabel.Text = HelpManager.MENULABELSTUT["Certificati"];
                AutomationProperties.SetName(Certificati, HelpManager.MENULABELSTUT["Certificati"]);
                MedicoLabel.Text = HelpManager.MENULABELSTUT["Medico"];
                AutomationProperties.SetName(Medico, HelpManager.MENULABELSTUT["Medico"]);
                IMieiFarmaciLabel.Text = HelpManager.MENULABELSTUT["IMieiFarmaci"];
                AutomationProperties.SetName(IMieiFarmaci, HelpManager.MENULABELSTUT["IMieiFarmaci"]);
            }
        }

        /// <summary>
        /// Attaches one TapGestureRecognizer per interactive element. Entries that share behaviour
        /// share a handler method or, where noted, a single recognizer.
        /// </summary>
        private void AttachEvent()
        {
            //Il popup è un alert e deve aprire il popup delle credenziali di emergenza quindi va disabilitata la proprietà
            // Che lo faceva chiudere al clock del body, facendolo funzionare come fosse un alert della modale
            TapGestureRecognizer tgrPopUp = new TapGestureRecognizer();
            tgrPopUp.Tapped += delegate
            {
            };
            GestureManager.AddGesture(popUpTitle, tgrPopUp);


            TapGestureRecognizer tgrMainProfile = new TapGestureRecognizer();
            tgrMainProfile.Tapped += (s, e) =>
            {
                // The sender and args are forwarded so ReturnToMainUser can pass them on to
                // profiliTap or gestioneConsensiTap.
                ReturnToMainUser(s, e);
            };
            GestureManager.AddGesture(returnToMainProfile, tgrMainProfile);

             TapGestureRecognizer tgrProfiliCollegati = new TapGestureRecognizer();
            tgrProfiliCollegati.Tapped += profiliCollegatiTap;
            GestureManager.AddGesture(lblProfiliCollegatiStack, tgrProfiliCollegati);

            TapGestureRecognizer tgrClosePanel = new TapGestureRecognizer();
            tgrClosePanel.Tapped += delegate
            {
                // A tap on the background behind the panel resets the menu to its first level,
                // collapses the back row and calls AnimatePanel whenever the panel is not already
                // moving.
                MenuBase.IsVisible = true;
                MenuRicetteVisite.IsVisible = false;
                MenuImpostazioni.IsVisible = false;
                backMenuLevel.HeightRequest = 0;
                if (!_panelMoving)
                {
                    AnimatePanel();
                }
            };
            GestureManager.AddGesture(menuAreaBackground, tgrClosePanel);



            TapGestureRecognizer tgrOpenPanel = new TapGestureRecognizer();
            // This same handler serves both SideMenuButton and closeMenu. When the booking
            // settings screen is showing and canOpenSideMenu returns false, the tap does nothing,
            // with no sound and no slide.
            tgrOpenPanel.Tapped += async (s, e) => {
                if (this.BodyAreaContentView.Content is ImpostazioneCup)
                {
                    var cup = (ImpostazioneCup)this.BodyAreaContentView.Content;
                    if (cup.canOpenSideMenu())
                    {
                        await HelpManager.playEffect(false);
                        // The menu is reset to its first level before sliding, so it always opens
                        // on the main entries.
                        MenuBase.IsVisible = true;
                        MenuImpostazioni.IsVisible = false;
                        MenuRicetteVisite.IsVisible = false;
                        backMenuLevel.HeightRequest = 0;

                        AnimatePanel();
                    }
                }
                else
                {

                    await HelpManager.playEffect(false);
                    MenuBase.IsVisible = true;
                    MenuImpostazioni.IsVisible = false;
                    MenuRicetteVisite.IsVisible = false;
                    backMenuLevel.HeightRequest = 0;

                    AnimatePanel();
                }
            };
		    GestureManager.AddGesture(SideMenuButton, tgrOpenPanel);
            GestureManager.AddGesture(closeMenu, tgrOpenPanel);


        TapGestureRecognizer backTap = new TapGestureRecognizer();
            backTap.Tapped += (s, e) => {
                // The soft keyboard is hidden first, then the tap takes the same path as a
                // hardware back press. The cast requires the MainPage to be a MasterPage.
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                ((MasterPage)Application.Current.MainPage).SendBackButtonPressed();
            };
            GestureManager.AddGesture(backMenuButton, backTap);

            // For the main user the info button shows the help text of the page on screen
            // (infoPopUp). For a dependant it only shows a message with the placeholder "username"
            // replaced by the dependant's name. The booking settings screen can veto either
            // action.
            TapGestureRecognizer tgrOpenPanel2 = new TapGestureRecognizer();
            tgrOpenPanel2.Tapped += async (s, e) => {
                
                if (AppState.IsUtentePrincipale == true)
                {
                    if (this.BodyAreaContentView.Content is ImpostazioneCup)
                    {
                        var cup = (ImpostazioneCup)this.BodyAreaContentView.Content;
                        if (cup.canOpenSideMenu())
                        {

                            await HelpManager.playEffect(false);
                            await HelpManager.ShowAlert(infoPopUp);
                        }
                    }
                    else
                    {
                        await HelpManager.playEffect(false);

                        await HelpManager.ShowAlert(infoPopUp);

                    }
                }
                else
                {
                    if (this.BodyAreaContentView.Content is ImpostazioneCup)
                    {
                        var cup = (ImpostazioneCup)this.BodyAreaContentView.Content;
                        if (cup.canOpenSideMenu())
                        {
                            // ProfiloConsultato holds the placeholder "username", which is
                            // replaced here with the dependant's full name. The close callback is
                            // empty, so dismissing the alert has no further effect.
                            MessageService.Show("Informazioni", HelpManager.TestiApp.ProfiloConsultato.Replace("username", AppState.IsUtentePrincipale ? "L'utente" : nomeTutelato + " " + cognomeTutelato), "OK", (x) =>
                            {
                            });
                        }
                    }
                    else
                    {
                        MessageService.Show("Informazioni", HelpManager.TestiApp.ProfiloConsultato.Replace("username", AppState.IsUtentePrincipale ? "L'utente" : nomeTutelato + " " + cognomeTutelato), "OK", (x) =>
                        {
                        });                    
                    }
                }
            };
            GestureManager.AddGesture(infoButton, tgrOpenPanel2);

            TapGestureRecognizer tgrRicette = new TapGestureRecognizer();
            tgrRicette.Tapped += ricetteTap;
            GestureManager.AddGesture(Ricette, tgrRicette);

            TapGestureRecognizer tgrProfilo = new TapGestureRecognizer();
            tgrProfilo.Tapped += profiloTap;
            GestureManager.AddGesture(Profilo, tgrProfilo);

            TapGestureRecognizer tgrMedico = new TapGestureRecognizer();
            tgrMedico.Tapped += medicoTap;
            GestureManager.AddGesture(Medico, tgrMedico);

            TapGestureRecognizer tgrLogOut = new TapGestureRecognizer();
            // The sound is awaited before the logout starts.
            tgrLogOut.Tapped += async (s, e) => {
                await HelpManager.playEffect(false);
                logoutTap();
            };
            GestureManager.AddGesture(logOut, tgrLogOut);

            TapGestureRecognizer tgrbackLevel = new TapGestureRecognizer();
            // Leaves a second menu level (Ricette/Visite or Impostazioni) and returns to the main
            // entries.
            tgrbackLevel.Tapped += async (s, e) => {
                await HelpManager.playEffect(false);
                backToFirstLevel();
            };
            GestureManager.AddGesture(backMenuLevel, tgrbackLevel);

            TapGestureRecognizer tgrBackRicette = new TapGestureRecognizer();

            //clickable labels
            TapGestureRecognizer tgrTermini = new TapGestureRecognizer();
            tgrTermini.Tapped += terminiTap;
            GestureManager.AddGesture(Termini, tgrTermini);

            TapGestureRecognizer tgrPrivacy = new TapGestureRecognizer();
            tgrPrivacy.Tapped += privacyTap;
            GestureManager.AddGesture(Privacy, tgrPrivacy);


            TapGestureRecognizer tgrCrediti = new TapGestureRecognizer();
            tgrCrediti.Tapped += creditiTap;
            GestureManager.AddGesture(Crediti, tgrCrediti);


            TapGestureRecognizer tgrpass = new TapGestureRecognizer();
            tgrpass.Tapped += cambioPasswordTap;
            GestureManager.AddGesture(CambioPassword, tgrpass);

            TapGestureRecognizer tgrDatiContatto = new TapGestureRecognizer();
            tgrDatiContatto.Tapped += cambioDatiTap;
            GestureManager.AddGesture(DatiContatto, tgrDatiContatto);

            TapGestureRecognizer tgrImpostazioni = new TapGestureRecognizer();
            tgrImpostazioni.Tapped += impostazioniTap;
            GestureManager.AddGesture(Impostazioni, tgrImpostazioni);

            TapGestureRecognizer tgrProfili = new TapGestureRecognizer();
            tgrProfili.Tapped += profiliTap;
            GestureManager.AddGesture(ProfiliCollegati, tgrProfili);


            // la funzione è la stessa

            TapGestureRecognizer tgrGestioneConsensi = new TapGestureRecognizer();
            tgrGestioneConsensi.Tapped += gestioneConsensiTap;
            GestureManager.AddGesture(GestioneConsensi, tgrGestioneConsensi);
            GestureManager.AddGesture(GestioneConsensiTutelato, tgrGestioneConsensi);

            TapGestureRecognizer tgrRiepilogoTap = new TapGestureRecognizer();
            tgrRiepilogoTap.Tapped += riepilogoRicetteTap;
            GestureManager.AddGesture(RiepilogoRicette, tgrRiepilogoTap);


            TapGestureRecognizer tgrIMieiFarmaciTap = new TapGestureRecognizer();
            tgrIMieiFarmaciTap.Tapped += iMieiFarmaciTap;
            GestureManager.AddGesture(IMieiFarmaci, tgrIMieiFarmaciTap);

            TapGestureRecognizer tgrVisiteTap = new TapGestureRecognizer();
            tgrVisiteTap.Tapped += visiteEdEsamiTap;
            GestureManager.AddGesture(VisiteEdEsami, tgrVisiteTap);
            TapGestureRecognizer tgrImpostazioneCup = new TapGestureRecognizer();
            // ImpostazioneCup and ImpostazioneCupTut each get their own recognizer, but both open
            // the same settings page through impostazioneCupTap.
            tgrImpostazioneCup.Tapped += impostazioneCupTap;
            GestureManager.AddGesture(ImpostazioneCup, tgrImpostazioneCup);

            TapGestureRecognizer tgrImpostazioneCupTut = new TapGestureRecognizer();
            tgrImpostazioneCupTut.Tapped += impostazioneCupTap;
            GestureManager.AddGesture(ImpostazioneCupTut, tgrImpostazioneCupTut);

            TapGestureRecognizer tgrArchivioTap = new TapGestureRecognizer();
            tgrArchivioTap.Tapped += archivioVisiteTap;
            GestureManager.AddGesture(ArchivioRicette, tgrArchivioTap);
            TapGestureRecognizer tgrCertificatiTap = new TapGestureRecognizer();
            tgrCertificatiTap.Tapped += certificatiTap;
            GestureManager.AddGesture(Certificati, tgrCertificatiTap);
        }

        /// <summary>
        /// This method is public, so other pages can reset the menu to its first level. A
        /// HeightRequest of 0 collapses the back row; profiloTap and ricetteTap set it to -1, which
        /// in Xamarin.Forms means no request, so the row takes its natural height again.
        /// </summary>
        public void backToFirstLevel()
        {
            MenuBase.IsVisible = true;
            MenuRicetteVisite.IsVisible = false;
            MenuImpostazioni.IsVisible = false;
            backMenuLevel.HeightRequest = 0;
            // _panelShowing is forced to false before AnimatePanel. profiloTap, ricetteTap and
            // profiliCollegatiTap follow the same sequence after they change what the panel shows.
            _panelShowing = false;
            if (!_panelMoving)
            {
                AnimatePanel();
            }

        }

        private void profiliCollegatiTap(object sender, EventArgs e)
        {
            // Shows or hides the linked-profile rows on each tap of their header.
            if (stkProfili.IsVisible)
            {
                stkProfili.IsVisible = false;

            }
            else
            {
                stkProfili.IsVisible = true;
            }
            _panelShowing = false;
            if (!_panelMoving)
            {
                AnimatePanel();
            }
        }

        /// <summary>
        /// Most entries follow the same steps: await the sound, clear HistoryManager so the new
        /// page starts without back steps, replace the body content, then call AnimatePanel if the
        /// panel is not moving.
        /// </summary>
        private async void impostazioneCupTap(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);
            HistoryManager.Clear();
            bodyAreaContentView.Content = new ImpostazioneCup("");
            if (!_panelMoving)
            {
                AnimatePanel();
            }
        }
        private async void archivioVisiteTap(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);
            HistoryManager.Clear();
            bodyAreaContentView.Content = new ArchivioVisiteView();
            if (!_panelMoving)
            {
                AnimatePanel();
            }
        }

       

        /// <summary>
        /// Public async void, so it can serve as an event handler and also be called directly from
        /// changeProfile with null arguments. It restores the logged-in user as the current profile
        /// and chooses where to land.
        /// </summary>
        public async void ReturnToMainUser(object s, EventArgs e)
        {
            loadingOverlay.IsVisible = true;
            // CurrentCF and the consents are restored before handleVisibilities and
            // changeMenuLabels, which both read them.
            AppState.CurrentCF = AppState.LoginCF;
            AppState.Consensi.LoadFromstore(AppState.CurrentCF);
            menuUsername.Text = nome + " " + cognome;
            AppState.IsUtentePrincipale = true;
            stkProfili.IsVisible = false;
            SetImage();
            AppState.MenuManager.handleVisibilities();
            changeMenuLabels();

            // Example: a user who is not Servito lands on the linked-profile list. A Servito user
            // with C1 lands on Ricette, and one without C1 lands on consent management.
            if(! AppState.Servito)
            {
                profiliTap(s, e);
            }
            else
            {
                if (AppState.Consensi.C1)
                {
                    await HelpManager.playEffect(false);
                    if (!_panelMoving && _panelShowing)
                    {
                        AnimatePanel();
                    }

                    // apro la homepage ricette se i consensi sono ok
                    if (AppState.Consensi.C1)
                    {
                        HistoryManager.Clear();
                        bodyAreaContentView.Content = new Ricette();
                    }
                    else
                    {
                        this.ShowPopupConsensiMancanti();
                    }
                }
                else
                {
                    gestioneConsensiTap(s, e);
                }
            }
            // The menu is reset to its first level and the overlay shown at the start is hidden.
            MenuRicetteVisite.IsVisible = false;
            MenuBase.IsVisible = true;
            loadingOverlay.IsVisible = false;
        }
        private async void cambioDatiTap(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);
            HistoryManager.Clear();
            bodyAreaContentView.Content = new CambioDati();
            if (!_panelMoving)
            {
                AnimatePanel();
            }
        }

        private async void impostazioniTap(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);
            HistoryManager.Clear();
            bodyAreaContentView.Content = new Impostazioni();
            if (!_panelMoving)
            {
                AnimatePanel();
            }
        }

        private async void gestioneConsensiTap(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);
            HistoryManager.Clear();
            // " - Da menu" marks this entry point; LoadGestioneConsensi passes " - Da popup
            // consensi mancanti" instead.
            GestioneConsensi consensi = new GestioneConsensi(" - Da menu");
            bodyAreaContentView.Content = consensi;
           
            if (!_panelMoving)
            {
                AnimatePanel();
            }
        }

        private async void cambioPasswordTap(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);

            HistoryManager.Clear();
            bodyAreaContentView.Content = new CambioPassword();

            
            if (!_panelMoving)
            {
                AnimatePanel();
            }
        }

        private async void creditiTap(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);
            HistoryManager.Clear();
            bodyAreaContentView.Content = new Crediti();



            if (!_panelMoving)
            {
                AnimatePanel();
            }
        }

        private async void privacyTap(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);
            HistoryManager.Clear();
            bodyAreaContentView.Content = new TerminiEPrivacy(1);
            
            if (!_panelMoving)
            {
                AnimatePanel();
            }
        }
        /// <summary>
        /// Opens the Impostazioni level in place of the main entries and shows the back row at its
        /// natural height.
        /// </summary>
        private async void profiloTap(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);
            MenuBase.IsVisible = false;
            MenuRicetteVisite.IsVisible = false;
            MenuImpostazioni.IsVisible = true;
            backMenuLevel.HeightRequest = -1;
            _panelShowing = false;
            if (!_panelMoving)
            {
                AnimatePanel();
            }
        }

        /// <summary>
        /// Example: with C1 and booking enabled for the current profile (PrenotazioneVisite for the
        /// main user, TutelatoPrenotazioneVisite for a dependant), the Ricette/Visite sub-level
        /// opens. With C1 but no booking, Ricette opens directly. Without C1, the panel closes if
        /// it is showing and the missing-consents popup appears.
        /// </summary>
        private async void ricetteTap(object sender, EventArgs e)
        {
            if (AppState.Consensi.C1)
            {
                if ((AppState.IsUtentePrincipale && AppState.PrenotazioneVisite) || (!AppState.IsUtentePrincipale && AppState.TutelatoPrenotazioneVisite))
                {               
                    MenuBase.IsVisible = false;
                    MenuRicetteVisite.IsVisible = true;
                    MenuImpostazioni.IsVisible = false;
                    backMenuLevel.HeightRequest = -1;
                    _panelShowing = false;
                    if (!_panelMoving)
                    {
                        AnimatePanel();
                    }
                }
                else
                {
                    await HelpManager.playEffect(false);
                    if (!_panelMoving && _panelShowing)
                    {
                        AnimatePanel();
                    }
                    HistoryManager.Clear();
                    bodyAreaContentView.Content = new Ricette();
                }
                
            }
            else
            {
                await HelpManager.playEffect(false);
                if (!_panelMoving && _panelShowing)
                {
                    AnimatePanel();
                }
                ShowPopupConsensiMancanti();
            }               
        }


        private async void medicoTap(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);
            // AnimatePanel is called here without checking _panelShowing, and before the consent
            // check, so the popup also comes after the slide.
            if (!_panelMoving)
            {
                AnimatePanel();
            }
            if (AppState.Consensi.C1)
            {
                HistoryManager.Clear();
                bodyAreaContentView.Content = new MedicoView();
            }
            else
            {
                ShowPopupConsensiMancanti();
            }
        }

        /// <summary>
        /// Opens the linked-profile list after the slide starts; ReturnToMainUser also lands here
        /// for users who are not Servito.
        /// </summary>
        private async void profiliTap(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);
            if (!_panelMoving)
            {
                AnimatePanel();
            }
            HistoryManager.Clear();
            
            bodyAreaContentView.Content = new ListaTutelati();
        }


        private void ShowPopupConsensiMancanti()
        {
            
            // helps returns the dictionary for the profile on screen, so the popup text matches
            // either the user or the dependant. The first button opens consent management through
            // GoToGestioneConsensi, and the second closes the popup through CloseAlert.
            ContentView cv = HelpManager.GetContentViewFromKey(helps["ConsensiMancanti"]);
            PopUpDouble("Servizio non attivo", cv, "Vai alla gestione dei consensi",
                            "Annulla",
                            () => { GoToGestioneConsensi(); return false; }, () => { CloseAlert(); return false; });       
        }

        /// <summary>
        /// Static, so it reaches the live menu through App.menuView instead of this instance.
        /// </summary>
        private static async Task LoadGestioneConsensi()
        {
            await HelpManager.playEffect(false);
            HistoryManager.Clear();
            GestioneConsensi consensi = new GestioneConsensi(" - Da popup consensi mancanti");
            ((App)Application.Current).menuView.bodyAreaContentView.Content = consensi;

        }

        private async void terminiTap(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);
            HistoryManager.Clear();
            bodyAreaContentView.Content = new TerminiEPrivacy(0);
            
            if (!_panelMoving)
            {
                AnimatePanel();
            }
        }

        /// <summary>
        /// The panel is closed before MasterPage.Exit takes over.
        /// </summary>
        private async void logoutTap()
        {
            await HelpManager.playEffect(false);
            if (!_panelMoving)
            {
                AnimatePanel();
            }
            ((MasterPage)Application.Current.MainPage).Exit();
        }

        /// <summary>
        /// The page is replaced first; the panel is then closed only if it is showing.
        /// </summary>
        private async void riepilogoRicetteTap(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);

            HistoryManager.Clear();
            bodyAreaContentView.Content = new Ricette();

            if (!_panelMoving && _panelShowing)
            {
                AnimatePanel();
            }
        }

        private async void iMieiFarmaciTap(object s, EventArgs e)
        {
            if (!_panelMoving && _panelShowing)
            {
                AnimatePanel();
            }

            if (AppState.Consensi.C1)
            {
                await HelpManager.playEffect(true);

                // History is pushed instead of cleared, unlike the top-level entries, so the page
                // shown before stays in HistoryManager.
                HistoryManager.Push();
                ((App)Application.Current).menuView.BodyAreaContentView.Content = new RicetteHome();
            }
            else
            {
                ShowPopupConsensiMancanti();
            } 
        }

        private async void visiteEdEsamiTap(object s, EventArgs e)
        {
            if (!_panelMoving && _panelShowing)
            {
                AnimatePanel();
            }

            if (AppState.Consensi.C1)
            {
                await HelpManager.playEffect(true);

                // Like iMieiFarmaciTap, this pushes history before replacing the content, and
                // shows the popup instead when C1 is missing.
                HistoryManager.Push();
                ((App)Application.Current).menuView.BodyAreaContentView.Content = new VisiteView();
            }
            else
            {
                ShowPopupConsensiMancanti();
            }
        }

        /// <summary>
        /// The Certificati page opens with no consent check. The panel is closed after the content
        /// changes, and only if it is showing.
        /// </summary>
        private async void certificatiTap(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);
            HistoryManager.Clear();

            ((App)Application.Current).menuView.BodyAreaContentView.Content = new Certificati();
            if (!_panelMoving && _panelShowing)
            {
                AnimatePanel(); 
            }

        }

        /// <summary>
        /// Reads Android's animator duration scale. On SDK 17 or later it uses Settings.Global with
        /// default 1; below that it uses Settings.System with default 0; any exception yields 0.
        /// Example: a scale set to 0.5 in developer options returns 0.5.
        /// </summary>
        private float checkSystemAnimationsDuration()
        {
            try
            {
                if ((int)Build.VERSION.SdkInt >= 17)
                {
                    return Settings.Global.GetFloat(Forms.Context.ContentResolver, "animator_duration_scale", 1f);
                }
                return Settings.System.GetFloat(Forms.Context.ContentResolver, "animator_duration_scale", 0f);
            }
            catch (Exception e)
            {
                return 0f;
            }
        }

        /// <summary>
        /// Returns true when battery saver is on, when the global animator scale is exactly 0, or
        /// when any lookup throws. Example: saver off and scale 1 gives false.
        /// </summary>
        private bool AreAnimationsDisabled()
        {
            try
            {
                Android.OS.PowerManager powerManager = Android.App.Application.Context.GetSystemService(Android.Content.Context.PowerService) as Android.OS.PowerManager;
                if (powerManager != null && powerManager.IsPowerSaveMode)
                    return true;

                float duration = Android.Provider.Settings.Global.GetFloat(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Global.AnimatorDurationScale, 1);
                return duration == 0;
            }
            catch { return true; }
        }

        /// <summary>
        /// Callers change the page by setting .Content on the returned view; the setter swaps the
        /// field reference itself.
        /// </summary>
        public ContentView BodyAreaContentView
        {
            get
            {
                return this.bodyAreaContentView;
            }
            set
            {
                this.bodyAreaContentView = value;
            }
        }

        public StackLayout SideMenuButton
        {
            get
            {
                return this.sideMenuButton;
            }
        }

        public StackLayout InfoButton
        {
            get
            {
                return this.infoButton;
            }
        }

        public StackLayout ClosePopUpButton
        {
            get
            {
                return this.popUpClose;
            }
        }

        public CustomLabel RatingClose
        {
            get
            {
                return this.ratingClose;
            }
        }

        public CustomLabel MenuHeader
        {
            get
            {
                return this.menuHeader;
            }
        }

        public ContentView LoadingOverlay
        {
            get
            {
                return this.loadingOverlay;
            }
        }

        public ContentView BlueLoadingOverlay
        {
            get
            {
                return this.blueLoadingOverlay;
            }
        }

        public CustomLabel LoadingMessage
        {
            get
            {
                return this.loadingMessage;
            }
        }

        public CustomLabel BlueLoadingMessage
        {
            get
            {
                return this.loadingBlueMessage;
            }
        }

        public bool PanelShowing
        {
            get
            {
                return this._panelShowing;
            }
        }

        public bool PopUpShowing
        {
            get
            {
                return this._popUpShowing;
            }
        }

        public bool OnBoardingShowing
        {
            get
            {
                return this._onBoardingShowing;
            }
            set
            {
                this._onBoardingShowing = value;
            }
        }

        public ContentView PopUpBody
        {
            get
            {
                return this.popUpBody;
            }
        }

        /// <summary>
        /// True while a second level (Ricette/Visite or Impostazioni) replaces the main entries,
        /// since only those paths hide MenuBase.
        /// </summary>
        public bool SecondLevelOpen
        {
            get
            {
                return !MenuBase.IsVisible;
            }
        }

        /// <summary>
        /// With false, it hides the popup and the loading overlay and clears _popUpShowing. With
        /// true, it keeps both visible and marks the popup as showing. Either way, the first button
        /// is re-enabled and BodyStack is made accessible again.
        /// </summary>
        public void CloseAlert(bool btnOpenPopUp = false)
        {
            popUp.IsVisible = btnOpenPopUp;
            isBtn1Enabled = true;
            LoadingOverlay.IsVisible = btnOpenPopUp;
            _popUpShowing = btnOpenPopUp;
            MyAccessibilityManager.SetAccessibility(this.BodyStack, true);
        }

        /// <summary>
        /// Static, reaching the menu through App.menuView. The text is set before the overlay
        /// appears, so the old message never shows. No step is awaited, so the returned task is
        /// already complete.
        /// </summary>
        public static async Task ShowLoading(string message)
        {
            ((App)Application.Current).menuView.LoadingMessage.Text = message;
            ((App)Application.Current).menuView.LoadingOverlay.IsVisible = true;
        }
    }
}
