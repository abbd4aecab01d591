/*
 * Shows a loading page that finishes onboarding once it appears: it registers the device for
 * notifications or stores them as disabled, marks onboarding as done and switches to the master
 * page. The back button asks whether to leave and, if confirmed, returns to login.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using JalriZa.Backend.Notification;
using NotificationException = JalriZa.Backend.Notification.NotificationException;
using JalriZa.State;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Loading : ContentPage
    {
        public Boolean Toggled { get; set; }
        public Loading(Boolean toggled)
        {
            InitializeComponent();
            Toggled = toggled;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await DoJob();
        }

        public async Task DoJob()
        {
            if (Toggled == true)
            {
                try
                {
                    NotificationRegisterClient registerClient = new NotificationRegisterClient();
                    await registerClient.RegisterDeviceAsync();
                }
                catch (NotificationException.CreateNotificationException)
                {

                }
            }
            else
            {
                // Only the declined path writes this key, so a failed registration leaves any
                // earlier value in place.
                Store.Set<bool>("notification_enable", false, AppState.CurrentCF);
            }
            // Reached after registration succeeds or throws CreateNotificationException, so either
            // outcome still completes onboarding.
            Store.Set<bool>("Onboarding", true, AppState.CurrentCF);
            await SwitchMainPage.Switch(new MasterPage());
        }

        protected override bool OnBackButtonPressed()
        {
            this.DisplayAlert("Attenzione",
                    "Attenzione: desideri uscire dall'app? Procedendo dovrai reinserire le credenziali per accedere nuovamente.",
                    "Si", "No").ContinueWith((task) =>
                    {
                        // ContinueWith runs off the UI thread, so the page swap below is
                        // marshalled back to the main thread.
                        if (task.Result == true)
                        {
                            Device.BeginInvokeOnMainThread(() => Application.Current.MainPage = new Login());
                            return true;
                        }
                        else
                            return false;
                    });

            // Returning true immediately blocks the default back navigation while the dialog is
            // pending.
            return true;
        }

    }
}
