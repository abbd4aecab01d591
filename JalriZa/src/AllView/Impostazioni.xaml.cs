/*
 * Shows settings: puts the settings header text and info key on the app's menu, then binds a fresh
 * view model.
 */
using Xamarin.Forms;
using JalriZa.Masterdetail;
using JalriZa.ViewModels;
using JalriZa.State;

namespace JalriZa.AllView
{
	public partial class Impostazioni : ContentView
	{
		ImpostazioniVM impostazioniVM;
		public Impostazioni()
		{
			InitializeComponent();
			var dict = HelpManager.GetHeaderDict();

			// The cast throws if the current application is not an App.
			MenuView rootPage = ((App)App.Current).menuView;
			rootPage.MenuHeader.Text = dict["Impostazioni"];
			((App)App.Current).menuView.infoPopUp = AppState.IsUtentePrincipale ? "Impostazioni" : "Impostazioni";

			impostazioniVM = new ImpostazioniVM();
			BindingContext= impostazioniVM;
		}
	}
}
