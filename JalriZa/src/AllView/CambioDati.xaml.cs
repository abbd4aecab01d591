/*
 * Shows a web page for changing the current user's profile data inside the app's menu view. The
 * constructor sets up the shared menu: it shows the overlay, sets the header, the info key and the
 * level. If a password is stored for the current user, it also points the web view at a URL that
 * carries both credentials. The navigation handlers then show and hide the loading overlay, and
 * the configuration-serializer members keep no state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using JalriZa.State;
using JalriZa.Models;
using JalriZa.Masterdetail;

namespace JalriZa.AllView
{
    [XamlCompilation (XamlCompilationOptions.Compile)] 
    public partial class CambioDati : ContentView, IConfigurationSerializer
    {
        public CambioDati ()
        {
            InitializeComponent ();

            // The header text comes from this dictionary's "Profilo" entry.
            var headerDict = HelpManager.GetHeaderDict();
            ((App)Application.Current).menuView.LoadingOverlay.IsVisible = true;
            ((App)Application.Current).menuView.infoPopUp = "CambioDati";
            ((App)Application.Current).menuView.MenuHeader.Text = headerDict["Profilo"];
            AppState.MenuManager.Level = MenuLevel.Secondo;
            AppState.GotDatiContatto = false;

            var drs = AppState.CurrentCF;
            // If no password is stored for this user, no source is set and the web view is left
            // without a page.
            if (Store.ContainsKey("pwd", drs)){
                // The '=' and '+' characters in the stored value are percent-encoded so the query
                // string keeps them, e.g. "ab+c==" is sent as "ab%2Bc%3D%3D" rather than '+' being
                // read as a space.
                var url = StaticVariables.CHANGE_DATA + "?username=" + drs + "&password=" + Store.GetEncrypted("pwd", drs).Replace("=", "%3D").Replace("+", "%2B");
                datiContattoWebView.Source = url;
            }
        }

        void webOnNavigating(object sender, WebNavigatingEventArgs e) {
            // Both handlers skip the overlay when menuView is null.
            if (((App)Application.Current).menuView != null) {
                ((App)Application.Current).menuView.LoadingOverlay.IsVisible = true;
            }
        }
        void webOnEndNavigating(object sender, WebNavigatedEventArgs e) {
            if (((App)Application.Current).menuView != null) {
                ((App)Application.Current).menuView.LoadingOverlay.IsVisible = false;
            }
        }

        public List<String> GetConfiguration()
        {
            // Returns a fresh empty list on every call, so this view contributes nothing to the
            // saved configuration.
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
