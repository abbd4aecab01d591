// Stand-in for Mono.Android: Android.Graphics and Android.Graphics.Drawables, the drawing types the
// renderers use. Nothing is drawn: a canvas has a size and ignores what is drawn on it; text is
// measured with plain numbers (each character half the text size wide, one text size high).
using System;

namespace Android.Graphics
{
    /// <summary>An ARGB colour.</summary>
    public struct Color
    {
        readonly int argb;

        internal Color(int argb) { this.argb = argb; }

        public static explicit operator int(Color color) => color.argb;
    }

    [Flags]
    public enum PaintFlags
    {
        UnderlineText = 0x8,
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }

    public class Typeface : Java.Lang.Object
    {
        internal Typeface(string family, TypefaceStyle style) { Family = family; Style = style; }

        internal string Family { get; }
        internal TypefaceStyle Style { get; }

        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path) =>
            new Typeface(path, TypefaceStyle.Normal);

        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface(family?.Family, style);
    }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;

        public float ExactCenterX() => (Left + Right) * 0.5f;
    }

    public class PathEffect : Java.Lang.Object { }

    public class CornerPathEffect : PathEffect
    {
        public CornerPathEffect(float radius) { }
    }

    public class Shader : Java.Lang.Object
    {
        public enum TileMode
        {
            Clamp = 0,
        }
    }

    public class LinearGradient : Shader
    {
        public LinearGradient(float x0, float y0, float x1, float y1, int[] colors, float[] positions, TileMode tile) { }
    }

    public class Path : Java.Lang.Object
    {
        public void Reset() { }
        public void MoveTo(float x, float y) { }
        public void LineTo(float x, float y) { }
        public void Close() { }
    }

    public class Paint : Java.Lang.Object
    {
        public Paint() { }

        public Paint(Paint paint)
        {
            Color = paint.Color;
            AntiAlias = paint.AntiAlias;
            StrokeWidth = paint.StrokeWidth;
            StrokeCap = paint.StrokeCap;
            TextSize = paint.TextSize;
            typeface = paint.typeface;
        }

        Typeface typeface;

        public Color Color { get; set; }
        public bool AntiAlias { get; set; }
        public float StrokeWidth { get; set; }
        public Cap StrokeCap { get; set; }
        public float TextSize { get; set; } = 12;

        public void SetStyle(Style style) { }

        public PathEffect SetPathEffect(PathEffect effect) => effect;

        public Shader SetShader(Shader shader) => shader;

        public Typeface SetTypeface(Typeface typeface) => this.typeface = typeface;

        public float MeasureText(string text) => (text?.Length ?? 0) * TextSize * 0.5f;

        /// <summary>
        /// Gives a box from minus the text size (rounded up) to the baseline, half the text size
        /// wide per character, not the glyphs' tight bounds as Android does: 4 characters at size
        /// 12 give Left 0, Top -12, Right 24, Bottom 0.
        /// </summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            bounds.Left = 0;
            bounds.Top = (int)-Math.Ceiling(TextSize);
            bounds.Right = (int)Math.Ceiling((end - start) * TextSize * 0.5f);
            bounds.Bottom = 0;
        }

        public enum Cap
        {
            Butt = 0,
            Square = 2,
        }

        public enum Style
        {
            Fill = 0,
            Stroke = 1,
        }
    }

    public class Canvas : Java.Lang.Object
    {
        /// <summary>
        /// Width and Height have no setter and stay 0 in this stub, while Android reports the size
        /// of the canvas's bitmap or view.
        /// </summary>
        public int Width { get; }
        public int Height { get; }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) { }
        public void DrawPath(Path path, Paint paint) { }
        public void Rotate(float degrees, float px, float py) { }
    }

    public sealed class Bitmap : Java.Lang.Object { }

    public static class BitmapFactory
    {
        /// <summary>
        /// Returns an empty Bitmap for any id here, whereas Android returns null when the resource
        /// cannot be decoded.
        /// </summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => new Bitmap();
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public virtual void SetTintList(Android.Content.Res.ColorStateList tint) { }
    }
}
