/*
 * Runs when Firebase refreshes the instance token: it logs the token and ID, then registers the
 * device through NotificationRegisterClient. A CreateNotificationException during registration
 * becomes an alert to the user, posted on the main thread and shown only when a Forms main page
 * exists.
 */
using System;
using System.Diagnostics;
using Android.Content;
using Android.App;
using Android.OS;
using Android.Graphics;
using Firebase.Messaging;
using JalriZa.Backend.Notification;
using NotificationException = JalriZa.Backend.Notification.NotificationException;
using Firebase.Iid;
 

namespace JalriZa.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseRegistrationService : FirebaseInstanceIdService
    {
        const string TAG = "FirebaseRegistrationService";
        public override async void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            Android.Util.Log.Debug(TAG, "FCM token: " + refreshedToken);
            var id = FirebaseInstanceId.Instance.Id;
            Android.Util.Log.Debug(TAG, "FCM ID: " + id);

			NotificationRegisterClient notificationRegisterClient = new NotificationRegisterClient();

            try
            {
                // RegisterDeviceAsync is called without arguments; the token and ID read above are
                // only logged.
                await notificationRegisterClient.RegisterDeviceAsync();
            }
            catch (NotificationException.CreateNotificationException e)
            {
                // No alert is shown when there is no current Forms application or no main page.
                var page = Xamarin.Forms.Application.Current?.MainPage;
                if (page != null)
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await page.DisplayAlert("Impossibile attivare le notifiche", "É accaduto un errore durante l'attivazione delle notiche. Riprova più tardi", "OK"));
            }
        }
    }
}
