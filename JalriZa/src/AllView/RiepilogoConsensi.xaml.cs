using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalriZa.Masterdetail;
using JalriZa.State;
using JalriZa.PCL;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiepilogoConsensi : ContentView, IConfigurationSerializer
    {
        /// <summary>
        /// Snapshot of the three consent flags from AppState.Consensi, taken in the constructor;
        /// CreateGrid reads only c2, and rows 1 and 3 are drawn the same way whatever c1 and c3
        /// hold.
        /// </summary>
        bool c1, c2, c3;
        /// <summary>
        /// Help texts fetched once per instance; Confirm looks up its save-error message here by
        /// key.
        /// </summary>
        Dictionary<string, string> helps = HelpManager.GetHelpDict();


        /// <summary>
        /// Points the shared menu at this screen (info popup key, header text), sets the menu
        /// level, copies the flags and then draws the rows. The flags must be copied before
        /// CreateGrid, because it reads c2.
        /// </summary>
        public RiepilogoConsensi()
        {
            InitializeComponent();

            var hdrs = HelpManager.GetHeaderDict();
            ((App)Application.Current).menuView.infoPopUp = "ConsensiRiepilogo";
            ((App)Application.Current).menuView.MenuHeader.Text = hdrs["Consensi"];

            // The main user gets the second menu level and any other user the first.
            if (AppState.IsUtentePrincipale)
            {
                AppState.MenuManager.Level = Models.MenuLevel.Secondo;
            }
            else
            {
                AppState.MenuManager.Level = Models.MenuLevel.Primo;
            }

            this.c1 = AppState.Consensi.C1;
            this.c2 = AppState.Consensi.C2;
            this.c3 = AppState.Consensi.C3;

            CreateGrid();
        }


        /// <summary>
        /// Rows 1 and 3 always get the disabled colour and "Non gestibile". Row 2 follows c2: the
        /// primary colour and "Rilasciato" when true, red and "Non rilasciato" otherwise.
        /// </summary>
        void CreateGrid()
        {
            lbl1.TextColor = StaticVariables.DISABLED;
            lbl1.Text = "Non gestibile";
            icon1.TextColor = StaticVariables.DISABLED;
            icon1.Text = "r";

            // Puts stk2 into the accessibility tree and gives it the same status text as lbl2, so
            // a screen reader reads row 2's state.
            AutomationProperties.SetIsInAccessibleTree(stk2, true);
            if (c2 == true)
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
        /// The CF is saved in currCF first, so the store writes and the prescription downloads use
        /// the value taken at the start. Whether the request succeeds or fails, the body is then
        /// replaced with a new GestioneConsensi view.
        /// </summary>
        async void Confirm(object sender, EventArgs e)
        {

            //Cancello dati in cach
            HistoryManager.Clear();

            // Salvo CF che sto processiando
            string currCF = AppState.CurrentCF;


            // Show messagio di request in corso
            ((App)Application.Current).menuView.LoadingOverlay.IsVisible = true;
            // Its result gates everything below. The consents are stored, the history keys are
            // reset and the data is downloaded only when it is true.
            bool RequestHasBeenSuccessfull = await BackendManager.SetConsents("", "");
            if (RequestHasBeenSuccessfull == true)
            {
                //Save consensi in store 
                AppState.Consensi.SaveTostore(currCF);


                //Delete ultimo aggiornamento solo se esistente
                if(Store.ContainsKey("FirstDownload", currCF))
                {
                    //Delete Chiave history date precedente 
                    //Delete flag primo download
                    Store.Delete("FirstDownload", currCF);
                    // This runs only when FirstDownload exists for this CF. Removing the flag
                    // together with both history dates sets up a fresh download. The flag is
                    // written again later, after the history download, if a token is present.
                    Store.Delete("History_Date", currCF);
                    Store.Delete("History_Date_Visite", currCF);
                }
                //Aggiorno data request in store a tutto il range massimo di download
                Store.Set<DateTime>("ITI67_Date", DateTime.Now.AddDays(-StaticVariables.SearchRangeInDays), currCF);

                //Aggiornamento ricette + history server date
                await BackendManager.RetriveRicetteData(currCF);
                //Aggiornamento visite
                await BackendManager.RetrieveVisiteData(AppState.CurrentCF);
            }

            //Hide messagio di request in corso
            ((App)Application.Current).menuView.LoadingOverlay.IsVisible = false;

            //Se il salvataggio ha avuto problemi PoUP di errore senza redirect
            if (!RequestHasBeenSuccessfull)
            {
                // On failure the consents are reloaded from the store, so the in-memory flags go
                // back to the last saved values instead of the unsaved edits.
                AppState.Consensi.LoadFromstore(AppState.CurrentCF);
                ContentView cv = HelpManager.GetContentViewFromKey(helps["ConsensiErroreSalvataggio"], TextAlignment.Start);
                ((App)Application.Current).menuView.PopUpSingle(cv, null, null, "Attenzione! Operazione non completata.", "Ok", false, true, false, null, false, false, true);
            }

            // Aggiorno i controlli grafici
            var c = new GestioneConsensi(" - Riepilogo consensi");
            ((App)Application.Current).menuView.BodyAreaContentView.Content = c;

            // This runs after the body has been swapped, so the history download happens with
            // GestioneConsensi already on screen. ITI67_Date is first moved back to
            // FIRST_DATE_RICETTE.
            if(RequestHasBeenSuccessfull)
            {
                //Start delle richieste di download + history + history date
                Store.Set<DateTime>("ITI67_Date", StaticVariables.FIRST_DATE_RICETTE, currCF);
                await BackendManager.RetriveRicetteDataHistory(currCF);

                //Se primo status non aggiorna più
                if (AppState.Token != null)
                {
                    //Attivo flag primo download
                    Store.Set<string>("FirstDownload", "1", currCF);
                    // Sends the "Refresh" message only after FirstDownload has been stored for
                    // this CF.
                    MessagingCenter.Send("", "Refresh");
                }
            }
        }

        /// <summary>
        /// Drops unsaved edits by reloading the consents for the current CF, clears the cache and
        /// returns to GestioneConsensi without calling the backend.
        /// </summary>
        async void Discard(object sender, EventArgs e)
        {
            AppState.Consensi.LoadFromstore(AppState.CurrentCF);

            //Cancello dati in cach
            HistoryManager.Clear();

            // Aggiorno i controlli grafici
            var c = new GestioneConsensi(" - Riepilogo consensi");
            ((App)Application.Current).menuView.BodyAreaContentView.Content = c;
        }


        // IConfigurationSerializer ----------------------------
        public void BackgroundRefresh()
        {

        }

        /// <summary>
        /// Returns a new empty list on each call.
        /// </summary>
        public List<string> GetConfiguration()
        {
            List<string> list = new List<string>();
            return list;
        }

        /// <summary>
        /// Finishes after a 10 ms delay without reloading anything.
        /// </summary>
        public async Task Refresh()
        {
            await Task.Delay(10);
        }

        /// <summary>
        /// Ignores the given list and only marks the menu as top level.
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
