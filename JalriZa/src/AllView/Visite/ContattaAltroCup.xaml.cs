/*
 * A Xamarin.Forms view that lists offices grouped by health authority and lets the user pick one
 * to contact instead of the current one. The constructor marks the office it was given as selected
 * and sets the menu title and info pop-up key. Cup_Clicked keeps at most one office selected and
 * turns the continue button on or off. Each exit rebuilds the body area: continueCup_Clicked
 * passes the new selection, while TornaIndietro passes the office the view opened with.
 * isFromPrenotazione decides whether that is ContattaCUP or RichiediContattoCUP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalriZa.ViewModels;
using JalriZa.Masterdetail;
using JalriZa.State;
using JalriZa.PCL;


namespace JalriZa.AllView.Visite
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContattaAltroCup : ContentView
    {
        /// <summary>
        /// Authority whose Codice matches the code stored for cf; stays null when no code is
        /// stored.
        /// </summary>
        private AziendaULSS currentUlss;
        private List<AziendaULSS> listUlss = new List<AziendaULSS>();
        /// <summary>
        /// The office currently marked Selezionato in the view model's list; null if no list entry
        /// matches.
        /// </summary>
        private CUP selectedCup;
        /// <summary>
        /// Office the view was opened with. TornaIndietro returns to it and CanSetCUP compares
        /// against it.
        /// </summary>
        public CUP currentCup;
        public VisitaViewModel visitaViewModel;
        private readonly string cf = "";
        /// <summary>
        /// emailChecked, cellulareChecked and note are not used here; they are passed on to
        /// RichiediContattoCUP so that form gets its values back.
        /// </summary>
        public bool emailChecked;
        public bool cellulareChecked;
        public string note;
        public bool isFromPrenotazione;
        private ContattaAltroCupVM contattaAltroCupVM;
        /// <summary>
        /// _isFromPrenotazione picks ContattaCUP as the destination instead of RichiediContattoCUP.
        /// </summary>
        public ContattaAltroCup(VisitaViewModel v, CUP _currentCup, bool _emailChecked, bool _cellulareChecked, string _note, bool _isFromPrenotazione = false)
        {
            InitializeComponent();
            contattaAltroCupVM = new ContattaAltroCupVM();
            Dictionary<string, string> currentBase = HelpManager.GetHeaderDict();
            Dictionary<string, string> currentContenuto = HelpManager.GetHelpDict();
            ((App)App.Current).menuView.MenuHeader.Text = currentBase["ContattaAltroCUP"];
            pageHeader.Text = currentContenuto["selezionaCupDaContattare"];
            currentCup = _currentCup;
            selectedCup = _currentCup;
            emailChecked = _emailChecked;
            cellulareChecked = _cellulareChecked;
            note = _note;
            isFromPrenotazione = _isFromPrenotazione;
            visitaViewModel = v;
            ((App)App.Current).menuView.LoadingOverlay.IsVisible = true;
            cf = AppState.CurrentCF;
            // The stored value is keyed by cf, so each cf has its own authority code.
            var currentUlssCode = Store.GetEncrypted("ULSS", cf);
            if (!String.IsNullOrEmpty(currentUlssCode))
            {
                currentUlss = AziendeULSS.VENETO.Where(x => x.Codice == currentUlssCode).FirstOrDefault();
                foreach (var item in currentUlss.ListaULSS)
                {
                    item.Selezionato = false;
                }
                // All flags are cleared first so that only the office matching currentCup ends up
                // marked.
                contattaAltroCupVM.ListaAziende.SelectMany(s => s.ListaULSS).Where(x => x.Selezionato).ToList().ForEach(c => c.Selezionato = false);
                selectedCup = contattaAltroCupVM.ListaAziende.SelectMany(s => s.ListaULSS).Where(x => x.Codice == currentCup.Codice).FirstOrDefault();
                if (selectedCup != null)
                {
                    selectedCup.Selezionato = true;
                }
            }
            // The pop-up key depends on the source view and, only when isFromPrenotazione is true,
            // on whether the found authority has any offices; the two non-prenotazione branches
            // set the same key.
            if (currentUlss == null || currentUlss.ListaULSS.Count() > 0) {
                if (isFromPrenotazione)
                {
                    ((App)App.Current).menuView.infoPopUp = "ContattaAltroCUPMultiPrenotazione£CambioCUPPrenSinc";
                }
                else
                {
                    ((App)App.Current).menuView.infoPopUp = "ContattaAltroCUP£CambioCUPForm";
                }
            }
            else
            {
                if (isFromPrenotazione)
                {
                    ((App)App.Current).menuView.infoPopUp = "ContattaAltroCUPUnicoPrenotazione£CambioCUPPrenSinc";
                }
                else
                {
                    ((App)App.Current).menuView.infoPopUp = "ContattaAltroCUP£CambioCUPForm";
                }
            }
            ((App)App.Current).menuView.LoadingOverlay.IsVisible = false;
            // Set last, so the bindings see the selection flags already in place.
            this.BindingContext = contattaAltroCupVM;
        }

        public void Cup_Clicked(object sender, EventArgs e)
        {
            // A checked button clears every flag and then marks only the office whose Codice
            // equals the button's CommandParameter.
            if ((sender as ToggleButton).IsChecked)
            {
                foreach (AziendaULSS azienda in contattaAltroCupVM.ListaAziende)
                {
                    foreach (var cup in azienda.ListaULSS)
                    {
                        cup.Selezionato = false;
                    }
                }

                string itemCode = ((sender as ToggleButton).CommandParameter) as string;
                selectedCup = contattaAltroCupVM.ListaAziende.SelectMany(s => s.ListaULSS).Where(x => x.Codice == itemCode).FirstOrDefault();
                if (selectedCup != null)
                {
                    selectedCup.Selezionato = true;
                }
                
                // After the clearing, the count is 1 when the code was found and 0 when it was
                // not; only a count of 1 enables continueCup.
                if (contattaAltroCupVM.ListaAziende.SelectMany(s => s.ListaULSS).Where(x => x.Selezionato).Count() == 1)
                {
                    continueCup.IsEnabled = true;
                }
                else
                {
                    continueCup.IsEnabled = false;
                }
            } else {
                // Clicking an already-selected button does not deselect it: the flag is set back
                // and that office becomes currentCup.
                selectedCup.Selezionato = true;
                currentCup = selectedCup;
            }
        }

        /// <summary>
        /// Returns true only when some office is marked, its Codice equals currentCup's, and
        /// isFromPrenotazione is false; in the prenotazione case it opens ContattaCUP itself and
        /// returns false.
        /// </summary>
        public bool CanSetCUP() {
            // The selections across all authorities in the list are checked here. On both
            // warnings, Ok goes back with the previous office via TornaIndietro.
            if (!contattaAltroCupVM.ListaAziende.SelectMany(s => s.ListaULSS).Where(x => x.Selezionato).Any())
            {
                var SelezionareCUP = HelpManager.GetContentViewFromKey(HelpManager.GetHelpDict()["SelezionareCUP"], TextAlignment.Start);
                ((App)App.Current).menuView.PopUpSingle(SelezionareCUP, () => {
                    TornaIndietro();
                    return false;
                }, () => {
                    return false;
                }, "Attenzione", "Ok", false, true, false, null, false, false, true);
                return false;
            } else { 
                // A mismatch means a different office was picked but never confirmed; currentCup
                // only changes in Cup_Clicked's unchecked branch.
                if (selectedCup.Codice != currentCup.Codice)
                {
                    var CUPNonSalvato = HelpManager.GetContentViewFromKey(HelpManager.GetHelpDict()["CUPNonSalvato"], TextAlignment.Start);
                    ((App)App.Current).menuView.PopUpSingle(CUPNonSalvato, () => {
                        TornaIndietro();
                        return false;
                    }, () => {
                        return false;
                    }, "Attenzione", "Ok", false, true, false, null, false, false, true);
                    return false;
                } else
                {
                    if (isFromPrenotazione)
                    {
                        ((App)App.Current).menuView.BodyAreaContentView.Content = new ContattaCUP(visitaViewModel, selectedCup, false);
                        return false;
                    }
                    else
                    {
                        return true;
                    }

                }
            }
        }

        /// <summary>
        /// Unlike TornaIndietro, this passes selectedCup, so the next view uses the newly chosen
        /// office.
        /// </summary>
        void continueCup_Clicked(Object sender, EventArgs e)
        {
            if (isFromPrenotazione)
            {
                ((App)App.Current).menuView.BodyAreaContentView.Content = new ContattaCUP(visitaViewModel, selectedCup, false);
            }
            else
            {
                ((App)App.Current).menuView.BodyAreaContentView.Content = new RichiediContattoCUP(visitaViewModel, selectedCup, emailChecked, cellulareChecked, note);
            }
        }

        /// <summary>
        /// Goes back with currentCup and the form values received at construction, dropping any
        /// unconfirmed selection.
        /// </summary>
        void TornaIndietro()
        {
            if (isFromPrenotazione)
            {
                ((App)App.Current).menuView.BodyAreaContentView.Content = new ContattaCUP(visitaViewModel, currentCup, false);
            }
            else
            {
                ((App)App.Current).menuView.BodyAreaContentView.Content = new RichiediContattoCUP(visitaViewModel, currentCup, emailChecked, cellulareChecked, note);
            }
        }

        private async void CUPList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The sound effect is awaited before the tap is handled.
            await HelpManager.playEffect(true);
            CUP item = (CUP)e.Item;
            string itemCode = item.Codice;
            // The matching button in the cells of the groups is toggled; its binding flips the
            // tapped item's selection and its Clicked runs Cup_Clicked.
            if (e.GetType() != typeof(ToggleButton))
            {
                var templatedItems = (sender as Xamarin.Forms.ITemplatedItemsView<Xamarin.Forms.Cell>).TemplatedItems;
                // Builds the group indexes 0 to Count - 1 and flattens each group's cells, so
                // buttons in every group are checked.
                foreach (var cell in Enumerable.Range(0, templatedItems.Count).SelectMany(g => templatedItems.GetGroup(g)))
                {
                    // Relies on the cell template's exact nesting: ViewCell, ContentView,
                    // ContentView, FlexLayout, with the button as its first child. Any other
                    // layout throws InvalidCastException here.
                    var toggleButton = ((JalriZa.PCL.ToggleButton)((Xamarin.Forms.FlexLayout)((Xamarin.Forms.ContentView)((Xamarin.Forms.ContentView)((Xamarin.Forms.ViewCell)cell).View).Content).Content).Children[0]);
                    if (toggleButton.CommandParameter.ToString() == itemCode)
                    {
                        toggleButton.Toogle();
                    }
                }
            }
        }
    }
}
