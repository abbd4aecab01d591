/*
 * Android renderer for the shared CustomEntry control. When an element is attached, it can add an
 * all-caps input filter and sets the native background, a font loaded from the app's assets, and
 * padding. Its Draw override then paints up to four border lines from BorderSize and BorderColor.
 * The asset font is applied again whenever IsPassword changes.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using JalriZa.Droid.CustomRenderer;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(JalriZa.PCL.CustomEntry), typeof(CustomEntryRenderer))]
namespace JalriZa.Droid.CustomRenderer
{
    public class CustomEntryRenderer : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // Clears the will-not-draw flag so that the Draw override below, which paints the
            // borders, is called for this view.
            SetWillNotDraw(false);
            Invalidate();

            try
            {
                // Styling is skipped when the element is being detached (NewElement null) or no
                // native control exists yet.
                if (Control != null && e.NewElement != null)
                {
                    var customEntry = (JalriZa.PCL.CustomEntry)Element;

                    try
                    {
                        if (customEntry.AllCaps)
                        {
                            // The existing input filters are copied and the caps filter is
                            // appended, so filters set earlier, such as a length limit, stay in
                            // effect. A failure here is ignored so that the rest of the styling
                            // still runs.
                            var arraList = ((Control as EditText).GetFilters()).ToArray().ToList();
                            arraList.Add(new Android.Text.InputFilterAllCaps());
                            (Control as EditText).SetFilters(arraList.ToArray());
                        }
                    }
                    catch (Exception)
                    {
                    }

                    (Control as EditText).SetBackgroundColor(customEntry.BackgroundColor.ToAndroid());
                    updateFont(customEntry);

                    // Convert.ToInt32 rounds each Thickness side to the nearest integer. The
                    // values go to SetPadding without a density conversion, so they act as raw
                    // pixels.
                    var paddingLeft = Convert.ToInt32(customEntry.Padding.Left);
                    var paddingTop = Convert.ToInt32(customEntry.Padding.Top);
                    var paddingRight = Convert.ToInt32(customEntry.Padding.Right);
                    var paddingBottom = Convert.ToInt32(customEntry.Padding.Bottom);
                    (Control as EditText).SetPadding(paddingLeft, paddingTop, paddingRight, paddingBottom);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each side is drawn only when its width is above zero, and the paint's stroke width is
        /// reset before each side. A line is centred half its width in from the edge, so the whole
        /// stroke stays inside the canvas. For example, a Top of 4 draws at y=2 and covers y 0 to
        /// 4.
        /// </summary>
        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            var element = (JalriZa.PCL.CustomEntry)Element;
            var borders = element.BorderSize;

            Paint paint = new Paint()
            {
                Color = element.BorderColor.ToAndroid(),
                AntiAlias = true,
                StrokeWidth = (float)borders.Top,
                StrokeCap = Paint.Cap.Butt
            };
            Int32 ch = canvas.Height;
            Int32 cw = canvas.Width;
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
        /// FontFamily is read as "file#name", and only the part before '#' is used as the asset
        /// path. A null FontFamily does nothing; an empty first part keeps the current typeface but
        /// still moves the cursor to the end of the text.
        /// </summary>
        private void updateFont(JalriZa.PCL.CustomEntry element)
        {
            var fonts = element.FontFamily?.Split('#');
            if (fonts != null)
            {
                if (fonts.Length > 0)
                {
                    if (String.IsNullOrEmpty(fonts[0]) == false)
                    {
                        // The typeface is created from the asset each time this method runs; it is
                        // not cached.
                        Typeface typeface = Typeface.CreateFromAsset(Forms.Context.Assets, fonts[0]);

                        var useBold = element.FontAttributes.HasFlag(FontAttributes.Bold);
                        var useItalic = element.FontAttributes.HasFlag(FontAttributes.Italic);
                        if (useBold & useItalic)
                        {
                            (Control as EditText).SetTypeface(typeface, TypefaceStyle.BoldItalic);
                        }
                        else if (useBold)
                        {
                            (Control as EditText).SetTypeface(typeface, TypefaceStyle.Bold);
                        }
                        else if (useItalic)
                        {
                            (Control as EditText).SetTypeface(typeface, TypefaceStyle.Italic);
                        }
                        else
                        {
                            (Control as EditText).SetTypeface(typeface, TypefaceStyle.Normal);
                        }
                    }

                    //Position to end
                    (Control as EditText).SetSelection((Control as EditText).Text.Length);
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            var element = (JalriZa.PCL.CustomEntry)Element;
            // Only a change of IsPassword re-applies the asset typeface and the cursor position.
            if (e.PropertyName == Entry.IsPasswordProperty.PropertyName)
            {
                updateFont(element);
            }
        }
    }
}
