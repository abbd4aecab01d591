/*
 * Receives Firebase push messages and either posts an Android system notification or passes the
 * message to the running Forms app as an in-app alert. OnMessageReceived takes the text from the
 * notification body or, when there is none, from the first data value, and SendNotification picks
 * the route through shouldShowNotification. A background app, the Login page or a locked screen
 * leads to a system notification plus a launcher badge count kept in Store under "badge". A
 * foreground, unlocked app instead gets the text through dialogNotify, which uses the static
 * fields that MainActivity sets in OnCreate.
 */
using System;
using System.Diagnostics;
using Android.Content;
using Android.App;
using Android.OS;
using Android.Graphics;
using Firebase.Messaging;
using System.Linq;
using Firebase.Iid;
using Xamarin.Forms;

using JalriZa.Backend;
using JalriZa.Backend.Notification;
using JalriZa.Utility;

using PerpetualEngine.Storage;
using Splat;

namespace JalriZa.Droid
{
    /// <summary>
    /// Android starts this service for Firebase messaging events, as declared by the intent filter.
    /// </summary>
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseMessagingServiceSKZ : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";
        public override void OnMessageReceived(RemoteMessage message)
        {
            Android.Util.Log.Debug(TAG, "From: " + message.From);
            if (message.GetNotification() != null)
            {
                SendNotification(message.GetNotification().Body);
            }
            else {
                // Data-only message: the text is the first value in Data, so such a message needs
                // at least one entry.
                SendNotification(message.Data.Values.First());
            }

        }

        void SendNotification(string messageBody)
        {
            var nextValue = 1;
            if (!string.IsNullOrEmpty(messageBody))
            {
                if (shouldShowNotification(ApplicationContext))
                {
                    var title = "Avviso";
                    createNotification(title, messageBody);
                    try
                    {
                        // Store reads need SimpleStorage to have a context first.
                        SimpleStorage.SetContext(ApplicationContext);
                        // Reads, increments and stores the badge count, e.g. a stored 2 puts 3 on
                        // the icon and 3 back in storage; any failure here is caught, and the
                        // notification already posted stays.
                        nextValue = 1 + Store.Get<int>("badge", "");
                        ME.Leolin.Shortcutbadger.ShortcutBadger.ApplyCount(ApplicationContext, nextValue);
                        Store.Set<int>("badge", nextValue, "");
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    var title = "Avviso";
                    dialogNotify(title, messageBody);
                    // In-app route: no system notification is posted and the badge count does not
                    // change.
                    return;
                }
            }
            else
            {
                // A null or empty body still produces a system notification with a fixed title,
                // without the foreground check or a badge update.
                createNotification("Unknown message details", messageBody);
            }
        }

        void createNotification(string title, string desc)
        {
            //Create notification
            var intent = new Intent(this, typeof(MainActivity));
            // MainActivity.OnCreate reads this extra as isFromPush when the notification is
            // tapped.
            intent.PutExtra("notification", true);
            // The flag is set when the notification is built, not when it is tapped.
            Singleton.SetIsFromNotification(true);
            // Request code 0 with OneShot: this pending intent can be sent only once.
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot);

            //Create notification builder
            string channelId = "SKZ";
            var notificationBuilder = new Notification.Builder(this)
                                      .SetContentTitle(title)
                                      .SetSmallIcon(Resource.Drawable.app_notif_icon)
                                      .SetLargeIcon(BitmapFactory.DecodeResource(Resources, Resource.Drawable.ic_launcher))
                                      .SetContentText(desc)
                                      .SetAutoCancel(true)
                                      .SetDefaults(NotificationDefaults.Sound | NotificationDefaults.Vibrate)
                                      .SetContentIntent(pendingIntent);

            //Get the notification manager
            var notificationManager = NotificationManager.FromContext(this);

            //Android O in particular requires a NotificationChannel.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                //Create notification channel
                NotificationChannel notificationChannel = new NotificationChannel(channelId, "NOTIFICATION_CHANNEL_SKZ", NotificationImportance.High);
                // The channel is created only on API 26 and above, and the builder is given its id
                // so that the notification is posted into it.
                notificationBuilder.SetChannelId(channelId);
                notificationManager.CreateNotificationChannel(notificationChannel);
            }

            //Display notification
            notificationManager.Notify(0, notificationBuilder.Build());
        }

        protected void dialogNotify(String title, String message)
        {
            // Needs MainActivity.instance and sanitaApp to be set, which happens in
            // MainActivity.OnCreate.
            MainActivity.instance.RunOnUiThread(() => {
                MainActivity.sanitaApp.NotificationReceived(title, message);
            });
        }

        private static bool shouldShowNotification(Context context)
        {
            var appIsInForeground = false;
            var myProcess = new Android.App.ActivityManager.RunningAppProcessInfo();
            // Fills myProcess with this process's state so that its importance can be read.
            Android.App.ActivityManager.GetMyMemoryState(myProcess);

            if (myProcess.Importance == Android.App.Importance.Foreground)
            {
                appIsInForeground = true;
            }

            // True, giving a system notification, when the app is not in the foreground, the main
            // page is Login, or the keyguard restricts input; false sends the message to the
            // in-app alert.
            return !appIsInForeground
                || (Xamarin.Forms.Application.Current as App).MainPage.GetType() == typeof(AllView.Login)
                || (context.GetSystemService(Context.KeyguardService) as KeyguardManager).InKeyguardRestrictedInputMode();
        }
    }
}
