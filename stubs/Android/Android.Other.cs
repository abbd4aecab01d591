// Stand-in for Mono.Android: Android.Media (the EXIF orientation values, an AudioManager that plays
// no sound), Android.Provider.Settings (the two system settings the app reads) and the support
// library's FileProvider (Android.Support.V4.Content).
using System.Collections.Generic;

namespace Android.Media
{
    public enum Orientation
    {
        Normal = 1,
        FlipHorizontal = 2,
        Rotate180 = 3,
        FlipVertical = 4,
        Transpose = 5,
        Rotate90 = 6,
        Transverse = 7,
        Rotate270 = 8,
    }

    public enum SoundEffect
    {
        Click = 0,
    }

    public sealed class AudioManager : Java.Lang.Object
    {
        internal AudioManager() { }

        public void PlaySoundEffect(SoundEffect effectType, float volume) { }
    }
}

namespace Android.Provider
{
    /// <summary>The device's settings: animations at normal speed, touch sounds on.</summary>
    public static class Settings
    {
        static readonly Dictionary<string, float> values = new Dictionary<string, float>
        {
            ["animator_duration_scale"] = 1f,
            ["sound_effects_enabled"] = 1f,
        };

        static float Get(string name, float def) => name != null && values.TryGetValue(name, out var v) ? v : def;

        public static class Global
        {
            public const string AnimatorDurationScale = "animator_duration_scale";

            public static float GetFloat(Android.Content.ContentResolver cr, string name, float def) => Get(name, def);
        }

        public static class System
        {
            public const string SoundEffectsEnabled = "sound_effects_enabled";

            public static float GetFloat(Android.Content.ContentResolver cr, string name, float def) => Get(name, def);

            public static int GetInt(Android.Content.ContentResolver cr, string name) => (int)Get(name, 0);
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class FileProvider
    {
        /// <summary>A content URI for the file under the given authority: content://authority/root/path.</summary>
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse("content://" + authority + "/root/" + file.Path.TrimStart('/'));
    }
}
