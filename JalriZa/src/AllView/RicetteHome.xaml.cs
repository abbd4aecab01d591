/*
 * Builds a two-tab page whose tab labels switch a shared container, ricetteView, between a
 * RicetteView and a FarmaciRequestView. The constructor sets the app menu's header text and level,
 * wires tap handlers on both labels, then starts loading one view. Each switch restyles the
 * labels, builds a new child view, awaits its Initialization task and only then places it in the
 * container. The configuration and refresh members keep no state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalriZa.Masterdetail;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using JalriZa.State;
using JalriZa.Models;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RicetteHome : IConfigurationSerializer
    {
        /// <summary>
        /// costruttore di default
        /// </summary>
        public RicetteHome() : this(false)
        {
        }
        /// <summary>
        /// When richiesta is true the page opens on the FarmaciRequestView tab, otherwise on
        /// RicetteView.
        /// </summary>
        public RicetteHome(bool richiesta = false)
        {
            InitializeComponent();

            // The "Farmaci" lookup uses the dictionary indexer, so a missing key throws
            // KeyNotFoundException and the page is not built.
            Dictionary<string, string> headerDict = HelpManager.GetHeaderDict();

            ((App)App.Current).menuView.isTopLevel(false);
            ((App)App.Current).menuView.infoPopUp = "Unknown";

            ((App)App.Current).menuView.MenuHeader.Text = headerDict["Farmaci"];
            AppState.MenuManager.Level = MenuLevel.Secondo;

            AttachEvent();
            // A constructor cannot await, so the load is kept as a task; callers must await
            // Initialization to see when content is in place or to observe a load failure.
            Initialization = LoadPage(richiesta);
        }

        public Task Initialization { get; private set; }

        private async Task LoadPage(bool richiesta)
        {
            if (richiesta)
            {
                await GoToFarmaciRequestView();
            }
            else
            {
                await GoToRicetteViewAsync();
            }
        }

        private void AttachEvent()
        {
            TapGestureRecognizer timerGesture = new TapGestureRecognizer();
            // Every tap plays the sound effect first and builds a fresh view, even when that tab
            // is already selected.
            timerGesture.Tapped += async (s, e) => {
                await HelpManager.playEffect(false);

                await GoToRicetteViewAsync();
            };
            GestureManager.AddGesture(nuoveRicette, timerGesture);

            TapGestureRecognizer timerGesture2 = new TapGestureRecognizer();
            timerGesture2.Tapped += async (s, e) => {
                await HelpManager.playEffect(false);
                await GoToFarmaciRequestView();
            };
            GestureManager.AddGesture(storicoRinnovo, timerGesture2);
        }

        private void select(PCL.CustomLabel lbl)
        {
            // Thickness takes left, top, right, bottom: the selected tab gets 3 on three sides and
            // none at the bottom, while deselect uses the opposite.
            lbl.BorderSize = new Thickness(3, 3, 3, 0);
            lbl.BackgroundColor = Color.White;
            lbl.TextColor = StaticVariables.BLACK;
            lbl.IsUnderline = true;
            lbl.VerticalTextAlignment = TextAlignment.Center;
            lbl.HorizontalTextAlignment = TextAlignment.Center;
        }

        private void deselect(PCL.CustomLabel lbl)
        {
            lbl.BorderSize = new Thickness(0, 0, 0, 3);
            lbl.BackgroundColor = Color.FromHex("E9F2F7");
            lbl.TextColor = StaticVariables.PRIMARY;
            lbl.IsUnderline = false;
            lbl.VerticalTextAlignment = TextAlignment.Center;
            lbl.HorizontalTextAlignment = TextAlignment.Center;
        }

        private async Task GoToRicetteViewAsync()
        {
            // Labels are restyled before the await, so the highlight changes at once while the old
            // content stays visible until the new view finishes initializing.
            select(nuoveRicette);
            deselect(storicoRinnovo);
            var view = new RicetteView();
            // If the child's initialization throws, the exception propagates here and the
            // container keeps its previous content.
            await view.Initialization;
            ricetteView.Content = view;
        }

        private async Task GoToFarmaciRequestView()
        {
            select(storicoRinnovo);
            deselect(nuoveRicette);
            var view = new FarmaciRequestView();
            await view.Initialization;
            ricetteView.Content = view;
        }

        /// <summary>
        /// accesso alla content view Ricetta <see cref="ricetteView"/>
        /// </summary>
        public ContentView RicetteView => ricetteView;

        #region IConfigurationSerializer
        public List<string> GetConfiguration()
        {
            // A new empty list is returned on each call, and SetConfiguration ignores its input.
            return new List<string>();
        }

        public void SetConfiguration(List<string> configuration)
        {
        }
        #endregion

        public async Task Refresh()
        {
        }

        public async void BackgroundRefresh()
        {
        }

        public void SetRefreshStatuTo(bool status) { }

    }
}
