// Stand-in for Mono.Android: Android.OS (Bundle, Build, the external-storage folder, PowerManager,
// ParcelFileDescriptor). The device (stubs/AndroidHost) may set Build.VERSION.SdkInt and
// Environment.ExternalStorageDirectory before it starts the app.
using System.Collections.Generic;

namespace Android.OS
{
    /// <summary>A key/value set, as carried by an Intent's extras.</summary>
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public ICollection<string> KeySet() => Values.Keys;

        public string GetString(string key) => Values.TryGetValue(key, out var v) ? v as string : null;
    }

    public enum BuildVersionCodes
    {
        O = 26,
    }

    public static class Build
    {
        public static string Model => "AndroidHost";

        public static class VERSION
        {
            /// <summary>API level of the device: 29 (Android 10) unless the device says otherwise.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = (BuildVersionCodes)29;
        }
    }

    public static class Environment
    {
        public const string DirectoryDocuments = "Documents";

        /// <summary>Root of the device's shared storage; a folder under the system temp folder unless the device sets one.</summary>
        public static Java.IO.File ExternalStorageDirectory { get; set; } =
            new Java.IO.File(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "jalriza-device", "sdcard"));
    }

    public interface IBinder { }

    public sealed class PowerManager : Java.Lang.Object
    {
        public bool IsPowerSaveMode => false;
    }

    public sealed class ParcelFileDescriptor : Java.Lang.Object
    {
        readonly System.IO.Stream stream;

        internal ParcelFileDescriptor(System.IO.Stream stream)
        {
            this.stream = stream;
            FileDescriptor = new Java.IO.FileDescriptor(stream);
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }

        public void Close() => stream.Dispose();
    }
}
