/*
 * Text span that draws and measures its range with the typeface and size of one Xamarin.Forms
 * Font. CustomLabelRenderer puts it in place of the library's own font spans. The typeface is
 * built once in the constructor, and the same paint changes are applied both when the text is
 * measured and when it is drawn.
 */
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using FontStyle = Android.Graphics.TypefaceStyle;

namespace JalriZa.Droid.CustomRenderer
{
    public class CustomSpan : MetricAffectingSpan
    {
        private readonly Typeface _typeFace;
        private readonly TextView _textView;
        private Font _font;

        public CustomSpan(TextView textView, Label label, Font font)
        {
            _textView = textView;
            _font = font;
            _typeFace = font.ToTypeface();

            // Bold is applied first. If the font is also italic, the second Create turns the bold
            // typeface into BoldItalic, not plain Italic.
            if (font.FontAttributes.HasFlag(FontAttributes.Bold))
            {
                _typeFace = Typeface.Create(_typeFace, FontStyle.Bold);
            }

            if (font.FontAttributes.HasFlag(FontAttributes.Italic))
            {
                _typeFace = Typeface.Create(_typeFace, font.FontAttributes.HasFlag(FontAttributes.Bold) ? FontStyle.BoldItalic : FontStyle.Italic);
            }
        }

        /// <summary>
        /// Drawing and measuring use the same method so that the laid-out width matches the drawn
        /// text.
        /// </summary>
        public override void UpdateDrawState(TextPaint paint)
        {
            ApplyCustomTypeFace(paint);
        }

        public override void UpdateMeasureState(TextPaint paint)
        {
            ApplyCustomTypeFace(paint);
        }

        private void ApplyCustomTypeFace(Paint paint)
        {
            paint.SetTypeface(_typeFace);
            // The font's scaled size is treated as sp and turned into pixels with the text view's
            // display metrics.
            paint.TextSize = TypedValue.ApplyDimension(ComplexUnitType.Sp, _font.ToScaledPixel(), _textView.Resources.DisplayMetrics);
        }
    }
}
