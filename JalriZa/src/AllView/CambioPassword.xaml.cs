/*
 * Shows a web page for changing or resetting the password inside the app's menu view. The
 * constructor configures the shared menu and then picks the page to load. If the current user has
 * a stored password, it loads the change-password page with both credentials in the URL. Otherwise
 * it falls back to the plain reset page. The navigation handlers show and hide the loading
 * overlay, and the configuration-serializer members keep no state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalriZa.State;
using System.Net.Http;
using JalriZa.Models;
using JalriZa.Masterdetail;

namespace JalriZa.AllView
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class CambioPassword : ContentView,IConfigurationSerializer
    {
        public CambioPassword ()
        {
            InitializeComponent ();
            var headerDict = HelpManager.GetHeaderDict();
            ((App)Application.Current).menuView.LoadingOverlay.IsVisible = true;
            AppState.MenuManager.Level = MenuLevel.Secondo;
            ((App)Application.Current).menuView.infoPopUp = "CambioPassword";
            ((App)Application.Current).menuView.MenuHeader.Text = headerDict["Profilo"];
            // This default target is used when there is no current user or no password is stored
            // for them.
            String urlResetPwd = StaticVariables.RESET_PASSWORD;
            var drs = AppState.CurrentCF;
            if (drs != null) {
                if (Store.ContainsKey("pwd", drs)) {
                    // As on the profile page, '=' and '+' become %3D and %2B so the password keeps
                    // its value inside the query string.
                    urlResetPwd = StaticVariables.CHANGE_PASSWORD + "?username=" + drs + "&password=" + Store.GetEncrypted("pwd", drs).Replace("=", "%3D").Replace("+", "%2B");
                }
            }
            // The source is always set here, so the web view always has a page to load.
            cambioPasswordWebView.Source = urlResetPwd;
        }

        /// <summary>
        /// These handlers use menuView directly, as the constructor already does.
        /// </summary>
        void webOnNavigating(object sender, WebNavigatingEventArgs e) {
            ((App)Application.Current).menuView.LoadingOverlay.IsVisible = true;
        }
        void webOnEndNavigating(object sender, WebNavigatedEventArgs e) {
            ((App)Application.Current).menuView.LoadingOverlay.IsVisible = false;
        }

        public List<String> GetConfiguration()
        {
            // Returns a fresh empty list, so nothing is saved for this view.
            List<String> toReturn = new List<String>();
            return toReturn;
        }

        public async void SetConfiguration(List<String> configuration)
        {
        }

        public async void BackgroundRefresh()
        {
        }

        public async Task Refresh()
        {
        }

        public void SetRefreshStatuTo(Boolean status)
        {
        }

    }
}
