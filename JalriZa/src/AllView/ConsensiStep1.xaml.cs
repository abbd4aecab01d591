/*
 * Consent step one: a view where the user either grants consent C1, which moves on to the second
 * step, or denies it through a confirmation popup. Denial has two paths. For the main user, C1 is
 * sent to the backend and the view moves to GestioneConsensi. For any other profile, a second
 * confirmation leads to DenyConsentTutelato, which deletes that profile's saved data and returns
 * to the main user once the backend accepts. Both paths share the global AppState consent flags,
 * the history and the single menuView that hosts the content and popups.
 */
using JalriZa.Masterdetail;
using JalriZa.PCL;
using JalriZa.State;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace JalriZa.AllView
{
    public partial class ConsensiStep1 : ContentView, IConfigurationSerializer
    {
        /// <summary>
        /// Static so that the static DenyConsent can start it from its confirmation button; the
        /// returned task is not awaited there.
        /// </summary>
        private static Func<Task> BtnNegoConsensoTutelatoClicked = async () => { await DenyConsentTutelato(); };
        private Dictionary<string, string> helps = HelpManager.GetHelpDict();
        /// <summary>
        /// Started by the first button of the popup that Deny opens; the popup callback does not
        /// await it, so the callback returns before the backend call ends.
        /// </summary>
        Func<Task> BtnNegoConsensoClicked = async () =>
            {
                await DenyConsent();
            };

        public ConsensiStep1()
        {

            // The menu info key and header are set after the XAML loads; the indexer throws
            // KeyNotFoundException if the header dictionary has no "Consensi" entry.
            InitializeComponent();

            Dictionary<string, string> headers = HelpManager.GetHeaderDict();

            ((App)Application.Current).menuView.infoPopUp = "ConsensiStep1";
            ((Label)((App)Application.Current).menuView.MenuHeader).Text = headers["Consensi"];
        }

        /// <summary>
        /// Grants C1 and clears history before navigating, so going back cannot return to this
        /// step.
        /// </summary>
        private void Release(object sender, System.EventArgs e)
        {
            AppState.Consensi.C1 = true;
            HistoryManager.Clear();

            ((App)Application.Current).menuView.BodyAreaContentView.Content = new ConsensiStep2();
        }

        private void Deny(object sender, System.EventArgs e)
        {
            // Bold title label; the help text below it comes from the "RevocoConsenso" help entry.
            CustomLabel label = new CustomLabel
            {
                Text = "Consenso all'Alimentazione del Fascicolo Sanitario Elettronico",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 10, 10, 20),
                TextColor = StaticVariables.BLACK,
                FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                FontSize = (double)((App)Application.Current).Resources["fontM"],
                FontAttributes = FontAttributes.Bold,
            };

            CustomLabel customLabel = new CustomLabel
            {
                Text = string.Format(helps["RevocoConsenso"]),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 10, 10, 20),
                TextColor = StaticVariables.BLACK,
                FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                FontSize = (double)((App)Application.Current).Resources["fontM"],
            };

            AutomationProperties.SetIsInAccessibleTree(customLabel, true);
            AutomationProperties.SetIsInAccessibleTree(label, true);

            ContentView content = new ContentView
            {
                Content = new ScrollView
                {
                    Content = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        Children = {
                        label,
                        customLabel
                    }
                    }
                }
            };

            ((App)Application.Current).menuView.PopUpDouble(
                title: "Gestione dei Consensi",
                contentView: content,
                btn1Text: "Nego il consenso",
                btn2Text: "annulla",
                func1: () =>
                {
                    BtnNegoConsensoClicked();
                    // Returning false comes straight after starting the denial, before it
                    // finishes.
                    return false;
                },
                func2: () =>
                {
                    ((App)Application.Current).menuView.CloseAlert(false);
                    return false;
                });
        }

        /// <summary>
        /// C1 is set to false before the backend call; on failure LoadFromstore reloads the
        /// consents of CurrentCF, undoing that change. History is cleared on both outcomes.
        /// </summary>
        static async Task DenyConsentTutelato()
        {
            ((App)Application.Current).menuView.LoadingOverlay.IsVisible = true;
            AppState.Consensi.C1 = false;

            bool response = await BackendManager.SetConsents("", "");
            ((App)Application.Current).menuView.LoadingOverlay.IsVisible = false;
            HistoryManager.Clear();
            if (response)
            {
                // On success the profile's saved data is deleted and CurrentCF is removed from
                // Tutelati. The view then returns to the main user, and the linked profile list is
                // rebuilt so the removed profile is gone.
                Store.DeleteSavedData(AppState.CurrentCF);
                AppState.Tutelati.Remove(AppState.CurrentCF);
                ((App)Application.Current).menuView.ReturnToMainUser(null, null);
                ((App)Application.Current).menuView.popolaProfiliCollegati();
            }
            else
            {
                AppState.Consensi.LoadFromstore(AppState.CurrentCF);
                ContentView contentView = HelpManager.GetContentViewFromKey(HelpManager.GetHelpDict()["ConsensiErroreSalvataggio"], TextAlignment.Start);
                ((App)Application.Current).menuView.PopUpSingle(contentView, null, null, "Attenzione! Operazione non completata.", "Ok", false, true, false, null, false, false, true);
            }
        }

        static async Task DenyConsent()
        {
            // Only the main user's denial is sent at once; other profiles need the extra
            // confirmation in the else branch.
            if (AppState.IsUtentePrincipale)
            {
                ((App)Application.Current).menuView.LoadingOverlay.IsVisible = true;
                AppState.Consensi.C1 = false;

                bool response = await BackendManager.SetConsents("", "");
                ((App)Application.Current).menuView.LoadingOverlay.IsVisible = false;
                // On failure the stored consents are reloaded and an error popup is shown. The
                // code then still clears history and opens GestioneConsensi, the same as on
                // success.
                if (!response)
                {
                    AppState.Consensi.LoadFromstore(AppState.CurrentCF);
                    ContentView contentView = HelpManager.GetContentViewFromKey(HelpManager.GetHelpDict()["ConsensiErroreSalvataggio"], TextAlignment.Start);
                    ((App)Application.Current).menuView.PopUpSingle(contentView, null, null, "Attenzione! Operazione non completata.", "Ok", false, true, false, null, false, false, true);
                }

                HistoryManager.Clear();

                var view = new GestioneConsensi(" - Negato consenso C1");
                ((App)Application.Current).menuView.BodyAreaContentView.Content = view;
            }
            else
            {
                ((App)Application.Current).menuView.PopUpDouble(
                title: "Gestione dei Consensi",
                contentView: HelpManager.GetContentViewFromKey(string.Format(HelpManager.GetHelpDict()["ConfermaRevocoConsenso"]), TextAlignment.Start),
                btn1Text: "Procedo a negare il consenso",
                btn2Text: "annulla",
                func1: () =>
                {
                    // Starts the managed-profile denial without awaiting it, so the popup callback
                    // returns at once.
                    BtnNegoConsensoTutelatoClicked();
                    return false;
                },
                func2: () =>
                {
                    ((App)Application.Current).menuView.CloseAlert(false);
                    return false;
                });
            }
        }

        /// <summary>
        /// This view has no background work.
        /// </summary>
        public void BackgroundRefresh()
        {
        }

        public List<string> GetConfiguration()
        {
            // An empty list: the view keeps no configuration to save.
            return new List<string>();
        }

        public async Task Refresh()
        {
            // Nothing to reload; the short delay only gives callers an awaitable task.
            await Task.Delay(10);
        }

        /// <summary>
        /// The stored configuration is ignored; restoring the view only marks the menu as top
        /// level.
        /// </summary>
        public void SetConfiguration(List<string> configuration)
        {
            ((App)Application.Current).menuView.isTopLevel(true);
        }

        public void SetRefreshStatuTo(bool status) { }
    }
}
