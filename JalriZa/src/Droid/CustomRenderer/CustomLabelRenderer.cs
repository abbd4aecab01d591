/*
 * Android renderer for the shared CustomLabel control, adding borders, underline, padding, a
 * one-line auto-fit mode, a minimum height and per-span fonts to the standard label.
 * OnElementChanged applies the starting style, then replaces the formatted-text font spans with
 * CustomSpan instances. Draw applies MaxLines and paints the borders. OnSizeChanged shrinks the
 * text to fit when ForceOneLine is set and raises HeightRequest to MinimumHeightRequest. Property
 * changes re-run the underline and span steps, and ForceOneLine decides whether MaxLines or the
 * single-line fit applies.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using JalriZa.Droid.CustomRenderer;
using System;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Debug = System.Diagnostics.Debug;
using Typeface = Android.Graphics.Typeface;
using Xamarin.Forms.Internals;
using FontStyle = Android.Graphics.TypefaceStyle;

[assembly: ExportRenderer(typeof(JalriZa.PCL.CustomLabel), typeof(CustomLabelRenderer))]
namespace JalriZa.Droid.CustomRenderer
{
    class CustomLabelRenderer : LabelRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            // Clears the will-not-draw flag so that the Draw override, which paints the borders,
            // is called.
            SetWillNotDraw(false);
            Invalidate();

            var customLabel = (JalriZa.PCL.CustomLabel)Element;
            try
            {

                var useBold = customLabel.FontAttributes.HasFlag(FontAttributes.Bold);
                var useItalic = customLabel.FontAttributes.HasFlag(FontAttributes.Italic);
                var typeface = customLabel.Font.ToTypeface();
                if (useBold & useItalic)
                {
                    Control.SetTypeface(typeface, TypefaceStyle.BoldItalic);
                }
                else if (useBold)
                {
                    Control.SetTypeface(typeface, TypefaceStyle.Bold);
                }
                else if (useItalic)
                {
                    Control.SetTypeface(typeface, TypefaceStyle.Italic);
                }
                else
                {
                    Control.SetTypeface(typeface, TypefaceStyle.Normal);
                }

                if (customLabel.IsUnderline)
                {
                    // Underline is only added here. Removing it is handled in
                    // OnElementPropertyChanged.
                    Control.PaintFlags |= PaintFlags.UnderlineText;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }

            // A forced one-line label is centred vertically. Its text size is fitted later, in
            // OnSizeChanged, once the width and height are known.
            if (customLabel != null && customLabel.ForceOneLine)
            {
                Control.Gravity = GravityFlags.CenterVertical;
                Control.SetMaxLines(1);
            }

            try
            {
                // Convert.ToInt32 rounds each side, and the values are used as raw pixels without
                // a density conversion.
                var paddingLeft = Convert.ToInt32(customLabel.Padding.Left);
                var paddingTop = Convert.ToInt32(customLabel.Padding.Top);
                var paddingRight = Convert.ToInt32(customLabel.Padding.Right);
                var paddingBottom = Convert.ToInt32(customLabel.Padding.Bottom);
                Control.SetPadding(paddingLeft, paddingTop, paddingRight, paddingBottom);
            }
            catch
            {
            }

            // Runs after the base renderer has built Control.TextFormatted from the element's
            // FormattedText, because it rewrites those spans.
            UpdateFormattedText();
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);

            var label = (JalriZa.PCL.CustomLabel)Element;

            try
            {
                // MaxLines and end ellipsis are set on every draw, but only for a positive
                // MaxLines on a label that is not forced to one line.
                var maxLines = label.MaxLines;
                if (maxLines > 0 && label.ForceOneLine == false)
                {
                    Control.SetMaxLines(maxLines);
                    Control.Ellipsize = TextUtils.TruncateAt.End;
                }
            }
            catch
            {
                // ignored
            }


            var borders = label.BorderSize;

            Paint paint = new Paint()
            {
                Color = label.BorderColor.ToAndroid(),
                AntiAlias = true,
                StrokeWidth = (float)borders.Top,
                StrokeCap = Paint.Cap.Butt
            };
            Int32 ch = canvas.Height;
            Int32 cw = canvas.Width;
            // Each border line is placed half its width in from the edge so the stroke stays
            // inside the canvas. For example, a Bottom of 6 on a 100-pixel-high canvas draws at
            // y=97.
            float l = 0 + (float)borders.Left / 2;
            float t = 0 + (float)borders.Top / 2;
            float b = canvas.Height - (float)borders.Bottom / 2;
            float r = canvas.Width - (float)borders.Right / 2;

            if (borders.Top > 0)
            {
                canvas.DrawLine(0, t, cw, t, paint);
            }
            paint.StrokeWidth = (float)borders.Right;
            if (borders.Right > 0)
            {
                canvas.DrawLine(r, 0, r, ch, paint);
            }
            paint.StrokeWidth = (float)borders.Bottom;
            if (borders.Bottom > 0)
            {
                canvas.DrawLine(cw, b, 0, b, paint);
            }
            paint.StrokeWidth = (float)borders.Left;
            if (borders.Left > 0)
            {
                canvas.DrawLine(l, ch, l, 0, paint);
            }
        }

        /// <summary>
        /// Setting Text to its own value makes the TextView take its content again, which refreshes
        /// the displayed text after a child's drawable state changes.
        /// </summary>
        public override void ChildDrawableStateChanged(Android.Views.View child)
        {
            base.ChildDrawableStateChanged(child);
            Control.Text = Control.Text;
        }

        /// <summary>
        /// Finds every span of the non-public Xamarin.Forms FontSpan type by reflection and
        /// replaces it with a CustomSpan. The CustomSpan keeps the same start, end and flags, so
        /// only the typeface and size handling changes. Spans are replaced only when the span's
        /// font or the label has a font family. Any failure, such as the nested type not being
        /// found, is swallowed and leaves the text as it was.
        /// </summary>
        private void UpdateFormattedText()
        {
            var label = (JalriZa.PCL.CustomLabel)Element;

            try
            {
                if (label.FormattedText != null)
                {
                    var fontSpanType = typeof(FormattedStringExtensions).GetNestedType("FontSpan", BindingFlags.NonPublic);
                    var spanClass = Java.Lang.Class.FromType(fontSpanType);
                    var spannableString = new SpannableString(Control.TextFormatted);
                    var spans = spannableString.GetSpans(0, spannableString.ToString().Length, spanClass);

                    foreach (var span in spans)
                    {
                        var font = (Font)fontSpanType.GetProperty("Font").GetValue(span);
                        if (font.FontFamily != null || Element.FontFamily != null)
                        {
                            var start = spannableString.GetSpanStart(span);
                            var end = spannableString.GetSpanEnd(span);
                            var flags = spannableString.GetSpanFlags(span);

                            spannableString.RemoveSpan(span);

                            var customSpan = new CustomSpan(Control, Element, font);

                            spannableString.SetSpan(customSpan, start, end, flags);
                        }
                    }

                    // The edited copy is assigned back and a new layout is requested, because the
                    // new spans can change how wide the text is.
                    Control.TextFormatted = spannableString;
                    Control.ForceLayout();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// With ComplexUnitType.Px, ApplyDimension returns the value unchanged. Control.TextSize is
        /// already in pixels, so the search below starts from the current pixel size.
        /// </summary>
        private static float ConvertSpToPixels(float sp, Context context)
        {
            return TypedValue.ApplyDimension(ComplexUnitType.Px, sp, context.Resources.DisplayMetrics);
        }

        /// <summary>
        /// MinimumHeightRequest is in device-independent units, so the pixel height h is divided by
        /// the screen density before the two are compared. For example, h=90 at density 3 gives 30;
        /// with a minimum of 40, HeightRequest becomes 40. Nothing changes when the measured height
        /// already meets the minimum.
        /// </summary>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);

            UpdateForceOneLine(w, h);

            var customLabel = (JalriZa.PCL.CustomLabel)Element;
            if (customLabel.MinimumHeightRequest > 0)
            {
                double heightDip = h / Context.Resources.DisplayMetrics.Density;
                var newHeightRequest = Math.Max(heightDip, customLabel.MinimumHeightRequest);
                if (heightDip != newHeightRequest)
                {
                    customLabel.HeightRequest = newHeightRequest;
                }
            }
        }

        /// <summary>
        /// Binary search for the largest text size, between 1 and the current size, at which the
        /// whole text fits in width w and an A–Z/a–z sample fits in height h. The loop stops when
        /// the range is 0.5 pixels or less, and the lower bound is applied. For example, a size of
        /// 40 is first tried at 20.5. Without ForceOneLine, the line limit is lifted instead.
        /// </summary>
        private void UpdateForceOneLine(int w, int h)
        {
            var customLabel = (JalriZa.PCL.CustomLabel)Element;

            try
            {

                if (customLabel.ForceOneLine)
                {
                    Control.SetMaxLines(1);

                    float lowerTextSize = 1;
                    float higherTextSize = ConvertSpToPixels(Control.TextSize, Control.Context);

                    // The search measures with a copy of the control's paint, so the visible text
                    // does not change size until the final SetTextSize.
                    Paint p = new Paint(Control.Paint);
                    var textBounds = new Android.Graphics.Rect();
                    while ((higherTextSize - lowerTextSize) > 0.5f)
                    {
                        var midTextSize = (higherTextSize + lowerTextSize) / 2;
                        p.TextSize = midTextSize;

                        p.GetTextBounds(
                            "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz",
                            0,
                            "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".Length,
                            textBounds);

                        if (p.MeasureText(Control.Text) < w && textBounds.Height() < h)
                        {
                            lowerTextSize = midTextSize;
                        }
                        else
                        {
                            higherTextSize = midTextSize;
                        }
                    }

                    Control.SetTextSize(ComplexUnitType.Px, lowerTextSize);
                }
                else
                {
                    Control.SetMaxLines(int.MaxValue);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {

                base.OnElementPropertyChanged(sender, e);

                // Sets or clears the underline flag to match the new value, leaving the other
                // paint flags as they were.
                if (e.PropertyName == JalriZa.PCL.CustomLabel.IsUnderlineProperty.PropertyName)
                {
                    var customLabel = (JalriZa.PCL.CustomLabel)Element;
                    Control.PaintFlags = customLabel.IsUnderline
                           ? Control.PaintFlags | PaintFlags.UnderlineText
                           : Control.PaintFlags & ~PaintFlags.UnderlineText;
                }

                // Each of these properties can make the base renderer build the formatted text
                // again, so the font spans are replaced again after it.
                if (e.PropertyName == Label.FormattedTextProperty.PropertyName ||
                    e.PropertyName == Label.TextProperty.PropertyName ||
                    e.PropertyName == Label.FontAttributesProperty.PropertyName ||
                    e.PropertyName == Label.FontProperty.PropertyName ||
                    e.PropertyName == Label.FontSizeProperty.PropertyName ||
                    e.PropertyName == Label.FontFamilyProperty.PropertyName ||
                    e.PropertyName == Label.TextColorProperty.PropertyName)
                {
                    UpdateFormattedText();
                }
            }
            catch
            {
            }
            


        }
    }
}
