// Stand-in for Mono.Android: Android.Util (Log, which writes to the debug output; TypedValue;
// DisplayMetrics, 1080 x 1920 px at density 3 unless the device sets other values).
using System.Diagnostics;

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            System.Diagnostics.Debug.WriteLine($"D/{tag}: {msg}");
            return 0;
        }

        public static int Debug(string tag, string format, params object[] args) => Debug(tag, string.Format(format, args));
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Sp = 2,
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) =>
            unit == ComplexUnitType.Sp ? value * metrics.Density : value;
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        public float Density { get; set; } = 3;
    }
}
