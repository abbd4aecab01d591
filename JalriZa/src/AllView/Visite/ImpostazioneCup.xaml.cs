/*
 * Lets the current user choose one CUP from the grouped ULSS lists and saves the choice,
 * encrypted, under the user's CF. The constructor clears every selection flag and then reselects
 * the stored code if it is still listed. Cup_Clicked and CUPList_ItemTapped move the selection and
 * enable saving. saveCup_Clicked persists the code and then opens the page named by the redirect
 * argument. canOpenSideMenu blocks leaving while nothing is selected or the selection differs from
 * the saved code, using the shared selectedCup and cupCode fields.
 */
using System;
using System.Linq;
using JalriZa.PCL;
using JalriZa.State;
using JalriZa.ViewModels;
using JalriZa.Masterdetail;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView.Visite
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImpostazioneCup : ContentView
    {
        string cf = "";
        /// <summary>
        /// Last code read from or written to the store; canOpenSideMenu compares it with
        /// selectedCup to detect an unsaved change.
        /// </summary>
        string cupCode = "";
        CUP selectedCup;
        AziendaULSS currentUlss;
        ImpostazioneCupVM impostazioneCupVM;
        /// <summary>
        /// Only "ArchivioVisite" and "VisiteEsami" lead anywhere after saving; any other value,
        /// including the empty default, leaves the body content unchanged.
        /// </summary>
        string _redirectPage = "";

        public ImpostazioneCup(string redirectPage = "")
        {
            InitializeComponent();

            var menuHeaderDict = HelpManager.GetHeaderDict();
            var alertDict = HelpManager.GetHelpDict();

            (((App)Application.Current).menuView.LoadingOverlay).IsVisible = true;

            ((App)Application.Current).menuView.isTopLevel(true);
            ((App)Application.Current).menuView.infoPopUp = "ImpostazioneCup";
            ((App)Application.Current).menuView.MenuHeader.Text = menuHeaderDict["ImpostazioneCup"];

            pageHeader.Text = alertDict["selezionaCup"];

            // The principal user gets the second menu level, any other user the first.
            if (AppState.IsUtentePrincipale)
            {
                AppState.MenuManager.Level = Models.MenuLevel.Secondo;
            }
            else
            {
                AppState.MenuManager.Level = Models.MenuLevel.Primo;
            }

            _redirectPage = redirectPage;

            cf = AppState.CurrentCF;

            impostazioneCupVM = new ImpostazioneCupVM();

            // Clears every flag first, so the only entry that can start selected is the stored one
            // restored below.
            impostazioneCupVM.ListaAziende
                .SelectMany(s => s.ListaULSS)
                .Where(x => x.Selezionato == true)
                .ToList()
                .ForEach(c => c.Selezionato = false);

            //CUP
            if (Store.ContainsKey("CUP", cf))
            {
                cupCode = Store.GetEncrypted("CUP", cf);

                // A stored but empty code is treated like no stored code: nothing is selected and
                // saveCup is not enabled here.
                if (!string.IsNullOrEmpty(cupCode))
                {
                    selectedCup = impostazioneCupVM.ListaAziende
                        .SelectMany(s => s.ListaULSS)
                        .Where(x => x.Codice == cupCode)
                        .FirstOrDefault();

                    // If the stored code no longer matches any listed entry, selectedCup stays
                    // null and the save button is not enabled by the constructor.
                    if (selectedCup != null)
                    {
                        selectedCup.Selezionato = true;
                        saveCup.IsEnabled = true;
                    }
                }
            }

            (((App)Application.Current).menuView.LoadingOverlay).IsVisible = false;

            BindingContext = impostazioneCupVM;
        }

        /// <summary>
        /// Evento che si scatena quando viene cliccato sul bottone di un ula
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Cup_Clicked(object sender, EventArgs e)
        {
            // When a button becomes checked, every entry is cleared and only the entry whose
            // Codice equals the button's CommandParameter is selected. Save is enabled only if
            // exactly one entry ends up selected; an unknown code leaves zero selected and
            // disables it.
            if ((sender as PCL.ToggleButton).IsChecked)
            {
                foreach (var azienda in impostazioneCupVM.ListaAziende)
                {
                    foreach (var ulss in azienda.ListaULSS)
                    {
                        ulss.Selezionato = false;
                    }
                }

                var itemCode = (string)(sender as PCL.ToggleButton).CommandParameter;

                selectedCup = impostazioneCupVM.ListaAziende
                    .SelectMany(s => s.ListaULSS)
                    .Where(x => x.Codice == itemCode)
                    .FirstOrDefault();

                if (selectedCup != null)
                {
                    selectedCup.Selezionato = true;
                }

                if (impostazioneCupVM.ListaAziende
                    .SelectMany(s => s.ListaULSS)
                    .Where(x => x.Selezionato == true)
                    .Count() == 1)
                {
                    saveCup.IsEnabled = true;
                }
                else
                {
                    saveCup.IsEnabled = false;
                }
            }
            else
            {
                // Unchecking the active button selects the current entry again, so tapping the
                // chosen CUP cannot leave the list with no selection.
                selectedCup.Selezionato = true;
            }
        }

        private void saveCup_Clicked(object sender, EventArgs e)
        {
            // Updating cupCode after the write keeps canOpenSideMenu from reporting an unsaved
            // change for this code.
            Store.SetEncrypted("CUP", selectedCup.Codice, cf);
            ((App)Application.Current).menuView.OnBoardingShowing = false;

            cupCode = selectedCup.Codice;

            ContentView content = HelpManager.GetContentViewFromKey(HelpManager.GetHelpDict()["OperazioneAvvenutaConSuccesso"], TextAlignment.Start);
            // Flag stored under the current CF alongside the new CUP.
            Store.Set<bool>("NewVisiteEsami", true, AppState.CurrentCF);
            ((App)Application.Current).menuView.PopUpSingle(content, (() =>
            {
                // Both popup buttons lead to the same navigation.
                OpenVisiteEsami();
                return false;
            }), (() =>
            {
                OpenVisiteEsami();
                return false;
            }), "Conferma", "Ok", false, true, false, null, false, false, true);
        }

        public bool canOpenSideMenu()
        {
            string alert = "";
            string helpKey = "";

            // With nothing selected the message asks for a choice. With entry "A" selected while
            // "B" is saved, it asks to save. A non-principal user gets the TUT variant of the
            // alert text.
            if (!impostazioneCupVM.ListaAziende.SelectMany(s => s.ListaULSS).Where(x => x.Selezionato == true).Any())
            {
                helpKey = "SelezionarePreferenzaCUP";

                if (AppState.IsUtentePrincipale)
                {
                    alert = "Conferma MancataSelezione in CambioCUP";
                }
                else
                {
                    alert = "Conferma MancataSelezione in CambioCUP TUT";
                }
            }
            else
            {
                if (selectedCup != null && (selectedCup.Codice != cupCode))
                {
                    helpKey = "SalvaPreferenzaCUP";

                    if (AppState.IsUtentePrincipale)
                    {
                        alert = "Conferma MancatoSalvaSelezione in CambioCUP";
                    }
                    else
                    {
                        alert = "Conferma MancatoSalvaSelezione in CambioCUP TUT";
                    }
                }
            }

            // An alert shows a warning popup and returns false to keep the user on this view. No
            // alert means the selection matches the saved code, so the side menu may open.
            if (alert != "")
            {
                ContentView content = HelpManager.GetContentViewFromKey(HelpManager.GetHelpDict()[helpKey], TextAlignment.Start);

                ((App)Application.Current).menuView.PopUpSingle(content, (() =>
                {
                    return false;
                }), (() =>
                {
                    return false;
                }), "Attenzione", "Ok", false, true, false, null, false, false, true);
                return false;
            }

            return true;
        }

        private void OpenVisiteEsami()
        {
            if (_redirectPage == "ArchivioVisite")
            {
                ((App)Application.Current).menuView.BodyAreaContentView.Content = new ArchivioVisiteView(null);
            }
            else if (_redirectPage == "VisiteEsami")
            {
                ((App)Application.Current).menuView.BodyAreaContentView.Content = new VisiteView();
            }
        }

        private async void CUPList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            await HelpManager.playEffect(true);
            // This local shadows the cupCode field, which keeps the saved value.
            var cupCode = ((CUP)e.Item).Codice;
            // The matching button in the cells of the groups is toggled; its binding flips the
            // tapped item's selection and its Clicked runs Cup_Clicked.
            if (e.GetType() != typeof(PCL.ToggleButton))
            {
                ITemplatedItemsList<Cell> templatedItems = ((ListView)sender).TemplatedItems;
                // Visits every cell of every group and toggles each button whose CommandParameter
                // matches the tapped code. The casts require each cell to be a ViewCell holding
                // nested ContentViews around a FlexLayout whose first child is the ToggleButton;
                // any other layout throws.
                foreach (var cell in Enumerable.Range(0, templatedItems.Count).SelectMany(g => templatedItems.GetGroup(g)))
                {
                    var t = (PCL.ToggleButton)((FlexLayout)((ContentView)(((ContentView)((ViewCell)cell).View).Content)).Content).Children[0];
                    if (t.CommandParameter.ToString() == cupCode)
                    {
                        t.Toogle();
                    }
                }
            }
        }
    }
}
