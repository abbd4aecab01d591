/*
 * Holds the visibility state of each side-menu item as a MenuVisibility value, raising
 * PropertyChanged on every assignment so bound views refresh. handleVisibilities reads the shared
 * State.AppState and, on every branch, assigns all eighteen items in one pass. It branches first
 * on whether the main user is active, then on the Servito flag, then on consent C1, the SPID/CIE
 * login flags and the booking flags. AppState must already be filled when it is called, and each
 * call overwrites every item, so calling it again after a state change fully refreshes the menu.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using Xamarin.Forms;

namespace JalriZa.Models
{
    /// <summary>
    /// Bindable model for the menu; Level is a plain auto-property and does not raise
    /// PropertyChanged.
    /// </summary>
    public class Menu : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Backing fields, one per menu item; each stays at default(MenuVisibility) until a setter
        /// or handleVisibilities assigns it.
        /// </summary>
        MenuVisibility _leMieRicette;
        MenuVisibility _ilMioProfilo;
        MenuVisibility _ilMioMedico;
        MenuVisibility _guida;
        MenuVisibility _esci;
        MenuVisibility _link;
        MenuVisibility _datiContatto;
        MenuVisibility _cambioPw;
        MenuVisibility _profiliCollegati;
        MenuVisibility _gestioneConsensi;
        MenuVisibility _gestioneConsensiTutelato;
        MenuVisibility _impostazioneCup;
        MenuVisibility _impostazioneCupTut;
        MenuVisibility _riepilogoRicette;
        MenuVisibility _iMieiFarmaci;
        MenuVisibility _visiteEdEsami;
        MenuVisibility _archivioRicette;
        MenuVisibility _iMieiCertificati;

        /// <summary>
        /// Every setter below follows this pattern: store, then notify with nameof so the event
        /// name always matches the property. There is no equality check, so assigning the same
        /// value still raises the event, and one handleVisibilities call raises eighteen
        /// notifications.
        /// </summary>
        public MenuVisibility IlMioProfilo { get { return _ilMioProfilo; } set { _ilMioProfilo = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IlMioProfilo))); } }

        public MenuVisibility Guida { set { _guida = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Guida))); } get { return _guida; } }

        public MenuVisibility Esci { set { _esci = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Esci))); } get { return _esci; } }

        public MenuVisibility Link { set { _link = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Link))); } get { return _link; } }

        public MenuVisibility LeMieRicette { set { _leMieRicette = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LeMieRicette))); } get { return _leMieRicette; } }

        public MenuVisibility GestioneConsensi { set { _gestioneConsensi = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(GestioneConsensi))); } get { return _gestioneConsensi; } }

        public MenuVisibility GestioneConsensiTutelato { set { _gestioneConsensiTutelato = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(GestioneConsensiTutelato))); } get { return _gestioneConsensiTutelato; } }

        public MenuVisibility DatiContatto { set { _datiContatto = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DatiContatto))); } get { return _datiContatto; } }

        public MenuVisibility CambioPw { set { _cambioPw = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CambioPw))); } get { return _cambioPw; } }

        public MenuVisibility IlMioMedico { set { _ilMioMedico = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IlMioMedico))); } get { return _ilMioMedico; } }

        public MenuVisibility ProfiliCollegati { set { _profiliCollegati = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ProfiliCollegati))); } get { return _profiliCollegati; } }

        public MenuVisibility ImpostazioneCup { set { _impostazioneCup = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ImpostazioneCup))); } get { return _impostazioneCup; } }
        public MenuVisibility ImpostazioneCupTut { set { _impostazioneCupTut = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ImpostazioneCupTut))); } get { return _impostazioneCupTut; } }

        public MenuVisibility RiepilogoRicette { set { _riepilogoRicette = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RiepilogoRicette))); } get { return _riepilogoRicette; } }

        public MenuVisibility IMieiFarmaci { set { _iMieiFarmaci = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IMieiFarmaci))); } get { return _iMieiFarmaci; } }

        public MenuVisibility VisiteEdEsami { set { _visiteEdEsami = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VisiteEdEsami))); } get { return _visiteEdEsami; } }
        public MenuVisibility ArchivioRicette { set { _archivioRicette = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ArchivioRicette))); } get { return _archivioRicette; } }

        public MenuVisibility IMieiCertificati { set { _iMieiCertificati = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IMieiCertificati))); } get { return _iMieiCertificati; } }


        /// <summary>
        /// Chooses each item's state from AppState: Visibile shows it, Disabilitato keeps it in the
        /// menu tied to consent C1, and Nascosto is used where an item does not apply to the
        /// current profile.
        /// </summary>
        public void handleVisibilities()
        {

            // The main-user branch handles the account holder's own menu; the else branch handles
            // a profile that is not the main user and hides the account items.
            if (State.AppState.IsUtentePrincipale)
            {
                // With Servito set, health items depend on consent C1. For example, with C1 false
                // and FromSpid true, LeMieRicette becomes Disabilitato, IMieiCertificati Visibile,
                // and DatiContatto and CambioPw Nascosto.
                if (State.AppState.Servito)
                {
                    GestioneConsensi = MenuVisibility.Visibile;
                    LeMieRicette = State.AppState.Consensi.C1 ? MenuVisibility.Visibile : MenuVisibility.Disabilitato;
                    IlMioMedico = State.AppState.Consensi.C1 ? MenuVisibility.Visibile : MenuVisibility.Disabilitato;
                    // Certificates appear only after a SPID or CIE login, while contact data and
                    // password change (next two lines) use the opposite test.
                    IMieiCertificati = State.AppState.FromSpid || State.AppState.FromCie ? MenuVisibility.Visibile : MenuVisibility.Nascosto;
                    DatiContatto = State.AppState.FromSpid || State.AppState.FromCie ? MenuVisibility.Nascosto : MenuVisibility.Visibile;
                    CambioPw = State.AppState.FromSpid || State.AppState.FromCie ? MenuVisibility.Nascosto : MenuVisibility.Visibile;
                    // Requires both the Tutore flag and at least one entry in Tutelati; the &&
                    // means Tutelati.Count is read only when Tutore is true.
                    ProfiliCollegati = State.AppState.Tutore && State.AppState.Tutelati.Count > 0 ? MenuVisibility.Visibile : MenuVisibility.Nascosto;
                    // Booking settings need both consent C1 and the PrenotazioneVisite flag;
                    // without either, the item is hidden rather than disabled.
                    ImpostazioneCup = State.AppState.Consensi.C1 && State.AppState.PrenotazioneVisite ? MenuVisibility.Visibile : MenuVisibility.Nascosto;
                    RiepilogoRicette = State.AppState.Consensi.C1 ? MenuVisibility.Visibile : MenuVisibility.Disabilitato;
                    IMieiFarmaci = State.AppState.Consensi.C1 ? MenuVisibility.Visibile : MenuVisibility.Disabilitato;
                    VisiteEdEsami = State.AppState.Consensi.C1 ? MenuVisibility.Visibile : MenuVisibility.Disabilitato;
                    ArchivioRicette = State.AppState.Consensi.C1 ? MenuVisibility.Visibile : MenuVisibility.Disabilitato;
                }
                else
                {

                    // Without Servito, every health item is hidden outright, whatever the
                    // consents.
                    LeMieRicette = MenuVisibility.Nascosto;
                    IlMioMedico = MenuVisibility.Nascosto;
                    IMieiCertificati = State.AppState.FromSpid || State.AppState.FromCie ? MenuVisibility.Visibile : MenuVisibility.Nascosto;
                    GestioneConsensi = MenuVisibility.Nascosto;
                    DatiContatto = State.AppState.FromSpid || State.AppState.FromCie ? MenuVisibility.Nascosto : MenuVisibility.Visibile;
                    CambioPw = State.AppState.FromSpid || State.AppState.FromCie ? MenuVisibility.Nascosto : MenuVisibility.Visibile;
                    // Here linked profiles are shown unconditionally, unlike the Servito case,
                    // which checks Tutore and Tutelati.
                    ProfiliCollegati = MenuVisibility.Visibile;
                    ImpostazioneCup = MenuVisibility.Nascosto;
                    RiepilogoRicette = MenuVisibility.Nascosto;
                    IMieiFarmaci = MenuVisibility.Nascosto;
                    VisiteEdEsami = MenuVisibility.Nascosto;
                    ArchivioRicette = MenuVisibility.Nascosto;
                }
                // These four account items are visible for the main user whether or not Servito is
                // set.
                IlMioProfilo = MenuVisibility.Visibile;
                Guida = MenuVisibility.Visibile;
                Esci = MenuVisibility.Visibile;
                Link = MenuVisibility.Visibile;

                // The guarded-person variants are always hidden while the main user is active.
                GestioneConsensiTutelato = MenuVisibility.Nascosto;
                ImpostazioneCupTut = MenuVisibility.Nascosto;
            }
            else
            {
                // Health items are shown without checking C1, and every account item is hidden.
                LeMieRicette = MenuVisibility.Visibile;
                IlMioMedico = MenuVisibility.Visibile;
                // The SPID/CIE rule for certificates is the same as for the main user.
                IMieiCertificati = State.AppState.FromSpid || State.AppState.FromCie ? MenuVisibility.Visibile : MenuVisibility.Nascosto;
                GestioneConsensi = MenuVisibility.Nascosto;
                DatiContatto = MenuVisibility.Nascosto;
                CambioPw = MenuVisibility.Nascosto;
                ProfiliCollegati = MenuVisibility.Nascosto;
                IlMioProfilo = MenuVisibility.Nascosto;
                Guida = MenuVisibility.Nascosto;
                Esci = MenuVisibility.Nascosto;
                Link = MenuVisibility.Nascosto;
                GestioneConsensiTutelato = MenuVisibility.Visibile;
                ImpostazioneCup = MenuVisibility.Nascosto;
                // Uses the separate TutelatoPrenotazioneVisite flag, not PrenotazioneVisite, while
                // ImpostazioneCup stays hidden on this branch.
                ImpostazioneCupTut = State.AppState.TutelatoPrenotazioneVisite ? MenuVisibility.Visibile : MenuVisibility.Nascosto;
                RiepilogoRicette = MenuVisibility.Visibile;
                IMieiFarmaci = MenuVisibility.Visibile;
                VisiteEdEsami = MenuVisibility.Visibile;
                ArchivioRicette = MenuVisibility.Visibile;
            }
        }

        /// <summary>
        /// Menu level, set and read by callers; handleVisibilities neither reads nor changes it.
        /// </summary>
        public MenuLevel Level { get; set; }
    }
}
