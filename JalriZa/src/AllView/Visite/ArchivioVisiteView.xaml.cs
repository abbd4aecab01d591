/*
 * Shows the current user's archived prescriptions as a list built in code, with a count header and
 * a popup preview per item. The constructor builds the layout, sets the shared menu header and
 * starts InitializeAsync, which shows the loading overlay around Refresh. Refresh fills the shared
 * lstVisite collection that the list is bound to, updates the count label and scrolls back to the
 * item matching lastOpened. Taps open ArchivioVisitaView after pushing history, and PreviewDetail
 * shows CreatePreview's content in a popup that can lead on to the same detail view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using JalriZa.PCL;
using JalriZa.ViewModels;
using JalriZa.State;
using JalriZa.BusinessObjects;
using System.Collections.ObjectModel;
using JalriZa.Models;
using JalriZa.Masterdetail;

namespace JalriZa.AllView.Visite
{
	public partial class ArchivioVisiteView : ContentView, IConfigurationSerializer
	{
		public ObservableCollection<VisitaViewModel> lstVisite;
		private readonly VisitaViewModel lastOpened;

		private CustomLabel lblDisp;
		private ListView ListaRicette;

		public Task Initialization { get; private set; }

		public ArchivioVisiteView (VisitaViewModel last = null)
		{
			InitializeComponent ();
			// Kept so that Refresh can scroll back to the prescription the user last opened,
			// matched by NRE.
			lastOpened = last;
		    var dict = HelpManager.GetHeaderDict();
		    ((App) Application.Current).menuView.infoPopUp = "Archivio SPEC";
		    ((App) Application.Current).menuView.MenuHeader.Text = dict["ArchivioVisiteEdEsami"];
		    ((App) Application.Current).menuView.isTopLevel(true);
			AppState.MenuManager.Level = MenuLevel.Ricette;
			// Runs before lstVisite exists. This only works because Refresh yields on its
			// Task.Delay before it touches lstVisite or the list, so the constructor can finish
			// first.
			Initialization = InitializeAsync ();
			lstVisite = new ObservableCollection<VisitaViewModel>();

			ListaRicette.ItemsSource = lstVisite;
            
			// Clearing the selection at once stops a row from staying highlighted after it is
			// tapped.
			ListaRicette.ItemSelected += (sender, e) =>
			{
				((ListView) sender).SelectedItem = null;
			};
		}

		private void InitializeComponent()
		{
			lblDisp = new CustomLabel
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				FontAttributes = FontAttributes.Bold,
				TextColor = (Color)Application.Current.Resources["black"],
				FontFamily = (string)Application.Current.Resources["BaseFont"],
				FontSize = (double)Application.Current.Resources["fontM"]
			};
			lblDisp.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

			var header = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(5, 10, 5, 10),
				Children = { lblDisp }
			};

			ListaRicette = new ListView(ListViewCachingStrategy.RecycleElementAndDataTemplate)
			{
				HasUnevenRows = true,
				IsPullToRefreshEnabled = true,
				SeparatorVisibility = SeparatorVisibility.None,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(5, 5, 5, 5),
				BackgroundColor = (Color)Application.Current.Resources["white"],
				ItemTemplate = CreateVisitaItemTemplate()
			};
			ListaRicette.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
			ListaRicette.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
			ListaRicette.SetValue(AutomationProperties.NameProperty, "Lista ricette archivio");

			Content = new StackLayout
			{
				Spacing = 0,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(3, 0, 3, 0),
				Children = { header, ListaRicette }
			};
		}

		async Task InitializeAsync ()
		{
			((App)Application.Current).menuView.LoadingOverlay.IsVisible = true;
			// A failed load is logged and the refreshing indicator cleared, so the overlay is always
			// hidden afterward. The list is then left as far as Refresh got.
			try
			{
				await Refresh ();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine(ex.ToString());
				SetRefreshStatuTo(false);
			}

			((App)Application.Current).menuView.LoadingOverlay.IsVisible = false;
		}

		/// <summary>
		/// Also used as the popup's action in PreviewDetail, so both paths open the same detail
		/// view.
		/// </summary>
		public void Tap(VisitaViewModel v)
		{
			HistoryManager.Push();
			((App)Application.Current).menuView.BodyAreaContentView.Content = new ArchivioVisitaView (v);
		}

		public async void ViewDetail(object sender, EventArgs e)
		{
			await HelpManager.playEffect();
			CustomButton b = (CustomButton)sender;

			HistoryManager.Push();
			((App)Application.Current).menuView.BodyAreaContentView.Content = new ArchivioVisitaView((VisitaViewModel)b.CommandParameter);
		}

		public async void PreviewDetail(object sender, EventArgs e)
		{
			await HelpManager.playEffect(false);

			// Expects the sender's first gesture recognizer to be a TapGestureRecognizer whose
			// CommandParameter holds the VisitaViewModel. Any other setup makes the cast throw.
			TapGestureRecognizer tap = (TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0];

			VisitaViewModel v = ((VisitaViewModel)tap.CommandParameter);

			((App) Application.Current).menuView.PopUpSingle(CreatePreview(v), () => { Tap(v); return false; }, null, "Ricetta del "+v.DataPrescrizione, "vedi dettagli");
		}

		public ContentView CreatePreview(VisitaViewModel visitaViewModel)
		{
			var prescrizione = visitaViewModel.prescrizione;

			ScrollView scroll = new ScrollView();

			StackLayout st = new StackLayout()
			{
				Margin = new Thickness(10, 0, 10, 25),
				Spacing = 2
			};

			// With an empty or null Priorita the label reads "non assegnata" and the title and
			// description are not shown.
			st.Children.Add(new CustomLabel()
			{
				Text = String.IsNullOrEmpty(visitaViewModel.Priorita) ? "Ricetta con priorità\nnon assegnata" : "Priorità " + visitaViewModel.Priorita + ", " + visitaViewModel.PrioritaTitle + "\n" + visitaViewModel.PrioritaDesc,
				TextColor = StaticVariables.BLACK,
				FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
				FontSize = (double)Application.Current.Resources["fontM"],
				FontAttributes = FontAttributes.Bold
			});

			st.Children.Add(
				new BoxView()
				{
					BackgroundColor = StaticVariables.BLACK,
					HeightRequest = 2,
					Margin = new Thickness(0)
				}
				);

			var res = new ContentView();
			foreach (var visita in prescrizione.Visite)
			{
			    var ve = new VisitaListElementView(visita);
                st.Children.Add(ve);
			    // Puts a separator only between entries. With Visite = [a, b, c], it is added
			    // after a and b but not after c.
			    if (visita != prescrizione.Visite.Last())
			    {
			        st.Children.Add(
			            new BoxView
			            {
			                BackgroundColor = StaticVariables.BLACK,
			                HeightRequest = 2,
                            Margin = new Thickness(0)
			            }
			            );
			    }
            }
			
			scroll.Content = st;
			res.Content = scroll;
			
			return res;
		}

		public List<string> GetConfiguration()
		{
			return new List<string>();
		}

		public void SetConfiguration(List<string> configuration)
		{

		}

   		public void SetRefreshStatuTo(bool status)
		{
			ListaRicette.IsRefreshing = status;
		}

		public async Task Refresh()
		{
			// This first await hands control back to the caller before any state is touched. The
			// constructor depends on that, as noted at the Initialization assignment.
			await Task.Delay(10);
			SetRefreshStatuTo(true);

			lstVisite.Clear();
			List<PrescrizioneVisita> lst = BackendManager.GetPrescrizioniVisite(AppState.CurrentCF);
			BindingContext = new VisiteViewModel (this);

			// Keeps only items that are EROGATA or archived. OrderBy followed by Reverse lists the
			// newest DataPrescrizione first; items with equal dates come out in the reverse of
			// their fetched order.
			foreach (PrescrizioneVisita l in lst.Where(x => x.Stato == "EROGATA" || x.Archiviata == true).OrderBy(x => x.DataPrescrizione).Reverse())
			{
				VisitaViewModel vm = new VisitaViewModel(l);
				lstVisite.Add(vm);
			}

			int _t = lstVisite.Count();
			// For example, 1 gives "hai 1 ricetta archiviata", while 0 or 3 give the plural form.
			lblDisp.Text = "hai "+_t+(_t != 1 ? " ricette archiviate" : " ricetta archiviata");

			ListaRicette.ItemSelected += (sender, e) =>
			{
				((ListView) sender).SelectedItem = null;
			};

			SetRefreshStatuTo(false);

			if (lastOpened != null)
			{
				// If no loaded item has the same NRE, no scroll happens and the list stays at the
				// top.
				var el = lstVisite.Where(x => x.prescrizione.NRE == lastOpened.prescrizione.NRE).FirstOrDefault();
				if (el != null)
				{
					ListaRicette.ScrollTo(el, ScrollToPosition.Start, false);
				}
			}
		}
		public async void BackgroundRefresh()
		{
		}

		private async void btnContattaCUP_Clicked(object sender, EventArgs e)
		{
			await HelpManager.playEffect();
			HistoryManager.Push();
		}
	}
}
