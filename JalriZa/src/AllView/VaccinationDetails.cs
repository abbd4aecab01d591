using Xamarin.Forms;

namespace JalriZa.AllView
{
    /// <summary>
    /// The vaccination booking of the regional booking system named by its application and
    /// registry ids; back returns to the login page.
    /// </summary>
    public class VaccinationDetails : ContentPage
    {
        public VaccinationDetails(string appId, string regId)
        {
            Title = "Prenotazione vaccino";
            Content = new Label
            {
                Text = "La prenotazione del vaccino (" + appId + ", " + regId + ") si effettua dal portale regionale delle prenotazioni.",
                Margin = new Thickness(20)
            };
        }

        protected override bool OnBackButtonPressed()
        {
            Application.Current.MainPage = new Login();
            return true;
        }
    }
}
