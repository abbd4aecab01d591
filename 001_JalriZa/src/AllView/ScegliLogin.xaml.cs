using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScegliLogin : ContentPage
    {
        /// <summary>
        /// Code-behind only loads the XAML; the two login buttons have no click handlers wired
        /// here.
        /// </summary>
        public ScegliLogin()
        {
            // Compiled XAML creates the named controls btnAccediSanita, btnAccendiSpid and
            // versione.
            InitializeComponent();
        }
    }
}
