/*
 * Consent step view that, when built, points the app-wide menu's info popup and header at itself;
 * Continue clears HistoryManager and shows RiepilogoConsensi in the menu body. Its
 * IConfigurationSerializer members keep no state, and SetConfiguration only marks the menu as top
 * level.
 */
namespace JalriZa.AllView
{
    using JalriZa.Masterdetail;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConsensiStep3 : ContentView, IConfigurationSerializer
    {
		/// <summary>
		/// The constructor indexes this with "Consensi", which throws KeyNotFoundException if the
		/// key is absent.
		/// </summary>
		private Dictionary<string, string> headers = HelpManager.GetHeaderDict();
		private Dictionary<string, string> helps = HelpManager.GetHelpDict();
		
		public ConsensiStep3 ()
		{
			InitializeComponent ();
            ((App)App.Current).menuView.infoPopUp = "ConsensiStep3";
            ((App)App.Current).menuView.MenuHeader.Text = headers["Consensi"];
        }

        void Continue(object sender, EventArgs e)
        {
            HistoryManager.Clear();

            ((App)Application.Current).menuView.BodyAreaContentView.Content = new RiepilogoConsensi();

        }
        public void BackgroundRefresh()
        {
        }

        public List<string> GetConfiguration()
        {
            // Always empty, so SetConfiguration ignores its argument.
            return new List<string>();
        }

        public async Task Refresh()
        {
            // Only waits 10 ms; nothing is reloaded.
            await Task.Delay(10);
        }

        public void SetConfiguration(List<string> configuration)
        {
            ((App)Application.Current).menuView.isTopLevel(true);
        }

        public void SetRefreshStatuTo(bool status)
        {
        }
    }
}
