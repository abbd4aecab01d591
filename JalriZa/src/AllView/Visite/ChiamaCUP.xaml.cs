/*
 * Lets the user pick one booking centre (CUP) from the ULSS groups in a ChiamaCupVM and phone its
 * booking number. Each of the three constructors sets the shared menu view's header, info popup
 * and menu level, and records which page opened the view. Each then narrows or pre-selects the
 * list before binding the view model: the first restores a saved centre, the second shows a single
 * centre by code, and the third keeps one ULSS by code. Every centre carries two flags:
 * Selezionato drives its toggle button, and SelezionatoChiamata picks the centre that
 * callCup_Clicked dials. Tapping a row flips the matching toggle, which leads into Cup_Clicked;
 * that method enables the call button only when exactly one centre is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    public partial class ChiamaCUP : ContentView
    {
        readonly AziendaULSS currentUlss;
        /// <summary>
        /// The IsFrom properties compare against this value; it stays empty unless a constructor
        /// sets it, and then every IsFrom property is false.
        /// </summary>
        readonly string pageFrom = "";
        readonly BusinessObjects.PrescrizioneVisita visita;

        /// <summary>
        /// The centre last chosen, either restored from Store or set in Cup_Clicked; Cup_Clicked's
        /// unchecked branch selects it again.
        /// </summary>
        public CUP selectedCup;
        private string cf;
        string cupCode = "";

        /// <summary>
        /// A new instance is created in each constructor and becomes the BindingContext only after
        /// the list has been adjusted.
        /// </summary>
        ChiamaCupVM chiamaCupVM;

        /// <summary>
        /// When _isFromContattaCUP is true the origin is recorded as ContattaCUP; otherwise
        /// pageFrom stays empty.
        /// </summary>
        public ChiamaCUP(BusinessObjects.PrescrizioneVisita _visita, bool _isFromContattaCUP = false)
        {
            InitializeComponent();
            this.chiamaCupVM = new ChiamaCupVM();

            this.cf = AppState.CurrentCF;

            Dictionary<string, string> helpText = HelpManager.GetHeaderDict();
            Dictionary<string, string> messages = HelpManager.GetHelpDict();

            (App.Current as App).menuView.LoadingOverlay.IsVisible = true;
            (App.Current as App).menuView.infoPopUp = "ChiamaCUP";
            (App.Current as App).menuView.MenuHeader.Text = helpText["ChiamaCup"];
            AppState.MenuManager.Level = MenuLevel.Primo;

            if (_isFromContattaCUP)
            {
                this.pageFrom = "ContattaCUP";
            }

            // Both flags are cleared on every centre in the view model's list before the saved
            // default is applied, so the restored centre is the only one selected.
            this.visita = _visita;
            (from s1 in (chiamaCupVM.ListaAziende.SelectMany(s => s.ListaULSS)) where s1.Selezionato || s1.SelezionatoChiamata select s1).ToList().ForEach(c => { c.Selezionato = false; c.SelezionatoChiamata = false; });

            // Restore Default Value
            if (Store.ContainsKey("CUP", cf))
            {
                // The saved code is read with Store.GetEncrypted under the key "CUP" for the
                // current cf; an empty value leaves nothing selected.
                this.cupCode = Store.GetEncrypted("CUP", cf);

                if (!String.IsNullOrEmpty(this.cupCode))
                {
                    // This takes the first centre in any group whose Codice matches; with no match
                    // selectedCup stays null and the call button keeps its state.
                    this.selectedCup = (from s1 in chiamaCupVM.ListaAziende.SelectMany(s => s.ListaULSS) where s1.Codice == this.cupCode select s1).FirstOrDefault();

                    if (this.selectedCup != null)
                    {
                        // Both flags are set. Selezionato drives the toggle through the TwoWay
                        // binding, while callCup_Clicked reads only SelezionatoChiamata to pick
                        // the number to dial. With exactly one centre selected the call button is
                        // enabled, as Cup_Clicked does.
                        this.selectedCup.Selezionato = true;
                        this.selectedCup.SelezionatoChiamata = true;
                        this.callCup.IsEnabled = true;
                    }
                }
            }

            (App.Current as App).menuView.LoadingOverlay.IsVisible = false;

            this.BindingContext = chiamaCupVM;
        }

        /// <summary>
        /// Shows one centre, the one whose code equals currentCUPCode, searching AziendeULSS.VENETO
        /// rather than the view model's list.
        /// </summary>
        public ChiamaCUP(BusinessObjects.PrescrizioneVisita _visita, string currentCUPCode, string _pageFrom)
        {
            InitializeComponent();
            this.chiamaCupVM = new ChiamaCupVM();

            this.cf = AppState.CurrentCF;

            Dictionary<string, string> helpText = HelpManager.GetHeaderDict();
            Dictionary<string, string> messages = HelpManager.GetHelpDict();

            (App.Current as App).menuView.LoadingOverlay.IsVisible = true;
            (App.Current as App).menuView.infoPopUp = "ChiamaCUP";
            (App.Current as App).menuView.MenuHeader.Text = helpText["ChiamaCup"];
            JalriZa.State.AppState.MenuManager.Level = JalriZa.Models.MenuLevel.Primo;

            this.pageFrom = _pageFrom;

            this.visita = _visita;

            string currentUlssCode = "";
            (from s1 in (chiamaCupVM.ListaAziende.SelectMany(s => s.ListaULSS)) where s1.Selezionato == true select s1).ToList().ForEach(c => c.Selezionato = false);

            // The loop keeps scanning after a hit, so if several ULSS hold the same code, the last
            // one supplies the centre and its group.
            CUP candicate = null;
            AziendaULSS refULSS = null;
            foreach (var azienda in AziendeULSS.VENETO)
            {
                var currentCUP = (from cup in azienda.ListaULSS where cup.Codice == currentCUPCode select cup).FirstOrDefault();
                if (currentCUP!=null)
                {
                    candicate = currentCUP;
                    refULSS = azienda;
                    currentUlssCode = refULSS.Codice;
                }
            }

            // A new group copies the code and description of the matching ULSS, is made visible,
            // and contains only the candidate, which is marked selected.
            candicate.Selezionato = true;
            var newListAziendeULSS = new List<AziendaULSS>();
            var newUlssCups = new AziendaULSS
            {
                Codice = refULSS.Codice,
                Descrizione = refULSS.Descrizione,
                Visible = true,
                ListaULSS = 
                {
                    candicate
                }    
            };
            newListAziendeULSS.Add(newUlssCups);


            (from s1 in (chiamaCupVM.ListaAziende.SelectMany(s => s.ListaULSS)) where s1.Selezionato == true select s1).ToList().ForEach(c => c.Selezionato = false);
            (from s1 in chiamaCupVM.ListaAziendeFull where s1.Codice == currentUlssCode select s1).ToList();

            // Replacing ListaAziende means the bound list shows just this single group.
            this.chiamaCupVM.ListaAziende = newListAziendeULSS;
            (App.Current as App).menuView.LoadingOverlay.IsVisible = false;

            this.BindingContext = chiamaCupVM;
        }

        public ChiamaCUP(BusinessObjects.PrescrizioneVisita _visita, string currentUlssCode, bool isULSS, string _pageFrom)
        {
            InitializeComponent();
            this.cf = AppState.CurrentCF;

            this.chiamaCupVM = new ChiamaCupVM();

            Dictionary<string, string> helpText = HelpManager.GetHeaderDict();
            Dictionary<string, string> messages = HelpManager.GetHelpDict();

            (App.Current as App).menuView.LoadingOverlay.IsVisible = true;
            (App.Current as App).menuView.infoPopUp = "ChiamaCUP";
            (App.Current as App).menuView.MenuHeader.Text = helpText["ChiamaCup"];
            AppState.MenuManager.Level = MenuLevel.Primo;
            this.pageFrom = _pageFrom;

            this.visita = _visita;

            (from s1 in (chiamaCupVM.ListaAziende.SelectMany(s => s.ListaULSS)) where s1.Selezionato == true select s1).ToList().ForEach(c => c.Selezionato = false);
            // Only groups whose Codice equals currentUlssCode are kept; a code with no match
            // leaves the list empty.
            this.chiamaCupVM.ListaAziende = (from s1 in chiamaCupVM.ListaAziende where s1.Codice == currentUlssCode select s1).ToList();

            (App.Current as App).menuView.LoadingOverlay.IsVisible = false;
            this.BindingContext = chiamaCupVM;
        }

        /// <summary>
        /// Each IsFrom property compares pageFrom with a fixed string; the first constructor can
        /// set only ContattaCUP, and the others take the value from their _pageFrom argument.
        /// </summary>
        public bool IsFromContattaCUP
        {
            get { return this.pageFrom == "ContattaCUP"; }
        }

        public bool IsFromDettagliPrenotazione
        {
            get { return this.pageFrom == "DettaglioPrenotazione"; }
        }

        public bool IsFromDettagliVisita
        {
            get { return this.pageFrom == "DettaglioVisita"; }
        }

        public bool IsFromRichiestaContatto
        {
            get { return this.pageFrom == "RichiestaContatto"; }
        }

        public VisitaViewModel GetCurrentPrescrizioneVisita()
        {
            // A new VisitaViewModel wraps the constructor's prescription on every call.
            return new VisitaViewModel(this.visita);
        }

        /// <summary>
        /// Runs when a centre's toggle is clicked. On checking, both flags are cleared on every
        /// centre, and then the centre whose code is the button's CommandParameter gets both.
        /// </summary>
        public void Cup_Clicked(Object sender, EventArgs e)
        {
            ToggleButton btn = (ToggleButton)sender;
            if (btn.IsChecked == true)
            {
                // Clear all
                foreach (var a in this.chiamaCupVM.ListaAziende)
                {
                    foreach (var x in a.ListaULSS)
                    {
                        x.Selezionato = false;
                        x.SelezionatoChiamata = false;
                    }
                }

                string itemCode = (string)btn.CommandParameter;
                this.selectedCup = (from s1 in this.chiamaCupVM.ListaAziende.SelectMany(s => s.ListaULSS) where s1.Codice == itemCode select s1).FirstOrDefault();

                if (this.selectedCup != null)
                {
                    this.selectedCup.Selezionato = true;
                    this.selectedCup.SelezionatoChiamata = true;
                }

                // Example: a code found in the list leaves a count of 1 and enables the call
                // button, while a code not in the list leaves 0 and disables it.
                if ((from s1 in this.chiamaCupVM.ListaAziende.SelectMany(s => s.ListaULSS) where s1.Selezionato == true select s1).Count() == 1)
                {
                    this.callCup.IsEnabled = true;
                }
                else
                {
                    this.callCup.IsEnabled = false;
                }
            }
            else
            {
                // Unchecking is undone: the last chosen centre is set back to selected, which
                // through the binding checks its toggle again, so a click cannot leave the choice
                // empty.
                this.selectedCup.Selezionato = true;
            }
        }

        async void CUPList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The sound effect is awaited before the cells are searched.
            await HelpManager.playEffect(true);
            var cup = (CUP)e.Item;
            string itemCode = cup.Codice;

            // The matching button in the cells of the groups is toggled; its binding flips the
            // tapped centre's selection and its Clicked runs Cup_Clicked.
            if (e.GetType() != typeof(ToggleButton))
            {
                ITemplatedItemsList<Cell> templatedItems = (sender as ListView).TemplatedItems;
                // This walks every cell of every group. Each cell's toggle must be the first child
                // of a FlexLayout nested in two ContentViews, or the casts throw
                // InvalidCastException.
                foreach (var obj in Enumerable.Range(0, templatedItems.Count).SelectMany(g => templatedItems.GetGroup(g)))
                {
                    ToggleButton btn1 = (ToggleButton)((FlexLayout)((ContentView)((ContentView)((ViewCell)obj).View).Content).Content).Children[0];
                    if (btn1.CommandParameter.ToString() == itemCode)
                    {
                        // Every cell whose button parameter equals the tapped code is toggled, not
                        // only the first one found.
                        btn1.Toogle();
                    }
                }
            }
        }

        void callCup_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Gets the booking ("prenotazione") number of the first centre flagged
                // SelezionatoChiamata from BackendManager.RVE_139_GetCUPContacts. If no centre is
                // flagged, FirstOrDefault returns null and reading Codice throws into the catch
                // below.
                var phoneText = BackendManager.RVE_139_GetCUPContacts((from s1 in this.chiamaCupVM.ListaAziende.SelectMany(s => s.ListaULSS) where s1.SelezionatoChiamata == true select s1).FirstOrDefault().Codice, "prenotazione");
                var phoneDialer = Plugin.Messaging.CrossMessaging.Current.PhoneDialer;
                if (phoneDialer.CanMakePhoneCall)
                {
                    // Passing null as the second argument leaves the call without a display name.
                    phoneDialer.MakePhoneCall(phoneText, null);
                }
                else
                {
                    HelpManager.ShowAlert("DialerError", "Info");
                }
            }
            catch (Exception)
            {
                // Any exception, including the missing-selection case, ends in the same
                // DialerError alert as a device that cannot place calls.
                HelpManager.ShowAlert("DialerError", "Info");
            }
        }
    }
}
