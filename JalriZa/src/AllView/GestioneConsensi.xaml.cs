/*
 * Shows the consent status of the user keyed by AppState.CurrentCF, switching between a status
 * grid and a "no consents" panel depending on AppState.Consensi.C1. The constructor sets the menu
 * header and level, builds the layout, hooks the help tap and, when AppState.Servito is set, fills
 * the texts for the chosen panel. Pull-to-refresh runs the backend consent query when a patient
 * MPI is stored, then rebuilds the same layout. The manage button asks for confirmation and then
 * swaps the body area to InformativaConsensi.
 */
using PerpetualEngine.Storage;
using Refractored.XamForms.PullToRefresh;
using JalriZa.Models;
using JalriZa.Masterdetail;
using JalriZa.PCL;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using JalriZa.State;
using System.Collections.Generic;
using System.Linq;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GestioneConsensi : ContentView, IConfigurationSerializer
    {
        /// <summary>
        /// Backing field for RefreshCommand, created on the first get and then reused, so every
        /// binding read gets the same Command instance.
        /// </summary>
        ICommand refreshCommand;
        /// <summary>
        /// Loaded once per instance; scopri and ManageConsents index it directly, so a missing key
        /// throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> helps = HelpManager.GetHelpDict();
        public ICommand RefreshCommand
        {
            get { return refreshCommand = refreshCommand ?? new Xamarin.Forms.Command(async () => await PullToRefresh()); }
        }
        /// <summary>
        /// The overlay is shown first, and the backend call runs only when a "patientMPI" value is
        /// stored for CurrentCF. GenerateLayout runs in both cases, and IsRefreshing is reset last
        /// to stop the refresh indicator. If an awaited step throws, the lines after it do not run.
        /// </summary>
        private async Task PullToRefresh()
        {
            ((App)Application.Current).menuView.LoadingOverlay.IsVisible = true;
            if (Store.ContainsKey("patientMPI", AppState.CurrentCF))
                await BackendManager.ITI67_GetConsensi(Store.GetEncrypted("patientMPI", AppState.CurrentCF), AppState.CurrentCF);
            GenerateLayout();
            ((App)Application.Current).menuView.LoadingOverlay.IsVisible = false;
            pullToRefresh.IsRefreshing = false;
        }

        public GestioneConsensi(string from = "")
        {
            InitializeComponent();
            var headerListDict = HelpManager.GetHeaderDict();
            ((App)Application.Current).menuView.infoPopUp = "ConsensiGestione";

            ((App)Application.Current).menuView.MenuHeader.Text = headerListDict["Consensi"];

            // The principal user gets the second menu level and any other user the first.
            if (AppState.IsUtentePrincipale)
            {
                AppState.MenuManager.Level = MenuLevel.Secondo;
            }
            else
            {
                AppState.MenuManager.Level = MenuLevel.Primo;
            }

            // Runs before the Servito branch below, so the visible panel is already chosen when
            // its texts are set.
            GenerateLayout();
            var scopri_tap = new TapGestureRecognizer();
            scopri_tap.Tapped += scopri;
            GestureManager.AddGesture(scopriConsensi, scopri_tap);
            if (AppState.Servito)
            {
                if (!AppState.Consensi.C1)
                {
                    // The welcome popup appears when the flag is missing or false and then stores
                    // true, so later constructions for the same CurrentCF skip it.
                    if(!Store.ContainsKey("WelcomeHelpShown", AppState.CurrentCF) ||
                        !Store.Get<bool>("WelcomeHelpShown", AppState.CurrentCF))
                    {
                        ((App)Application.Current).menuView.PopUpSingle(GetInfoContent(), null, null, "Benvenuto!", "Ok");
                        Store.Set<bool>("WelcomeHelpShown", true, AppState.CurrentCF);
                    }

                    // A tutor who is the principal user gets a text pointing to the linked
                    // profiles, which stay reachable from the main menu.
                    if (AppState.Tutore && AppState.IsUtentePrincipale)
                    {
                        NoConsensiTitle.Text = "Attenzione";
                        PageTextConsensiMancanti.Text = "Per  poter  usufruire  dei servizi Sanità  km zero è necessario  " +
                            "aver rilasciato  gli appositi  consensi al Fascicolo Sanitario Elettronico regionale: " +
                            "per farlo, clicca su \"Gestisci i consensi\". " +
                            "Potrai modificare le tue  scelte  in  qualsiasi momento. " +
                            " Puoi comunque già accedere  ai profili  a te  collegati dal  menù principale.";
                    }
                    else
                    {
                        NoConsensiTitle.Text = "Attenzione: il servizio non è attivo";
                        PageTextConsensiMancanti.Text =
                         "Per poter usufruire dei servizi Sanità km zero è necessario aver " +
                         "rilasciato gli appositi consensi al Fascicolo Sanitario Elettronico regionale." +
                         "\nCliccando su \"gestisci i consensi\"" +
                        " puoi gestire i tuoi consensi modificando le tue scelte in qualsiasi momento.";
                    }
                }
                else
                {
                    // Falls back to the CF when no name is stored. With neither key present, the
                    // label reads "<CF>  : stato dei consensi", with two spaces because cognome is
                    // empty.
                    var nome = AppState.CurrentCF;
                    var cognome = "";
                    if (Store.ContainsKey("nome", AppState.CurrentCF))
                    {
                        nome = Store.GetEncrypted("nome", AppState.CurrentCF);
                    }
                    if (Store.ContainsKey("cognome", AppState.CurrentCF))
                    {
                         cognome = Store.GetEncrypted("cognome", AppState.CurrentCF);
                    }
                    lblConsensiNomeCognome.Text = nome + " " + cognome + ": stato dei consensi";
                }
            }


            // Set last so XAML bindings such as RefreshCommand resolve against this view.
            BindingContext = this;
        }

        /// <summary>
        /// Builds the help key from the state flags. For example, a non-tutor with
        /// PrenotazioneVisite set gets "FirstLogInfoSNCV", and a tutor without it gets
        /// "FirstLogInfoMNC".
        /// </summary>
        private ContentView GetInfoContent()
        {
            string message;

            if (!AppState.Tutore)
                message = "FirstLogInfoSNC";
            else
                message = "FirstLogInfoMNC";
            if (AppState.PrenotazioneVisite)
                message += "V";

            return HelpManager.TransformBoldSpanText(HelpManager.GetHelpDict()[message]);
        }

        private void scopri(object sender, EventArgs e)
        {
            var content = HelpManager.GetContentViewFromKey(helps["CosaSonoIConsensi"], TextAlignment.Start);
            ((App)Application.Current).menuView.PopUpSingle(content, null, null, "Cosa sono i consensi?", "Ok");
        }

        /// <summary>
        /// Called by both the constructor and PullToRefresh. It makes exactly one of mainStack and
        /// nessunConsenso visible.
        /// </summary>
        private void GenerateLayout()
        {
            AppState.MenuManager.handleVisibilities();
            if (AppState.Consensi.C1)
            {
                CreateGrid();

                mainStack.IsVisible = true;
                nessunConsenso.IsVisible = false;
            }
            else
            {
                ((App)Application.Current).menuView.infoPopUp = "ConsensiGestioneMancanti";
                // When C1 is false, the saved data for CurrentCF is deleted each time the layout
                // is generated.
                Store.DeleteSavedData(AppState.CurrentCF);
                mainStack.IsVisible = false;
                nessunConsenso.IsVisible = true;
            }
        }

        /// <summary>
        /// The first and third rows are always set to the same disabled "Non gestibile" look, and
        /// only the second row depends on C2.
        /// </summary>
        private void CreateGrid()
        {
            lbl1.TextColor = StaticVariables.DISABLED;
            lbl1.Text = "Non gestibile";
            icon1.TextColor = StaticVariables.DISABLED;
            icon1.Text = "r";


            // stk2 gets an accessible name equal to its label text, so screen readers announce the
            // same status that is shown.
            AutomationProperties.SetIsInAccessibleTree(stk2, true);
            if (AppState.Consensi.C2)
            {
                AutomationProperties.SetName(stk2, "Rilasciato");
                lbl2.TextColor = StaticVariables.PRIMARY;
                lbl2.Text = "Rilasciato";
                icon2.TextColor = StaticVariables.PRIMARY;
                icon2.Text = "s";
            }
            else
            {

                AutomationProperties.SetName(stk2, "Non rilasciato");
                lbl2.TextColor = StaticVariables.RED;
                lbl2.Text = "Non rilasciato";
                icon2.TextColor = StaticVariables.RED;
                icon2.Text = "i";
            }


            lbl3.TextColor = StaticVariables.DISABLED;
            lbl3.Text = "Non gestibile";
            icon3.TextColor = StaticVariables.DISABLED;
            icon3.Text = "r";
        }

        /// <summary>
        /// The confirm callback navigates away and the cancel callback closes the alert. Both
        /// return false to PopUpDouble.
        /// </summary>
        private void ManageConsents(object sender, EventArgs e)
        {
            var content = HelpManager.GetContentViewFromKey(helps["PopUpConsensi"], TextAlignment.Start);
            ((App)Application.Current).menuView.PopUpDouble(
                "Gestione dei Consensi",
                content,
                "continua",
                "annulla",
                () =>
                {
                    GoToMangeConsents();
                    return false;
                }
            ,
                () =>
                {
                    ((App)Application.Current).menuView.CloseAlert(false);
                    return false;
                }
            );
        }


        /// <summary>
        /// Clears HistoryManager before replacing the body content with a new InformativaConsensi.
        /// </summary>
        private void GoToMangeConsents()
        {
            HistoryManager.Clear();
            ((App)Application.Current).menuView.BodyAreaContentView.Content = new InformativaConsensi();
        }

        public void BackgroundRefresh()
        {
        }
        /// <summary>
        /// Returns an empty list, so no view state is saved for this screen.
        /// </summary>
        public List<string> GetConfiguration()
        {
            return new List<string>();
        }

        public async Task Refresh()
        {
            
            await Task.Delay(10);
        }

        /// <summary>
        /// Ignores the list it is given and only marks the menu view as top level.
        /// </summary>
        public void SetConfiguration(List<string> configuration)
        {
            ((App)Application.Current).menuView.isTopLevel(true);
        }

        public void SetRefreshStatuTo(bool status)
        {
        }
    }
}
