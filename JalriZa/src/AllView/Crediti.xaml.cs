/*
 * Builds a credits content view that, when constructed, points the shared app menu at its own
 * entry by setting the info popup key, the header text and the menu level; its configuration and
 * refresh members do nothing.
 */
namespace JalriZa.AllView
{
    using System.Collections.Generic;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using JalriZa.Masterdetail;
    using System.Threading.Tasks;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Crediti : ContentView, IConfigurationSerializer
    {
        public Crediti() : base()
        {
            InitializeComponent();
            var headerDict = HelpManager.GetHeaderDict();
            var app = (App)Xamarin.Forms.Application.Current;
            app.menuView.infoPopUp = "Crediti";

            app.menuView.MenuHeader.Text = headerDict["Crediti"];

            State.AppState.MenuManager.Level = Models.MenuLevel.Primo;
        }
        
        public List<string> GetConfiguration()
        {
            // Returns a new empty list, so SetConfiguration gets nothing back to restore.
            return new List<string> { };
        }

        public async void SetConfiguration(List<string> configuration)
        {
            
        }
        public async void BackgroundRefresh()
        {
        }

        public async Task Refresh()
        {
        }

        public void SetRefreshStatuTo(bool status)
        {

        }
    }
}
