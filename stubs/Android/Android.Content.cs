// Stand-in for Mono.Android: Android.Content (Context, Intent, ContentResolver), Android.Content.PM
// (the manifest enums, PackageManager) and Android.Content.Res (Resources with the screen metrics,
// AssetManager, ColorStateList). One device: every context shares the same resources, services
// and storage. Starting an activity is printed on standard output and raised as
// Context.ActivityRequested, so the device can answer it.
using System;
using System.Collections.Generic;
using System.Text;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AccessibilityService = "accessibility";
        public const string AudioService = "audio";
        public const string InputMethodService = "input_method";
        public const string KeyguardService = "keyguard";
        public const string NotificationService = "notification";
        public const string PowerService = "power";

        static readonly Res.Resources resources = new Res.Resources();
        static readonly Res.AssetManager assets = new Res.AssetManager();
        static readonly ContentResolver contentResolver = new ContentResolver();
        static readonly PM.PackageManager packageManager = new PM.PackageManager();
        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>
        {
            [AccessibilityService] = new Android.Views.Accessibility.AccessibilityManager(),
            [AudioService] = new Android.Media.AudioManager(),
            [InputMethodService] = new Android.Views.InputMethods.InputMethodManager(),
            [KeyguardService] = new Android.App.KeyguardManager(),
            [NotificationService] = new Android.App.NotificationManager(),
            [PowerService] = new Android.OS.PowerManager(),
        };

        /// <summary>
        /// Raised when the app starts an activity (request code -1 for StartActivity), so the device can
        /// answer it, e.g. with Activity.PerformActivityResult.
        /// </summary>
        public static event Action<Context, Intent, int> ActivityRequested;

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual string PackageName => "it.jalriza.app";

        public virtual Res.Resources Resources => resources;

        public virtual Res.AssetManager Assets => assets;

        public virtual ContentResolver ContentResolver => contentResolver;

        public virtual PM.PackageManager PackageManager => packageManager;

        public virtual Java.Lang.Object GetSystemService(string name) =>
            name != null && services.TryGetValue(name, out var service) ? service : null;

        /// <summary>
        /// Here it only prints and raises ActivityRequested, so it never throws
        /// ActivityNotFoundException, which Android throws when no activity matches the intent.
        /// </summary>
        public virtual void StartActivity(Intent intent) => RequestActivity(intent, -1);

        /// <summary>The app's folder of the given kind on shared storage, created on first use.</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            var path = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path,
                "Android", "data", PackageName, "files", type ?? "");
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        internal void RequestActivity(Intent intent, int requestCode)
        {
            Console.WriteLine(requestCode < 0
                ? $"[device] start activity: {intent}"
                : $"[device] start activity for result {requestCode}: {intent}");
            ActivityRequested?.Invoke(this, intent, requestCode);
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        NewTask = 0x10000000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionCreateDocument = "android.intent.action.CREATE_DOCUMENT";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        const string ActionChooser = "android.intent.action.CHOOSER";

        readonly List<string> categories = new List<string>();
        ActivityFlags flags;
        string action, type, package, component;
        Android.OS.Bundle extras;
        Intent chooserTarget;

        public Intent() { }

        public Intent(string action) { this.action = action; }

        public Intent(string action, Android.Net.Uri uri) { this.action = action; Data = uri; }

        public Intent(Context packageContext, Type type) { component = type.FullName; }

        public Android.Net.Uri Data { get; private set; }

        public string DataString => Data?.ToString();

        public Android.OS.Bundle Extras => extras;

        /// <summary>
        /// The target is kept in a field that only ToString shows, not in the EXTRA_INTENT extra
        /// where Android puts it, so Extras holds just the title.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser) { chooserTarget = target }.PutExtra(ExtraTitle, title);

        public Intent AddFlags(ActivityFlags flags) { this.flags |= flags; return this; }

        public Intent AddCategory(string category) { categories.Add(category); return this; }

        public Intent SetAction(string action) { this.action = action; return this; }

        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }

        public Intent SetType(string type) { this.type = type; return this; }

        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; this.type = type; return this; }

        public Intent SetPackage(string packageName) { package = packageName; return this; }

        public Intent SetClassName(string packageName, string className) { package = packageName; component = className; return this; }

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, string value) => Put(name, value);

        public bool GetBooleanExtra(string name, bool defaultValue) =>
            extras != null && extras.Values.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;

        public int GetIntExtra(string name, int defaultValue) =>
            extras != null && extras.Values.TryGetValue(name, out var v) && v is int i ? i : defaultValue;

        public string GetStringExtra(string name) => extras?.GetString(name);

        Intent Put(string name, object value)
        {
            extras ??= new Android.OS.Bundle();
            extras.Values[name] = value;
            return this;
        }

        public override string ToString()
        {
            var s = new StringBuilder("Intent {");
            if (action != null) s.Append(" act=").Append(action);
            if (categories.Count > 0) s.Append(" cat=[").Append(string.Join(",", categories)).Append(']');
            if (Data != null) s.Append(" dat=").Append(Data);
            if (type != null) s.Append(" typ=").Append(type);
            if (flags != 0) s.Append(" flg=0x").Append(((int)flags).ToString("x"));
            if (package != null) s.Append(" pkg=").Append(package);
            if (component != null) s.Append(" cmp=").Append(component);
            if (extras != null)
                foreach (var kv in extras.Values) s.Append(' ').Append(kv.Key).Append('=').Append(kv.Value);
            if (chooserTarget != null) s.Append(" target=").Append(chooserTarget);
            return s.Append(" }").ToString();
        }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException() { }
    }

    public class ContentResolver : Java.Lang.Object
    {
        internal ContentResolver() { }

        /// <summary>
        /// Opens the file a "file:" URI or an absolute path names (the device answers the create-document
        /// picker with one); mode "w" truncates, "wa" appends, "r" reads.
        /// </summary>
        public Android.OS.ParcelFileDescriptor OpenFileDescriptor(Android.Net.Uri uri, string mode)
        {
            var text = uri.ToString();
            // Only file: URIs and absolute paths open here; a content: URI, which Android resolves
            // through its content provider, throws FileNotFoundException.
            string path = text.StartsWith("file:", StringComparison.Ordinal) ? new Uri(text).LocalPath
                : System.IO.Path.IsPathRooted(text) ? text
                : throw new System.IO.FileNotFoundException("No content provider for " + text);
            // Any mode other than r and wa, including rw, creates or truncates the file here,
            // while Android's rw keeps the existing content.
            System.IO.Stream stream = mode switch
            {
                "r" => new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read),
                "wa" => new System.IO.FileStream(path, System.IO.FileMode.Append, System.IO.FileAccess.Write),
                _ => new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite),
            };
            return new Android.OS.ParcelFileDescriptor(stream);
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
    }

    public enum LaunchMode
    {
        SingleTask = 2,
    }

    /// <summary>
    /// Has no members here, unlike Android's Granted (0) and Denied (-1), so grant results cannot
    /// be compared by name.
    /// </summary>
    public enum Permission { }

    [Flags]
    public enum PackageInfoFlags
    {
        MetaData = 0x80,
    }

    public sealed class PackageInfo : Java.Lang.Object { }

    /// <summary>No other app is installed on the device, so every look-up fails.</summary>
    public class PackageManager : Java.Lang.Object
    {
        internal PackageManager() { }

        /// <summary>
        /// Throws even for the app's own package name, which Android would find.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            throw new NameNotFoundException(packageName);

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}

namespace Android.Content.Res
{
    public sealed class Resources : Java.Lang.Object
    {
        internal Resources() { }

        /// <summary>The screen: 1080 x 1920 px at density 3 unless the device sets other values.</summary>
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }

    public sealed class AssetManager : Java.Lang.Object
    {
        internal AssetManager() { }
    }

    public sealed class ColorStateList : Java.Lang.Object
    {
        ColorStateList(Android.Graphics.Color color) { DefaultColor = color; }

        internal Android.Graphics.Color DefaultColor { get; }

        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(color);
    }
}
