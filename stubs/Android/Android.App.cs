// Stand-in for Mono.Android: Android.App (Activity, Application, Service, the manifest attributes,
// notifications, ActivityManager, KeyguardManager, PendingIntent). Android's runtime calls an
// activity's lifecycle methods; here the device (stubs/AndroidHost) calls the Perform* methods,
// which run them. The base lifecycle methods tell the application's registered lifecycle callbacks,
// as Android does. Notifications are printed on standard output.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { }

        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataPathPrefix { get; set; }
        public string[] Categories { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public class Application : Context
    {
        static Context current;
        internal static readonly List<IActivityLifecycleCallbacks> Callbacks = new List<IActivityLifecycleCallbacks>();

        Application() { current = this; }

        /// <summary>The app's own application object: its process starts with no activity started.</summary>
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { current = this; Activity.NewProcess(); }

        /// <summary>The application's context: the last Application created (a plain one if none was).</summary>
        public static Context Context => current ?? new Application();

        public override Context ApplicationContext => this;

        public virtual void OnCreate() { }

        public virtual void OnTerminate() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (Callbacks) Callbacks.Add(callback);
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (Callbacks) Callbacks.Remove(callback);
        }

        internal static void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            IActivityLifecycleCallbacks[] callbacks;
            lock (Callbacks) callbacks = Callbacks.ToArray();
            foreach (var callback in callbacks) call(callback);
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityStarted(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public class Activity : Context
    {
        static int started;
        readonly SynchronizationContext uiContext = SynchronizationContext.Current;

        /// <summary>True while some activity is started (visible), which makes the process a foreground one.</summary>
        internal static bool AnyStarted => Volatile.Read(ref started) > 0;

        internal static void NewProcess() => Volatile.Write(ref started, 0);

        /// <summary>The intent that started the activity; the device sets it before PerformCreate.</summary>
        public Intent Intent { get; set; }

        /// <summary>
        /// Always null here; Android returns the view that has focus.
        /// </summary>
        public Android.Views.View CurrentFocus => null;

        public Android.Views.Window Window { get; } = new Android.Views.Window();

        /// <summary>
        /// Does nothing here, while Android applies the given theme to the activity.
        /// </summary>
        public virtual void SetTheme(int resid) { }

        public void StartActivityForResult(Intent intent, int requestCode) => RequestActivity(intent, requestCode);

        /// <summary>Runs the action now when on the activity's thread, else posts it there.</summary>
        public void RunOnUiThread(Action action)
        {
            if (uiContext == null || SynchronizationContext.Current == uiContext) action();
            else uiContext.Post(_ => action(), null);
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions,
            [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults) { }

        /// <summary>The hardware back key; with nothing to go back to, the activity goes to the background.</summary>
        public virtual void OnBackPressed() => Console.WriteLine("[device] back: activity finished");

        protected virtual void OnCreate(Bundle savedInstanceState) =>
            Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));

        protected virtual void OnStart()
        {
            Interlocked.Increment(ref started);
            Application.Dispatch(c => c.OnActivityStarted(this));
        }

        protected virtual void OnRestart() { }

        protected virtual void OnResume() => Application.Dispatch(c => c.OnActivityResumed(this));

        protected virtual void OnPause() => Application.Dispatch(c => c.OnActivityPaused(this));

        protected virtual void OnStop()
        {
            Interlocked.Decrement(ref started);
            Application.Dispatch(c => c.OnActivityStopped(this));
        }

        protected virtual void OnNewIntent(Intent intent) { }

        protected virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data) { }

        // What Android's runtime does to an activity; the device calls these.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformStart() => OnStart();
        public void PerformRestart() => OnRestart();
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        public void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    public class Service : Context { }

    public enum Importance
    {
        Foreground = 100,
    }

    public class ActivityManager : Java.Lang.Object
    {
        ActivityManager() { }

        /// <summary>Foreground while an activity is started, cached (400) otherwise.</summary>
        public static void GetMyMemoryState(RunningAppProcessInfo outState) =>
            outState.Importance = Activity.AnyStarted ? Importance.Foreground : (Importance)400;

        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public Importance Importance { get; set; }
        }
    }

    public sealed class KeyguardManager : Java.Lang.Object
    {
        internal KeyguardManager() { }

        /// <summary>
        /// Always false here, so the device never counts as locked; Android returns true while the
        /// keyguard screen is shown.
        /// </summary>
        public bool InKeyguardRestrictedInputMode() => false;
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
    }

    public enum NotificationImportance
    {
        High = 4,
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        readonly Intent intent;

        PendingIntent(Intent intent) { this.intent = intent; }

        /// <summary>
        /// The context, request code and flags are dropped here, so OneShot has no effect and only
        /// the intent is kept; Android uses them to create or reuse the pending intent.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(intent);

        public override string ToString() => intent.ToString();
    }

    public sealed class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// Id, name and importance are ignored, and CreateNotificationChannel does nothing, so
        /// channels play no part here, unlike Android.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) { }
    }

    public sealed class Notification : Java.Lang.Object
    {
        internal string Title, Text;
        internal PendingIntent ContentIntent;

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context) { }

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            /// <summary>
            /// The icon, auto-cancel, defaults and channel setters keep nothing here; only the
            /// title, text and content intent reach the printed notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetDefaults(NotificationDefaults defaults) => this;
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetChannelId(string channelId) => this;
            public Notification Build() => notification;
        }
    }

    /// <summary>Shows a notification by printing it on standard output.</summary>
    public sealed class NotificationManager : Java.Lang.Object
    {
        internal NotificationManager() { }

        public static NotificationManager FromContext(Context context) =>
            (NotificationManager)context.GetSystemService(Context.NotificationService);

        public void CreateNotificationChannel(NotificationChannel channel) { }

        public void Notify(int id, Notification notification) =>
            Console.WriteLine($"[device] notification {id}: {notification.Title}: {notification.Text}");

        /// <summary>
        /// Does nothing here; on Android it removes all of the app's shown notifications.
        /// </summary>
        public void CancelAll() { }
    }
}
