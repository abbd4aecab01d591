/*
 * Customises the Android editor for a CustomEditor. On element change it can add an all-caps input
 * filter and applies the background colour, a font loaded from assets, padding and a hint. Draw
 * then strokes a border on each edge sized by BorderSize, the same way the content view renderer
 * does. updateFont runs during setup and, at its end, puts the cursor after the existing text.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using JalriZa.PCL;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(JalriZa.PCL.CustomEditor), typeof(JalriZa.Droid.CustomRenderer.CustomEditorRenderer))]
namespace JalriZa.Droid.CustomRenderer
{
    public class CustomEditorRenderer : EditorRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {

            base.OnElementChanged(e);

            SetWillNotDraw(false);
            Invalidate();

            // Any exception thrown during setup is caught and ignored, so whatever was applied
            // before the failure stays in place.
            try
            {

                // Control is null before the native view exists, and NewElement is null when the
                // element is being detached. In either case setup is skipped.
                if (Control != null && e.NewElement != null)
                {

                    var element = (CustomEditor)Element;
                    try
                    {
                        if (element.AllCaps)
                        {

                            // The existing filters are copied and the all-caps filter is appended,
                            // so filters already set on the view, such as a length limit, keep
                            // working.
                            List<IInputFilter> currentFilters = ((TextView)Control).GetFilters().ToArray().ToList();
                            currentFilters.Add(new InputFilterAllCaps());
                            ((TextView)Control).SetFilters(currentFilters.ToArray());


                        }
                    }
                    catch(Exception)
                    {
                    }
                    Control.SetBackgroundColor(element.BackgroundColor.ToAndroid());

                    updateFont(element);

                    // Padding values are rounded to whole numbers and passed to SetPadding as raw
                    // pixels with no density scaling. Convert.ToInt32 rounds halves to even, so
                    // 2.5 becomes 2 and 3.5 becomes 4.
                    int left = Convert.ToInt32(element.Padding.Left);
                    int top = Convert.ToInt32(element.Padding.Top);
                    int right = Convert.ToInt32(element.Padding.Right);
                    int bottom = Convert.ToInt32(element.Padding.Bottom);

                    Control.SetPadding(left, top, right, bottom);
                    ((TextView)Control).Hint = element.Hint;
                }
            }
            catch (Exception e2)
            {
              
            }

         
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);

            CustomEditor element = (CustomEditor)Element;
       
            // Each edge is stroked only when its thickness is positive, and is inset by half its
            // width. For example, Right = 6 on a 300-wide canvas draws at x = 297.
            Xamarin.Forms.Thickness outerBorder = element.BorderSize;

            Paint p = new Paint
            {
                Color = element.BorderColor.ToAndroid(),
                AntiAlias = true,
                StrokeWidth = (float)outerBorder.Top,
                StrokeCap = Paint.Cap.Butt
            };
            float height = canvas.Height;
            float width = canvas.Width;
            float left = 0 + (float)outerBorder.Left / 2;
            float top = 0 + (float)outerBorder.Top / 2;
            float bottom = canvas.Height - (float)(outerBorder.Bottom / 2);
            float right = canvas.Width - (float)(outerBorder.Right / 2);
            #region Top border
            if (outerBorder.Top > 0)
            {
                canvas.DrawLine(0f, top, width, top, p);
            }
            #endregion
            #region Right border
            p.StrokeWidth = (float)outerBorder.Right;
            if (outerBorder.Right > 0)
            {
                canvas.DrawLine(right, 0f, right, height, p);
            }
            #endregion
            #region Bottom
            p.StrokeWidth = (float)outerBorder.Bottom;
            if (outerBorder.Bottom > 0)
            {
                canvas.DrawLine(width, bottom, 0f, bottom, p);
            }
            #endregion
            #region Left
            p.StrokeWidth = (float)outerBorder.Left;
            if (outerBorder.Left > 0)
            {
                canvas.DrawLine(left, height, left, 0f, p);
            }
            #endregion
        }

        /// <summary>
        /// FontFamily is split on '#' and the part before it is used as the asset path. For
        /// example, "Fonts/A.ttf#A" loads "Fonts/A.ttf". An empty first part leaves the current
        /// typeface unchanged.
        /// </summary>
        private void updateFont(PCL.CustomEditor element)
        {
            // A null FontFamily gives null here, so no font is loaded.
            string[] fonts = element.FontFamily?.Split('#');
            if (fonts != null && fonts.Length > 0 && !string.IsNullOrEmpty(fonts[0]))
            {
                Typeface typeRegular = Typeface.CreateFromAsset(Forms.Context.Assets, fonts[0]);

                // FontAttributes is a flags value, so Bold and Italic are tested separately and
                // then combined into a single TypefaceStyle.
                bool isBold = element.FontAttributes.HasFlag(FontAttributes.Bold);
                bool isItalic = element.FontAttributes.HasFlag(FontAttributes.Italic);
                if (isBold && isItalic)
                {
                    Control.SetTypeface(typeRegular, Android.Graphics.TypefaceStyle.BoldItalic);
                }
                else if (isBold)
                {
                    Control.SetTypeface(typeRegular, Android.Graphics.TypefaceStyle.Bold);
                }
                else if (isItalic)
                {
                    Control.SetTypeface(typeRegular, Android.Graphics.TypefaceStyle.Italic);
                }
                else
                {
                    Control.SetTypeface(typeRegular, Android.Graphics.TypefaceStyle.Normal);
                }
            }
            // This runs whether or not a font was applied. It moves the caret to the end of the
            // current text.
            Control.SetSelection(Control.Text.Length);
        }

    }
}
