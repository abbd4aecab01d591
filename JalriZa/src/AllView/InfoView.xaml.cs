/*
 * Home screen for the currently selected profile. The constructor clears navigation history, marks
 * the menu as top level, fills in the name and avatar from values stored under the profile's code,
 * and sets the menu level. It then starts the first data load without waiting for it and, the
 * first time only, shows a welcome popup. Refresh reads prescriptions and visit prescriptions from
 * BackendManager and writes the available counts into labels. PullToRefresh retrieves fresh data
 * for both first, then calls Refresh. The button handlers push history before swapping the menu
 * body, so each new view can return here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using JalriZa.Masterdetail;
using JalriZa.Models;
using JalriZa.PCL;
using JalriZa.State;
using JalriZa.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Newtonsoft.Json;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Ricette : ContentView, IConfigurationSerializer
    {

        ICommand refreshCommand;

        public Ricette()
        {
            InitializeComponent();



            HistoryManager.Clear();
            var menuHeaderItems = HelpManager.GetHeaderDict();

            ((App)Application.Current).menuView.isTopLevel(true);

            SetImage();

            // The name falls back to the profile code itself and the surname to empty. With
            // nothing stored, the label shows the code followed by a blank second line.
            var nome = AppState.CurrentCF;
            var cognome = "";

            if (Store.ContainsKey("nome", AppState.CurrentCF))
                nome = Store.GetEncrypted("nome", AppState.CurrentCF);

            if (Store.ContainsKey("cognome", AppState.CurrentCF))
                cognome = Store.GetEncrypted("cognome", AppState.CurrentCF);

            lblCredenziali.Text = nome + "\n" + cognome;


            // When a tutored profile is open, the logged-in user's own name is shown above it,
            // read from the login code rather than the current one.
            if (!AppState.IsUtentePrincipale)
            {
                var nomeLogIn = AppState.LoginCF;

                if (Store.ContainsKey("nome", AppState.LoginCF))
                    nomeLogIn = Store.GetEncrypted("nome", AppState.LoginCF);

                lblPrincipaleViewsTutalato.Text = nomeLogIn + ", stai visualizzando il profilo di";


            }

            ((Label)((App)Application.Current).menuView.MenuHeader).Text = menuHeaderItems["Home"];
            ((App)Application.Current).menuView.infoPopUp = AppState.PrenotazioneVisite && AppState.IsUtentePrincipale || (!AppState.IsUtentePrincipale && AppState.TutelatoPrenotazioneVisite) ? "HomeV" : "Home";

            // The main user gets an exit level and a tutored profile gets the profiles level.
            if (AppState.IsUtentePrincipale)
                AppState.MenuManager.Level = MenuLevel.Exit;
            else
                AppState.MenuManager.Level = MenuLevel.Profili;

            // The constructor cannot await, so the task is kept in Initialization; a failure in
            // the first load surfaces only through that task.
            Initialization = InitializeAsync();

            if (AppState.Servito && AppState.Consensi.C1)
            {
                // The flag is keyed by the login code, not the viewed profile, so it is shown once
                // per logged-in user.
                if (!Store.ContainsKey("WelcomeHelpShown", AppState.LoginCF) || !Store.Get<bool>("WelcomeHelpShown", AppState.LoginCF))
                {
                    ((App)Xamarin.Forms.Application.Current).menuView.PopUpSingle(GetInfoContent(), () =>
                    {
                        // Returning false from the callback is passed back to PopUpSingle after
                        // moving to the doctor view.
                        GoToMedicoView();
                        return false;
                    }, null, "INOLTRA LE RICHIESTE AL MEDICO", "Procedi", false, true, false, null, false, !Store.ContainsKey("MedicoHelpShown", AppState.LoginCF), true);
                    // The flag is stored as soon as the popup is requested, so it is not shown
                    // again even if the user never presses Procedi.
                    Store.Set<bool>("WelcomeHelpShown", true, AppState.LoginCF);
                }
            }
            // RefreshCommand is bound from the XAML through this context.
            BindingContext = this;

            lblPrincipaleViewsTutalato.IsVisible = !AppState.IsUtentePrincipale;
        }

        public Task Initialization { get; private set; }

        async Task InitializeAsync()
        {

            await Refresh();
        }

        private ContentView GetInfoContent()
        {
            string key;
            // The key is built in two steps: Tutore with PrenotazioneVisite gives
            // "FirstLogInfoMCCV", and neither gives "FirstLogInfoSCC".
            if (AppState.Tutore)
                key = "FirstLogInfoMCC";
            else
                key = "FirstLogInfoSCC";
            if (AppState.PrenotazioneVisite)
                key = key + "V";

            return HelpManager.TransformBoldSpanText(HelpManager.GetHelpDict()[key]);
        }

        void GoToMedicoView()
        {
            HistoryManager.Clear();
            var mv = new MedicoView();
            ((App)Xamarin.Forms.Application.Current).menuView.BodyAreaContentView.Content = mv;
        }

        public async void OpenVediRicetteView(object sender, EventArgs e)
        {
            await HelpManager.playEffect(true);
            HistoryManager.Push();
            var rv = new RicetteHome();
            ((App)Application.Current).menuView.BodyAreaContentView.Content = rv;
        }

        public async void OpenVediVisiteView(object sender, EventArgs e)
        {
            await HelpManager.playEffect(true);
            HistoryManager.Push();
            var rv = new VisiteView();
            ((App)Application.Current).menuView.BodyAreaContentView.Content = rv;
        }


        public async void OpenRichiediFarmacoView(object sender, EventArgs e)
        {

            await HelpManager.playEffect(true);
            HistoryManager.Push();
            var rv = new RicetteHome(true);
            ((App)Application.Current).menuView.BodyAreaContentView.Content = rv;
        }

        public void SetImage()
        {
            var currentCF = AppState.CurrentCF;
            if (Store.ContainsKey("gender", currentCF))
            {
                var gender = Store.GetEncrypted("gender", currentCF);
                // Age defaults to 18, that is an adult, when none is stored. A stored value that
                // fails to parse leaves age at 0, so the profile counts as a minor.
                int age = 18;
                if (Store.ContainsKey("age", currentCF))
                    int.TryParse(Store.GetEncrypted("age", currentCF), out age);

                // The comparisons are case-sensitive, so a value such as "Male" matches neither
                // branch and leaves Selfie unchanged.
                if (gender.Equals("male") || gender.Equals("M") || gender.Equals("m"))
                {
                    Selfie.Text = age < 18 ? "C" : "E";
                }

                if (gender.Equals("female") || gender.Equals("F") || gender.Equals("f"))
                {
                    Selfie.Text = age < 18 ? "D" : "G";
                }
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                // The command is created on first access and reused afterwards.
                return refreshCommand ?? (refreshCommand = new Command(async () =>
                {
                    await PullToRefresh();
                }));
            }
        }

        public List<string> GetConfiguration()
        {
            return new List<string>();
        }

        /// <summary>
        /// The configuration passed in is ignored; restoring this view only marks the menu as top
        /// level again.
        /// </summary>
        public async void SetConfiguration(List<string> configuration)
        {
            ((App)Application.Current).menuView.isTopLevel(true);
        }

        public async void BackgroundRefresh()
        {
        }

        public void SetRefreshStatuTo(bool status)
        {
            pullToRefresh.IsRefreshing = status;
        }

        public async Task Refresh()
        {
            SetRefreshStatuTo(true);

            visiteDisponibiliFrame.IsVisible = (AppState.IsUtentePrincipale && AppState.PrenotazioneVisite) || (!AppState.IsUtentePrincipale && AppState.TutelatoPrenotazioneVisite);
            visiteDisponibiliBtn.IsVisible = (AppState.IsUtentePrincipale && AppState.PrenotazioneVisite) || (!AppState.IsUtentePrincipale && AppState.TutelatoPrenotazioneVisite);


            var ricette = BackendManager.GetPrescrizioni(AppState.CurrentCF);
            int numVisiteD = 0;

            // A visit counts only in state DISPONIBILE or IN_CARICO and when it is neither
            // archived nor in error. Prescriptions below are filtered by state alone.
            numVisiteD = BackendManager.GetPrescrizioniVisite(AppState.CurrentCF).Where(x => { return (x.Stato == "DISPONIBILE" || x.Stato == "IN_CARICO") && !x.Archiviata && !x.InError; }).Count();
            int numRicetteD = ricette.Where(x => { return x.Stato == "DISPONIBILE" || x.Stato == "IN_CARICO"; }).Count();
            // Singular only for exactly one, so 0 and 2 both take the plural wording.
            numRicetteDisp.Text = "Hai " + numRicetteD + (numRicetteD == 1 ? " ricetta\ndisponibile" : " ricette\ndisponibili");
            numVisiteDisp.Text = "Hai " + numVisiteD + (numVisiteD == 1 ? " ricetta\ndisponibile" : " ricette\ndisponibili");

            SetRefreshStatuTo(false);

            // The error popup appears once per flagged error, because the flag is cleared right
            // after it is shown.
            if (AppState.ErrorsEncountered)
            {
                var sp = HelpManager.GetContentViewFromKey(HelpManager.GetHelpDict()["UknownError"], TextAlignment.Start);
                ((App)Application.Current).menuView.PopUpSingle(sp, null, null, "Info", "Ok", false, true);
                AppState.ErrorsEncountered = false;
            }
        }
        public async Task PullToRefresh()
        {
            // Both retrievals finish before Refresh runs, so the counts reflect the new data.
            await BackendManager.RetriveRicetteData(AppState.CurrentCF);
            await BackendManager.RetrieveVisiteData(AppState.CurrentCF);
            await Refresh();
        }
    }
}
