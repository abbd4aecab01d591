/*
 * Onboarding page bound to a NotificheVM that intercepts the hardware back button, asks whether to
 * leave and, on yes, swaps the app's root page for Login.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using JalriZa.ViewModels;

namespace JalriZa.AllView.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Notifiche : ContentPage
    {

        public Notifiche()
        {
            InitializeComponent();

            this.BindingContext = new NotificheVM();
        }

        protected override bool OnBackButtonPressed()
        {
            // The continuation runs on the captured UI synchronization context, which the MainPage
            // assignment needs.
            DisplayAlert("Attenzione", "Attenzione: desideri uscire dall'app? Procedendo dovrai reinserire le credenziali per accedere nuovamente.", "Si", "No").ContinueWith(task =>
            {
                if (task.Result == true)
                {
                    Application.Current.MainPage = new Login();
                    return true;
                }
                else
                {
                    return false;
                }

            }, TaskScheduler.FromCurrentSynchronizationContext());
            // Returned before the user answers, so default back navigation is always cancelled.
            return true;
        }
    }


}
