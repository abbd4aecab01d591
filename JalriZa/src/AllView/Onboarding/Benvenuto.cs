/*
 * Welcome page that binds to a new BenvenutoVM, sets the prescription text according to
 * AppState.Tutore, and turns the hardware back button into an exit confirmation that swaps the
 * main page for Login.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalriZa.State;
using JalriZa.ViewModels;
namespace JalriZa.AllView.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Benvenuto : ContentPage
    {
        BenvenutoVM BenvenutoVM { get; set; }
        public Benvenuto()
        {
            InitializeComponent();
            BenvenutoVM = new BenvenutoVM();
            BindingContext = BenvenutoVM;
            // The two texts differ only in "al medico" versus "al tuo medico".
            if (AppState.Tutore)
            {
                this.prescrizione.Text = "ricevi la prescrizione sullo smartphone e vai direttamente in farmacia senza promemoria cartaceo, quando serve chiedi il rinnovo di un farmaco al medico.";
            }
            else
            {
                this.prescrizione.Text = "ricevi la prescrizione sullo smartphone e vai direttamente in farmacia senza promemoria cartaceo, quando serve chiedi il rinnovo di un farmaco al tuo medico.";
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The continuation runs on the captured UI synchronization context, so replacing
            // MainPage happens on the UI thread; its returned bool is discarded.
            DisplayAlert("Attenzione", "Attenzione: desideri uscire dall'app? Procedendo dovrai reinserire le credenziali per accedere nuovamente.", "Si", "No").ContinueWith((task) =>
            {
                if (task.Result)
                {
                    Application.Current.MainPage = new Login();
                    return true;
                }
                return false;
            }, TaskScheduler.FromCurrentSynchronizationContext());

            // Returning true at once cancels the default back navigation whatever the answer, so
            // "No" leaves this page shown.
            return true;
        }
    }
}
