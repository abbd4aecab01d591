/*
 * A Xamarin.Forms view where the user asks a CUP to contact them, choosing e-mail or mobile and
 * adding a note. The constructor stores the choices passed back from neighbouring screens and
 * wires the tap gestures. Refresh then resolves the CUP: a passed-in one takes precedence over the
 * code stored encrypted under the current CF. It also shows the stored contact data and restores
 * any earlier choice. Continue and ContactAnotherCup pass the resolved cup, both toggle states and
 * the note text to the next view, so these values survive a round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using JalriZa.Masterdetail;
using JalriZa.State;
using JalriZa.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView.Visite
{
    public partial class RichiediContattoCUP : ContentView
    {
        string cf;
        AziendaULSS currentUlss;
        CUP cup;
        CUP selectedCup = null;
        VisitaViewModel visitaViewModel;
        bool emailChecked = false;
        bool cellulareChecked = false;
        string note = "";
        readonly bool isFromPrenotazione = false;
        readonly bool isFromVisiteEdEsami = false;
        /// <summary>
        /// Not used by this view itself; it is only forwarded to ContattaAltroCup.
        /// </summary>
        readonly bool callRVE27Again= false;

        /// <summary>
        /// _pageFrom is compared exactly with "Prenotazione" and "VisiteEdEsami"; any other value,
        /// including the empty default, leaves both origin flags false.
        /// </summary>
        public RichiediContattoCUP(VisitaViewModel v, CUP _selectedCup = null, bool _emailChecked = false, bool _cellulareChecked = false, string _note = "", string _pageFrom = "", bool _callRVE7Again=false)
        {
            InitializeComponent();

            ((App)App.Current).menuView.isTopLevel(false);
            // The indexer throws KeyNotFoundException if the header dictionary lacks
            // "ContattaIlCup".
            Dictionary<string, string> headerDictionary = HelpManager.GetHeaderDict();
            ((App)Application.Current).menuView.MenuHeader.Text = headerDictionary["ContattaIlCup"];

            visitaViewModel = v;
            selectedCup = _selectedCup;
            emailChecked = _emailChecked;
            cellulareChecked = _cellulareChecked;
            callRVE27Again = _callRVE7Again;
            note = _note;
            isFromPrenotazione = _pageFrom == "Prenotazione";
            isFromVisiteEdEsami = _pageFrom == "VisiteEdEsami";

            AttachEvents();

            Refresh();

            cf = AppState.CurrentCF;

            // A passed-in CUP overrides the ULSS that Refresh derived from the stored code, so the
            // label names the ULSS that owns the chosen CUP.
            if (_selectedCup != null)
            {
                currentUlss = AziendeULSS.VENETO.Where(x => x.ListaULSS.Any(y => y.Codice == _selectedCup.Codice)).FirstOrDefault();
                UlssName.Text = currentUlss.Descrizione;
            }
            else
            {
                // With no stored CUP code, UlssName keeps its previous text.
                var currentCupCode = Store.GetEncrypted("CUP", cf);
                if (!string.IsNullOrEmpty(currentCupCode))
                {
                    currentUlss = AziendeULSS.VENETO.Where(x => x.ListaULSS.Any(y => y.Codice == currentCupCode)).FirstOrDefault();
                    UlssName.Text = currentUlss?.Descrizione;
                }
            }

            // Each label is given an identical accessibility name so screen readers announce the
            // same text.
            this.lblCupImpostato.Text = "puoi inviare una richiesta al CUP per essere ricontattato";
            AutomationProperties.SetName(this.lblCupImpostato, "puoi inviare una richiesta al CUP per essere ricontattato");
            this.lblNoteCUP.Text = "inserisci eventuali note per il CUP";
            AutomationProperties.SetName(this.lblNoteCUP, "inserisci eventuali note per il CUP");
            this.lblMetodoContatto.Text = $"come vuoi essere contattato?";
            AutomationProperties.SetName(this.lblMetodoContatto, $"come vuoi essere contattato?");
            this.lblEmailToggle.Text = "e-mail";
            this.lblCellulareToggle.Text = "cellulare";
            this.lblDatiContatto.Text = "dati di contatto:";
            AutomationProperties.SetName(this.lblDatiContatto, "dati di contatto:");
            this.btnContinua.Text = "Continua";

        }

        /// <summary>
        /// Taps anywhere on a radio container go to the matching toggle handler, not only taps on
        /// the toggle itself.
        /// </summary>
        public void AttachEvents()
        {
            var gestureRecognizerEmail = new TapGestureRecognizer();
            gestureRecognizerEmail.Tapped += (s, e) => ToggleButtonEmail_Clicked(s,e);
            GestureManager.AddGesture(radioContainerEmail, gestureRecognizerEmail);

            var gestureRecognizerCellulare = new TapGestureRecognizer();
            gestureRecognizerCellulare.Tapped += (s, e) => ToggleButtonCellulare_Clicked(s,e);
            GestureManager.AddGesture(radioContainerCellulare, gestureRecognizerCellulare);

        }

        /// <summary>
        /// Choosing e-mail clears the mobile toggle, so at most one method is selected through
        /// taps; picking either enables Continue.
        /// </summary>
        public void ToggleButtonEmail_Clicked(object sender, EventArgs e)
        {
            TB_Cellulare.IsChecked = false;
            TB_Email.IsChecked = true;
            btnContinua.IsEnabled = true;
        }

        public void ToggleButtonCellulare_Clicked(object sender, EventArgs e)
        {
            TB_Email.IsChecked = false;
            TB_Cellulare.IsChecked = true;
            btnContinua.IsEnabled = true;
        }

        /// <summary>
        /// History is recorded before the body content is swapped for the summary view. That view
        /// receives the cup resolved in Refresh rather than selectedCup.
        /// </summary>
        public async Task Continue(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);
            HistoryManager.Push();

            ((App)Application.Current).menuView.BodyAreaContentView.Content = new RichiediContattoCUPRiepilogo(visitaViewModel, cup, TB_Email.IsChecked, TB_Cellulare.IsChecked, Note.Text);
        }

        /// <summary>
        /// Unlike Continue, this does not push history; it forwards the current choices so the
        /// other screen can hand them back.
        /// </summary>
        async Task ContactAnotherCup(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);
            ((App)Application.Current).menuView.BodyAreaContentView.Content = new ContattaAltroCup(visitaViewModel, cup, TB_Email.IsChecked, TB_Cellulare.IsChecked, Note.Text, callRVE27Again);
        }

        /// <summary>
        /// The CF is reread on every call, so the data shown follows the current user.
        /// </summary>
        public void Refresh()
        {
            cf = AppState.CurrentCF;
            var cupCode = Store.GetEncrypted("CUP", cf);
            var ulss = Store.GetEncrypted("ULSS", cf);

            currentUlss = AziendeULSS.VENETO.Where(x => x.ListaULSS.Any(y => y.Codice == cupCode)).FirstOrDefault();


            if (selectedCup != null)
            {
                cup = selectedCup;
            }
            else
            {

                // All ULSS lists are flattened and the CUP is matched by code; with no match, cup
                // is null and lblCUP gets null text.
                cup = AziendeULSS.VENETO.SelectMany(s => s.ListaULSS).Where(x => x.Codice == cupCode).FirstOrDefault();
            }
            // The select button is shown only when the stored ULSS code belongs to an entry whose
            // ListaULSS holds more than one CUP. For example, an ULSS with three CUPs shows it and
            // one with a single CUP hides it; the info popup key switches between the Multi and
            // Unico variants to match.
            if (!string.IsNullOrEmpty(ulss) && AziendeULSS.VENETO.Where(x => x.ListaULSS.Count() > 1).Select(x => x.Codice).Contains(ulss))
            {
                btnSelectCup.IsVisible = true;
                ((App)App.Current).menuView.infoPopUp = "ContattaIlCupMulti£RichiestaContatto";
            }
            else
            {
                btnSelectCup.IsVisible = false;
                ((App)App.Current).menuView.infoPopUp = "ContattaIlCupUnico£RichiestaContatto";
            }

            lblCUP.Text = cup?.Descrizione;
            AutomationProperties.SetName(this.lblCUP, $"{cup?.Descrizione}");

            // A missing key gives an empty string, so the label reads "e-mail: ".
            var email = Store.ContainsKey("mailuser", cf) ? Store.GetEncrypted("mailuser", cf) : "";
            var cell = Store.ContainsKey("celuser", cf) ? Store.GetEncrypted("celuser", cf) : "";

            lblEmail.Text = $"e-mail: {email}";
            AutomationProperties.SetName(this.lblEmail, $"e-mail: {email}");
            lblCellulare.Text = $"cellulare: {cell}";
            AutomationProperties.SetName(this.lblCellulare, $"cellulare: {cell}");

            // If both flags are true, e-mail wins; if neither is set, no toggle is checked and
            // Continue keeps its initial enabled state.
            if (emailChecked)
            {
                TB_Email.IsChecked = true;
                btnContinua.IsEnabled = true;
            }
            else if (cellulareChecked)
            {
                TB_Cellulare.IsChecked = true;
                btnContinua.IsEnabled = true;
            }

            Note.Text = note;
        }
        public bool IsFromPrenotazione
        {
            get
            {
                return isFromPrenotazione;
            }
        }

        public bool IsFromVisiteEdEsami
        {
            get
            {
                return isFromVisiteEdEsami;
            }
        }

        public VisitaViewModel GetCurrentPrescrizioneVisita()
        {
            return visitaViewModel;
        }


    }
}
