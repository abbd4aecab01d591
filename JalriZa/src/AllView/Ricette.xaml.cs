/*
 * Shows a prescriptions area whose constructor binds a new RicetteViewModel and wires its
 * RefreshCommand to Refresh. Refresh first logs in with stored credentials when there is no token,
 * then runs the user-info and prescription loads together, as the loadUserInfo and
 * loadListaRicetteView flags allow, and finally calls AggiornaUI. Each navigation handler awaits
 * Refresh before pushing its page onto HomeContainerPage.newAllView, so the pushed page sees the
 * refreshed state. SetTestateIntestazione sizes the header label from the screen dimensions.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PerpetualEngine.Storage;
using Refractored.XamForms.PullToRefresh;
using JalriZa.PCL;
using Xamarin.Forms;

namespace JalriZa.AllView
{
	public partial class Ricette : ContentView, JalriZa.Helpers.IConfigurationSerializer
	{
		public Ricette()
		{
			// Any exception during setup is sent as a crash report instead of being thrown, so the
			// view is still created even if InitializeComponent or the bindings fail.
			try
			{
				InitializeComponent();

				viewModel = new RicetteViewModel();

				if (refreshing)
					pullToRefresh.IsRefreshing = true;

				viewModel.RefreshCommand = new Command(async () =>
				{
					await Refresh();
					// The pull-to-refresh spinner is cleared only after Refresh has finished.
					pullToRefresh.IsRefreshing = false;
				});

				BindingContext = viewModel;

			}
			catch (Exception ex2)
			{
				Messaggistica.SendCrashReport(ex2);
			}
		}


		void SetTestateIntestazione(float ScreenHeight, float ScreenWidth, float ScreenScale, float ResolutionScaleFactor)
		{
			// Examples: 320x568 gives Medium, because 568 > 548 and 320 < 600; 768x1024 gives
			// Large, because neither side is below 600; 320x480 gives Small.
			if (ScreenHeight > 548 || ScreenWidth > 548)
			{
				if (ScreenHeight < 600 || ScreenWidth < 600)
				{
					lblPrincipaleViewsTutalato.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
				}
				else
				{
					lblPrincipaleViewsTutalato.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
				}
			}
			else
			{
				//phone  
				lblPrincipaleViewsTutalato.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
			}
		}

		async Task Login(string Username, string Password)
		{
			// When StubServices is false, nothing is done and no message is shown.
			if (ServiceXamarin.StubServices)
			{
				if (!string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password))
				{
					await ServiceXamarin.GetURLFromJaltaRiaAccess(Username, Password);
				}
				else
				{
					Messaggistica.ShowMessage("Modello", "Errore nel login, username o password vuoti", false, "ok");
				}
			}
		}
		async Task<bool> GetUserInfo()
		{
			// Returns true only when StubServices is set and a record comes back; a null record or
			// disabled services give false without any message.
			if (ServiceXamarin.StubServices)
			{
				AnagrafeSanitaria anagrafe = await ServiceXamarin.GetAnagraficaSanitaria();

				if (anagrafe != null)
				{
					// The warning is shown if either Email or PEC is empty.
					if (String.IsNullOrEmpty(anagrafe.Email) || string.IsNullOrEmpty(anagrafe.PEC))
					{
						await Messaggistica.ShowMessage("Modello", "AVVISO - Email o PEC non presenti. Aggiungi i tuoi dati di contatto nella tua anagrafe sanitaria su portale-sanitario.example", "OK");
					}
					else
					{
						await Messaggistica.ShowMessage("Modello", "Finalmente hai un'utenza completa!\nIn omaggio sconto al ristorante", false, "ok");
					}


					// The event is raised after either message, for any non-null record.
					ViewModelEventHub.RaiseRefreshSelfieUser(this, new EventArgs());

					return true;
				}
			}
			return false;
		}
		async void OpenVediRicetteView(object sender, EventArgs e)
		{
			await Refresh();
			await HomeContainerPage.newAllView.PushAsync(new Allview.VediRicette());
		}

		async void OpenRichiediFarmacoView(object sender, EventArgs e)
		{
			await Refresh();
			var NewView = new Allview.Prescrizioni();
			// The region parameters are checked before the page is pushed.
			await NewView.ControllaParametriSuRegione();
			await HomeContainerPage.newAllView.PushAsync(NewView);

		}

		async void OpenVediVisiteView(object sender, EventArgs e)
		{
			await Refresh();
			await HomeContainerPage.newAllView.PushAsync(new Allview.VediEsamiVisitePrescrizioni());

		}


		async Task Refresh()
		{
			Task<bool> UserInfoTask = null;
			Task<bool> RicetteTask = null;
			// Slot 0 holds the user-info task and slot 1 the prescriptions task; slots that are
			// not filled stay null and are filtered out before WhenAll.
			Task<bool>[] TaskArray = new Task<bool>[2];

			if (string.IsNullOrEmpty(await ServiceXamarin.GetToken()))
			{
				if (SimpleStoragePlatform.Current.DoesFileExist("Username") && SimpleStoragePlatform.Current.DoesFileExist("Password"))
				{
					LoginTask = Login(SimpleStoragePlatform.Current.ReadDecryptText("Username", "Username"),
							SimpleStoragePlatform.Current.ReadDecryptText("Password", "Password"));
					await LoginTask;
				}
			}


			if (loadUserInfo)
			{
				UserInfoTask = GetUserInfo();
				TaskArray[0] = UserInfoTask;
			}

			// The token is read again because the login above may have just obtained it.
			if (!string.IsNullOrEmpty(await ServiceXamarin.GetToken()))
			{
				if (loadListaRicetteView)
				{
					RicetteTask = viewModel.GetRicette();
					TaskArray[1] = RicetteTask;
				}
			}

			if(UserInfoTask != null || RicetteTask != null)
			{
				await Task.WhenAll(TaskArray.Where(task => task != null));
			}

			await AggiornaUI();
		}

		void vuoteRicetteRefresh()
		{
			// Drops the current list before the refresh reloads it.
			viewModel.ricette = null;
		}

		async void OnPullToRefreshCommand()
		{
			vuoteRicetteRefresh();

			await Refresh();
		}

		private async Task AggiornaUI()
		{
			if (DataObject == null)
			{
				if (string.IsNullOrEmpty(await ServiceXamarin.GetToken()))
				{
				}
				else
				{
					if (!string.IsNullOrEmpty(await ServiceXamarin.GetToken()))
					{
						if (!Preferiti)
						{
						}
						else
						{
						}
					}
				}
			}
		}

		public event EventHandler OnNavigateBack;
		bool Preferiti = false;
		BarItemsType headerBarChoice;
		MenuItemsType menuChoice;


		enum BarItemsType
		{
			None,
			Login,
			DetailsRicetta,
			ListaRicette,
			ListaRicettePDC,
			Menu
		}
	}
}
