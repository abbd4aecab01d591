/*
 * Shows the current user's open prescriptions as a pull-to-refresh list and lets the user preview
 * or open each one. The constructor starts InitializeAsync, which keeps a loading overlay visible
 * while Refresh reloads the list from BackendManager. Refresh rebuilds lstRicette, which is bound
 * to ListaRicette, and updates the summary label. Tapping a row opens a popup preview built by
 * CreatePreview, and its action goes through Tap. Both Tap and ViewDetail push history before they
 * replace the body content with a RicettaView.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PerpetualEngine.Storage;
using Refractored.XamForms.PullToRefresh;
using JalriZa.AllView;
using JalriZa.State;
using JalriZa.ViewModels;
using Xamarin.Forms;
using JalriZa.BusinessObjects;
using Xamarin.Forms.Xaml;
using JalriZa.Masterdetail;
using JalriZa.PCL;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RicetteView : ContentView, IConfigurationSerializer
    {
                
        /// <summary>
        /// Holds the task of the first load, so callers can await it after construction.
        /// </summary>
        public Task Initialization { get; private set; }

        public ObservableCollection<RicettaItemModel> lstRicette;

        public RicetteView()
        {
            InitializeComponent();
            Dictionary<string, string> myheaders = HelpManager.GetHeaderDict();

            ((App)Xamarin.Forms.Application.Current).menuView.infoPopUp = "ListaRicette";
            ((App)Xamarin.Forms.Application.Current).menuView.MenuHeader.Text = myheaders["IMieiFarmaci"];

            AppState.MenuManager.Level = Models.MenuLevel.Primo;

            // InitializeAsync runs synchronously only until the first await inside Refresh, so the
            // constructor resumes and creates lstRicette before Refresh touches the list.
            this.Initialization = InitializeAsync();

            lstRicette = new ObservableCollection<RicettaItemModel>();
            this.ListaRicette.ItemsSource = lstRicette;

        }

        private async Task InitializeAsync()
        {
            ((App)Xamarin.Forms.Application.Current).menuView.LoadingOverlay.IsVisible = true;
            await Refresh();
            ((App)Xamarin.Forms.Application.Current).menuView.LoadingOverlay.IsVisible = false;
        }

        public void AddRicetta(Prescrizione ricetta)
        {
            RicettaItemModel newRicetta = new RicettaItemModel(ricetta);
            lstRicette.Add(newRicetta);
        }

        /// <summary>
        /// Pushes history before replacing the body, so back navigation can return to this list.
        /// </summary>
        public void Tap(RicettaItemModel v) {
            HistoryManager.Push();
            ((App)Xamarin.Forms.Application.Current).menuView.BodyAreaContentView.Content = new RicettaView(v.prescrizione);
        }

        public async void ViewDetail(object sender, EventArgs e)
        {
            await HelpManager.playEffect(true);
            var but = (CustomButton)sender;
            HistoryManager.Push();
            ((App)Xamarin.Forms.Application.Current).menuView.BodyAreaContentView.Content = new RicettaView(((RicettaItemModel)but.CommandParameter).prescrizione);
        }

        public async void PreviewDetail(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);
            // The row's item is read from the CommandParameter of the StackLayout's first gesture
            // recognizer.
            var tap = (TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0];
            var v = (RicettaItemModel)tap.CommandParameter;
            ((App)Xamarin.Forms.Application.Current).menuView.PopUpSingle(CreatePreview(v.prescrizione), () => { this.Tap(v); return false; }, null, "Info", "vedi dettagli", false, true, false, v.GetFormattedString(), false, false, true);
        }

        /// <summary>
        /// Stacks one FarmacoListElementView per drug, with a 2-unit black separator between items
        /// but none after the last; for example, three drugs give three views and two lines.
        /// </summary>
        public ContentView CreatePreview(Prescrizione prescrizione)
        {

            var stack = new StackLayout() { Margin = new Thickness(10, 10, 10, 20) };
            var v = new ContentView();
            foreach(var f in prescrizione.Farmaci)
            {
                var view = new FarmacoListElementView(f);
                stack.Children.Add(view);
                if (f != prescrizione.Farmaci.Last())
                {
                    BoxView line = new BoxView()
                    {
                        BackgroundColor = StaticVariables.BLACK,
                        HeightRequest = 2,
                    };
                    stack.Children.Add(line);
                }
            }
            v.Content = stack;
            return v;
        }


        /// <summary>
        /// No state is persisted: the configuration is always an empty list and SetConfiguration
        /// ignores its input.
        /// </summary>
        public List<string> GetConfiguration()
        {
            List<string> payload = new List<string>();
           
            return payload;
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
            // This await yields to the caller before the list is used; on the first load, that
            // lets the constructor assign lstRicette.
            await Task.Delay(10);
            SetRefreshStatuTo(true);
            this.lstRicette.Clear();
            List<Prescrizione> retList = BackendManager.GetPrescrizioni(AppState.CurrentCF);
            this.BindingContext = new FarmaciViewModel(this);
            // Only DISPONIBILE and IN_CARICO prescriptions are kept; they are sorted oldest first,
            // then reversed below, so the newest comes first.
            var toBeShown = retList.Where(x => x.Stato == "DISPONIBILE" || x.Stato == "IN_CARICO").OrderBy(x => x.DataPrescrizione);
            foreach(var p in toBeShown.Reverse())
            {
                AddRicetta(p);
            }
            // Counts the same two states that are shown, so the count matches the rows: 1 gives
            // "ricetta", while 0 or 3 give "ricette".
            int availableCount = retList.Where(x => x.Stato == "DISPONIBILE").Count() + retList.Where(x => x.Stato == "IN_CARICO").Count();
            this.lblDisp.Text = "Hai " + availableCount.ToString() + (availableCount != 1 ? " ricette" : " ricetta") + " da spendere in farmacia";

            // Clears the selection after each pick, so a row does not stay highlighted.
            this.ListaRicette.ItemSelected += (sender, e) => { ((ListView)sender).SelectedItem = null; };

            SetRefreshStatuTo(false);
        }

        public async void BackgroundRefresh()
        {
        }

  
    }
}
