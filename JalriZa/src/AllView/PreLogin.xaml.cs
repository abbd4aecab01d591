/*
 * Loads startup data before showing the login screen. The constructor starts the loading, which
 * fetches update info, then the report list, then the demo-version details, storing each in
 * Utility.LoginSingleton. The page then always hands control to Login, even if loading failed.
 */
using JalriZa.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreLogin : ContentPage
    {
        private Aggiornamento agg;

        /// <summary>
        /// Lets callers await the loading and page switch that the constructor starts.
        /// </summary>
        public Task Initialization { get; private set; }

        private List <Segnalazione> listaSegnalazioni = new List<Segnalazione>();
        public PreLogin()
        {
            InitializeComponent();
            // Constructors cannot await, so the task is kept here instead.
            Initialization = InitializeAsync();
        }

        private async Task InitializeAsync()
        {
            await PerformAjaxCall();
        }

        private async Task PerformAjaxCall()
        {
            try
            {
                // A failure here or at GetSegnalazioni skips every later step, so the singleton
                // keeps whatever values it already held.
                agg = await ((App)Application.Current).GetUpdate();
                Utility.LoginSingleton.setAggiornamento(agg);

                listaSegnalazioni = await BackendManager.GetSegnalazioni();
                Utility.LoginSingleton.setSegnalazioni(listaSegnalazioni);

                try
                {
                    Backend.AppVersion.DemoVersionClient demoClient = new Backend.AppVersion.DemoVersionClient();
                    Backend.AppVersion.Model.DemoVersionRequest req = new Backend.AppVersion.Model.DemoVersionRequest();

                    // Platforms other than iOS and Android leave Os unassigned.
                    switch (Device.RuntimePlatform)
                    {
                        case Device.iOS:
                            req.Os = "IOS";
                            break;
                        case Device.Android:
                            req.Os = "AND";
                            break;
                    }

                    req.Versione = StaticVariables.VERSIONE;

                    // A null response and a DemoVersionException both clear demoVersion; other
                    // exceptions reach the outer catch and leave it unchanged.
                    Backend.AppVersion.Model.DemoVersionResponse resp = await demoClient.GetDemoVersion(req);

                    if (resp != null)
                    {
                        Utility.LoginSingleton.demoVersion = resp;
                    }
                    else
                    {
                        Utility.LoginSingleton.demoVersion = null;
                    }
                }
                catch (Backend.AppVersion.AppVersionExceptions.DemoVersionException)
                {
                    Utility.LoginSingleton.demoVersion = null;
                }
            }
            catch (Exception)
            {
                /*
                 * Se questa parte va in errore per qualsiasi motivo, deve comunque fare partire l'app
                 */
            }

            // Reached whether loading succeeded or failed.
            await SwitchMainPage.Switch(new Login());
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the user cannot leave this page.
            return true;
        }
    }

}
