// Stand-in for Firebase (Messaging, Iid), Plugin.CurrentActivity, Plugin.Permissions,
// Xam.Plugin.WebView.Droid and ShortcutBadger (ME.Leolin.Shortcutbadger), as the app calls them.
// The device (stubs/AndroidHost) delivers a push by building a RemoteMessage and calling the
// app's FirebaseMessagingService.OnMessageReceived; the badge count is printed on standard output.
using System;
using System.Collections.Generic;

namespace Firebase.Messaging
{
    public sealed class FirebaseMessaging : Java.Lang.Object
    {
        FirebaseMessaging() { }

        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        public bool AutoInitEnabled { get; set; } = true;
    }

    public sealed class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        /// <summary>A message from the sender; a notification message when notificationBody is not null.</summary>
        public RemoteMessage(string from, IDictionary<string, string> data, string notificationBody)
        {
            From = from;
            Data = data ?? new Dictionary<string, string>();
            notification = notificationBody == null ? null : new Notification(notificationBody);
        }

        public string From { get; }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => notification;

        public sealed class Notification : Java.Lang.Object
        {
            internal Notification(string body) { Body = body; }

            public string Body { get; }
        }
    }

    public class FirebaseMessagingService : global::Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }
}

namespace Firebase.Iid
{
    /// <summary>The device's instance id and push token; deleting the id makes new ones on next read.</summary>
    public sealed class FirebaseInstanceId : Java.Lang.Object
    {
        readonly object gate = new object();
        string id;

        FirebaseInstanceId() { }

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public string Id
        {
            get { lock (gate) return id ??= Guid.NewGuid().ToString("N").Substring(0, 11); }
        }

        public string Token => Id + ":APA91b-device-token";

        public void DeleteInstanceId()
        {
            lock (gate) id = null;
        }
    }

    public class FirebaseInstanceIdService : global::Android.App.Service
    {
        public virtual void OnTokenRefresh() { }
    }
}

namespace Plugin.CurrentActivity
{
    public sealed class CurrentActivity
    {
        internal CurrentActivity() { }

        public global::Android.App.Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        public static CurrentActivity Current { get; } = new CurrentActivity();
    }
}

namespace Plugin.Permissions
{
    public sealed class PermissionsImplementation
    {
        PermissionsImplementation() { }

        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>No permission request is ever pending, so a result has nothing to complete.</summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions,
            global::Android.Content.PM.Permission[] grantResults) { }
    }
}

namespace Xam.Plugin.WebView.Droid
{
    public static class FormsWebViewRenderer
    {
        /// <summary>Keeps the plugin's renderer linked in a real build; nothing to do here.</summary>
        public static void Initialize() { }
    }
}

namespace ME.Leolin.Shortcutbadger
{
    public static class ShortcutBadger
    {
        public static bool ApplyCount(global::Android.Content.Context context, int badgeCount)
        {
            Console.WriteLine($"[device] badge {badgeCount}");
            return true;
        }

        public static bool RemoveCount(global::Android.Content.Context context) => ApplyCount(context, 0);
    }
}
