/*
 * Shows the second consent step. The constructor sets the shared menu header, the info popup key
 * and the menu level, then fills two explanatory texts whose wording depends on whether the main
 * user is active. Either button stores the choice in the shared consent state, clears the history
 * and replaces the body area with the third step.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalriZa.Masterdetail;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalriZa.PCL;
using JalriZa.State;
using Newtonsoft.Json;
using System.Net.Http;
using JalriZa.Models;




namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsensiStep2 : ContentView, IConfigurationSerializer
    {
        public ConsensiStep2()
        {
            InitializeComponent();


            #region HEADER INIT
            Dictionary<string, string> headerDict = HelpManager.GetHeaderDict();

            (Xamarin.Forms.Application.Current as App).menuView.infoPopUp = "ConsensiStep2";
            (Xamarin.Forms.Application.Current as App).menuView.MenuHeader.Text = headerDict["Consensi"];
            #endregion

            string[] str = new string[1];

            // The first letter is joined to "uoi". For the main user this gives "ai tuoi dati",
            // and for anyone else it gives "ai suoi dati".
            if (AppState.IsUtentePrincipale)
            {
                AppState.MenuManager.Level = MenuLevel.Secondo;
                str[0] = "t";
            }
            else
            {
                AppState.MenuManager.Level = MenuLevel.Primo;
                str[0] = "s";
            }

            C2Text1.Text = "Questo consenso permette ai soggetti autorizzati di avere accesso ai " + str[0] +"uoi dati e documenti per finalità di cura e per il solo tempo necessario ad attuare il percorso sanitario.";
            C2Text2.Text = "Senza questo consenso nessun operatore sanitario può accedere e visualizzare i "+str[0]+"uoi documenti.";
        }


        void Release(object sender, EventArgs e)
        {

                AppState.Consensi.C2 = true;
            // The history is cleared before the body content is swapped, so the next step starts
            // with no earlier entries.
            HistoryManager.Clear();

            (Xamarin.Forms.Application.Current as App).menuView.BodyAreaContentView.Content = new ConsensiStep3();

        }


        void Deny(object sender, EventArgs e)
        {
                // Denying stores false instead of keeping the old value, so walking through again
                // overwrites an earlier consent.
                AppState.Consensi.C2 = false;

            HistoryManager.Clear();

            (Xamarin.Forms.Application.Current as App).menuView.BodyAreaContentView.Content = new ConsensiStep3();

        }

        #region SERIALIZER
        public void BackgroundRefresh()
        {

        }

        public List<string> GetConfiguration()
        {
            // The view keeps no configuration. SetConfiguration ignores its argument and only
            // marks the menu view as top level.
            return new List<string>();
        }

        public async Task Refresh()
        {
            await Task.Delay(10);
        }

        public void SetConfiguration(List<string> configuration)
        {
            (Xamarin.Forms.Application.Current as App).menuView.isTopLevel(true);
        }

        public void SetRefreshStatuTo(bool status)
        {

        }

        #endregion
    }
}
