/*
 * Makes the back button and its label share one tap handler, which animates the button and then
 * replaces the app's root page with a new login page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalriZa.Masterdetail;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CieNonCompatibile : ContentPage
    {
        public CieNonCompatibile()
        {
            InitializeComponent();
            attchEvents();
        }

        private void attchEvents()
        {
            var backEcc = new TapGestureRecognizer();
            backEcc.Tapped += back;
            // Both views get the same recognizer, so both run back.
            GestureManager.AddGesture(btnBack, backEcc);
            GestureManager.AddGesture(lblBack, backEcc);
        }

        private async void back(object sender, EventArgs e)
        {
            // Awaited so the animation ends before the page is replaced.
            await HelpManager.animateView(btnBack);
            Xamarin.Forms.Application.Current.MainPage = new Login();
        }
    }
}
