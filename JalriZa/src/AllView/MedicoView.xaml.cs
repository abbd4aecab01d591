/*
 * Shows the doctor linked to the current user and lets the user keep that doctor's email and
 * mobile number on the device. Set reads a CRM code from the encrypted store and asks the backend
 * for the doctor. It writes the name, adds one block per practice address, and calls Refresh.
 * Refresh loads any saved contacts into the shared doctor record and the two entries. When an
 * entry loses focus with changed text, the text is validated and, after a confirmation popup, the
 * whole record is saved encrypted as JSON.
 */
using System;

using Xamarin.Forms;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Refractored.XamForms.PullToRefresh;
using JalriZa.BusinessObjects;
using Newtonsoft.Json.Linq;
using JalriZa.PCL;
using System.Globalization;
using JalriZa.State;
using System.Text.RegularExpressions;
using JalriZa.Masterdetail;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MedicoView : ContentView, IConfigurationSerializer {
        /// <summary>
        /// Contact record that the entries edit. It stays null until Refresh assigns it, so the
        /// unfocus handlers skip validation before then.
        /// </summary>
        Persona doctor;
        public bool noData;
        /// <summary>
        /// Name and surname from the backend, used to fill the record's Nome and Cognome whenever
        /// those are blank.
        /// </summary>
        string doctorName = "";
        string doctorSurname = "";
        /// <summary>
        /// Set fills this; appended to LoginCF it forms the store key for the contacts, so saved
        /// contacts are kept apart per login and per doctor.
        /// </summary>
        string medicoCRM = "";
        private Dictionary<string, string> headers = HelpManager.GetHeaderDict();
        private Dictionary<string, string> helps = HelpManager.GetHelpDict();

        public MedicoView() {
            InitializeComponent();
            (Application.Current as App).menuView.infoPopUp = "MedicoView";
            (App.Current as App).menuView.MenuHeader.Text = headers["Medico"];
            AppState.MenuManager.Level = Models.MenuLevel.Primo;
            // Set is not awaited, so the constructor carries on while the backend call is pending.
            Set();
            // Callers can await this task to know when the one-time help has been handled.
            this.Initialization = InitializeAsync();
            AttachEvent();
        }

        public Task Initialization { get; private set; }

        private async Task InitializeAsync() {
              // The help flag is stored per login. It is shown only when the flag is missing or
              // false, then set to true.
              if (!Store.ContainsKey("MedicoHelpShown", AppState.LoginCF) ||
                !Store.Get<bool>("MedicoHelpShown", AppState.LoginCF)) {
                await HelpManager.ShowAlert("Medico", "Info");
                Store.Set<bool>("MedicoHelpShown", true, AppState.LoginCF);
            }
        }

        /// <summary>
        /// Each entry has an edit label and a save label: tapping edit focuses the entry, tapping
        /// save unfocuses it.
        /// </summary>
        private void AttachEvent() {
            TapGestureRecognizer saveEmailTap = new TapGestureRecognizer();
            saveEmailTap.Tapped += delegate {
                entryEmail.Unfocus();
            };
            GestureManager.AddGesture(saveEmail, saveEmailTap);
            TapGestureRecognizer editEmailTap = new TapGestureRecognizer();
            editEmailTap.Tapped += delegate {
                entryEmail.Focus();
            };
            GestureManager.AddGesture(editEmail, editEmailTap);
            // While one entry is focused the other is disabled, so only one field is edited at a
            // time.
            entryEmail.Focused += delegate {
                SwitchStackVisibility(editEmail, saveEmail);
                entryCell.IsEnabled = false;
            };
            entryEmail.Unfocused += delegate {
                // An exception raised in here is caught and dropped.
                try {
                    // doctor is null until Refresh has run; Refresh creates it empty when no
                    // contacts are stored, so a first value can be checked and saved. The check
                    // runs only when the text differs from the stored value.
                    if (doctor != null && entryEmail.Text != doctor.Email) {
                        this.CheckEmail();
                    }
                    SwitchStackVisibility(editEmail, saveEmail);
                    entryCell.IsEnabled = true;
                }
                catch (Exception) {
                }
            };

            TapGestureRecognizer saveCellTap = new TapGestureRecognizer();
            saveCellTap.Tapped += delegate {
                entryCell.Unfocus();
            };
            GestureManager.AddGesture(saveCell, saveCellTap);
            TapGestureRecognizer editCellTap = new TapGestureRecognizer();
            editCellTap.Tapped += delegate {
                entryCell.Focus();
            };
            GestureManager.AddGesture(editCell, editCellTap);
            entryCell.Focused += delegate {
                entryEmail.IsEnabled = false;
                SwitchStackVisibility(editCell, saveCell);
            };
            entryCell.Unfocused += delegate {
                try {
                    if (doctor != null && entryCell.Text != doctor.Cellulare) {
                        this.CheckCell();
                    }
                    SwitchStackVisibility(editCell, saveCell);
                    entryEmail.IsEnabled = true;
                }
                catch (Exception) {
                }
            };


        }
       
        /// <summary>
        /// An invalid address raises an alert and puts back the stored value. A valid one opens a
        /// popup whose confirm action saves it and whose cancel action restores the stored value.
        /// </summary>
        private async void CheckEmail() {
            // controllo validita
            if (!IsValidEmail(entryEmail.Text)) {
                await HelpManager.ShowAlert("MailSbagliata","Attenzione");
                entryEmail.Text = doctor.Email;
                return;
            }
            // apro popup
            (Application.Current as App).menuView.PopUpSingle(
                new ContentView(),
                () => { SaveEmailToStore(); return false; },
                () => { entryEmail.Text = doctor.Email; return false; },
                helps["InserimentoEmail"],
                "salva", false, true, false, null, false, false, true);
        }

        /// <summary>
        /// The record is written whole, so saving the email also rewrites the stored mobile number
        /// it already holds.
        /// </summary>
        private void SaveEmailToStore() {
            string email = entryEmail.Text;
            doctor.Email = email;
            if (string.IsNullOrEmpty(doctor.Nome)) {
                doctor.Nome = doctorName;
            }
            if (string.IsNullOrEmpty(doctor.Cognome)) {
                doctor.Cognome = doctorSurname;
            }
            Store.SetEncrypted("medicoContatti", JsonConvert.SerializeObject(doctor), AppState.LoginCF + medicoCRM);
        }

        private async void CheckCell() {
            // controllo validita
            if (!IsValidTel(entryCell.Text)) {
                await HelpManager.ShowAlert("TelefonoSbagliato", "Attenzione");
                entryCell.Text = doctor.Cellulare;
                return;
            }

            (Application.Current as App).menuView.PopUpSingle(
                new ContentView(),
                () => { SaveCellToStore(); return false; },
                () => { entryCell.Text = doctor.Cellulare; return false; },
                helps["Inserimentotelefono"],
                "salva", false, true, false, null, false, false, true);

        }

        /// <summary>
        /// Same save path as the email, under the same key.
        /// </summary>
        private async void SaveCellToStore() {
            string cell = entryCell.Text;
            // Spaces are stripped only in the stored copy, e.g. "333 123 4567" is stored as
            // "3331234567", while the entry keeps the typed text.
            doctor.Cellulare = cell.Replace(" ", "");

            if (string.IsNullOrEmpty(doctor.Nome)) {
                doctor.Nome = doctorName;
            }
            if (string.IsNullOrEmpty(doctor.Cognome)) {
                doctor.Cognome = doctorSurname;
            }
            Store.SetEncrypted("medicoContatti", JsonConvert.SerializeObject(doctor), AppState.LoginCF + medicoCRM);
        }
        /// <summary>
        /// Flips both labels, so it relies on exactly one of the pair being visible before each
        /// call.
        /// </summary>
        private void SwitchStackVisibility(CustomLabel v1, CustomLabel v2) {
            v1.IsVisible = !v1.IsVisible;
            v2.IsVisible = !v2.IsVisible;
        }


        public async void Set() {
            // The CRM code is read under CurrentCF, while the contacts key uses LoginCF.
            medicoCRM = Store.GetEncrypted("medicoCRM", AppState.CurrentCF);
            JObject response = await BackendManager.RVE15_PhysicianSearchCRM(medicoCRM, AppState.CurrentCF, false);
            // Only the first element of "dati" is used; with no response or an empty array the
            // body is hidden and noData is set.
            if (response != null && response["dati"] != null && response["dati"].Count() > 0) {
                BodyArea.IsVisible = true;
                doctorName = (string)response["dati"][0]["nm"];
                doctorSurname = (string)response["dati"][0]["cn"];
                // Both parts are lower-cased and then title-cased, e.g. "MARIO" and "ROSSI" give
                // "Mario Rossi".
                this.Medico = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(doctorName.ToLower() + " " + doctorSurname.ToLower());
                int count = 1;
                // Addresses are numbered from 1 in the order of the "amb" array.
                foreach (JToken adress in response["dati"][0]["amb"]) {
                    SetStudio(adress, count);
                    count++;
                }
                Refresh();
            }
            else {
                BodyArea.IsVisible = false;
                noData = true;
                await HelpManager.ShowAlert("No medico", "Info");
            }

        }
        public async Task Refresh() {
            // With no stored contacts, the entries keep their empty text and the record starts empty.
            if (Store.ContainsKey("medicoContatti", AppState.LoginCF + medicoCRM)) {
                doctor = JsonConvert.DeserializeObject<Persona>(Store.GetEncrypted("medicoContatti", AppState.LoginCF + medicoCRM));
                if (string.IsNullOrEmpty(doctor.Nome)) {
                    doctor.Nome = doctorName;
                }
                if (string.IsNullOrEmpty(doctor.Cognome)) {
                    doctor.Cognome = doctorSurname;
                }
                // Entries are overwritten only with non-empty stored values.
                if (!string.IsNullOrEmpty(doctor.Cellulare)) {
                    entryCell.Text = doctor.Cellulare;
                }
                if (!string.IsNullOrEmpty(doctor.Email)) {
                    entryEmail.Text = doctor.Email;
                }
            }
            else {
                doctor = new Persona();
            }
        }
        /// <summary>
        /// Each address block is preceded by a 4-unit black separator line.
        /// </summary>
        public void SetStudio(JToken studio, int idx) {
            StudioMedico studioMed = new StudioMedico(studio, idx);
            BoxView line = new BoxView { BackgroundColor = StaticVariables.BLACK, HeightRequest = 4 };
            studioLayout.Children.Add(line);
            studioLayout.Children.Add(studioMed);
        }
        /// <summary>
        /// Reads and writes the text of the label that shows the doctor's name.
        /// </summary>
        public string Medico {
            set {
                medico.Text = value;
            }
            get {
                return medico.Text;
            }
        }

        public static bool IsValidEmail(string email) {
            email = (email ?? "").Trim();
            Regex regex = new Regex(@"^([0-9a-zA-Z]([-\.\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,63})$");
            if (String.IsNullOrEmpty(email))
                return true;
            else
                return regex.IsMatch(email);
        }

        /// <summary>
        /// Whitespace and invisible format characters are removed first, and empty input counts as
        /// valid. An optional 0039, +39 or +0039 prefix may come first, then 9 or 10 digits. For
        /// example, "+39 333 1234567" becomes "+393331234567" and matches, while an 8-digit number
        /// fails.
        /// </summary>
        public static bool IsValidTel(string tel) {
            tel = (tel ?? "").Trim();
            tel = Regex.Replace(tel, @"\s", "");
            tel = Regex.Replace(tel, @"\p{Cf}", "");
            Regex regex = new Regex(@"^((00|\+)39|(\+00)39)?(([0-9]{3}[0-9]{7})|([0-9]{4}[0-9]{5,6}))$");
            if (String.IsNullOrEmpty(tel))
                return true;
            else
                return regex.IsMatch(tel);
        }

        /// <summary>
        /// No configuration values are produced for this view.
        /// </summary>
        public List<string> GetConfiguration() {
            return new List<string>() {
            };
        }

        /// <summary>
        /// The argument is ignored; the only effect is marking the menu as top level.
        /// </summary>
        public async void SetConfiguration(List<string> configuration) {
            (Application.Current as App).menuView.isTopLevel(true);
        }

        /// <summary>
        /// No work is done on a background refresh.
        /// </summary>
        public async void BackgroundRefresh() {
        }

        /// <summary>
        /// The status is ignored.
        /// </summary>
        public void SetRefreshStatuTo(bool status) {
        }
       
    }



}
