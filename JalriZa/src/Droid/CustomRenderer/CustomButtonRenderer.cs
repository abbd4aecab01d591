/*
 * Android renderer for the shared CustomButton control. When an element is attached, it applies
 * the button's font in its bold/italic style, stops Android from upper-casing the text, fades the
 * background for the disabled state, swaps the colors for the negative style and sets single-line
 * truncation. Each group of steps runs in its own try block, so an exception is written to the
 * console and the later groups still run. Later changes to IsEnabled, IsNegative or LineBreakMode
 * re-run the matching private update method against the same Element and Control.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using JalriZa.Droid.CustomRenderer;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(JalriZa.PCL.CustomButton), typeof(CustomButtonRenderer))]
namespace JalriZa.Droid.CustomRenderer
{
    public class CustomButtonRenderer : ButtonRenderer
    {
        /// <summary>
        /// base.OnElementChanged must run first because it creates the native Control that every
        /// step below styles.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);
            var button = (JalriZa.PCL.CustomButton)Element;
            try
            {


                // Both flags are read separately so that a combined Bold|Italic value maps to
                // TypefaceStyle.BoldItalic, not to just one of the two.
                var useBold = button.FontAttributes.HasFlag(FontAttributes.Bold);
                var useItalic = button.FontAttributes.HasFlag(FontAttributes.Italic);
                var typeface = button.Font.ToTypeface();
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

                // Android buttons show their text in capitals by default, so this keeps the text
                // in the case it was given.
                Control.SetAllCaps(false);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }

            // UpdateEnabled runs before UpdateNegative, so the negative swap works with the
            // background after its alpha has been set.
            try
            {
                UpdateEnabled();
                if (button.IsNegative)
                {
                    UpdateNegative();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }

            try
            {
                UpdateLineBreakMode();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Always forces a single line. Only the three listed strings set an ellipsis position; any
        /// other value, including null, leaves Ellipsize unchanged.
        /// </summary>
        private void UpdateLineBreakMode()
        {
            var button = (JalriZa.PCL.CustomButton)Element;
            Control.SetSingleLine(true);
            switch (button.LineBreakMode)
            {
                case "TailTruncation":
                    Control.Ellipsize = TextUtils.TruncateAt.End;
                    break;
                case "HeadTruncation":
                    Control.Ellipsize = TextUtils.TruncateAt.Start;
                    break;
                case "MiddleTruncation":
                    Control.Ellipsize = TextUtils.TruncateAt.Middle;
                    break;
            }
        }

        /// <summary>
        /// Swaps the background and text colors and draws a 3-wide border in the old background
        /// color. For example, white text on blue becomes blue text on a white background with a
        /// blue border. Each call swaps the two colors again.
        /// </summary>
        private void UpdateNegative()
        {
            //Negative
            var button = (JalriZa.PCL.CustomButton)Element;
            var formsBackgroundColor = button.BackgroundColor;
            var formsTextColor = button.TextColor;
            button.BorderWidth = 3;
            button.BorderColor = formsBackgroundColor;
            button.TextColor = formsBackgroundColor;
            button.BackgroundColor = formsTextColor;
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // The three checks are independent, so one property change runs only the update that
            // matches its name.
            if (e.PropertyName == Xamarin.Forms.Button.IsEnabledProperty.PropertyName)
            {
                UpdateEnabled();
            }
            if (e.PropertyName == JalriZa.PCL.CustomButton.IsNegativeProperty.PropertyName)
            {
                UpdateNegative();
            }
            if (e.PropertyName == JalriZa.PCL.CustomButton.LineBreakModeProperty.PropertyName)
            {
                UpdateLineBreakMode();
            }
        }

        /// <summary>
        /// Keeps the background's RGB and sets its alpha to 1.0 when enabled or 0.6 when disabled.
        /// For example, opaque red (1,0,0,1) becomes (1,0,0,0.6) when disabled. A default (unset)
        /// background is left alone, and the text color is applied to the native view in both
        /// cases.
        /// </summary>
        private void UpdateEnabled()
        {
            var button = (JalriZa.PCL.CustomButton)Element;
            var formsRedColor = button.BackgroundColor.R;
            var formsGreenColor = button.BackgroundColor.G;
            var formsBlueColor = button.BackgroundColor.B;
            var formsIsEnabled = button.IsEnabled ? 1.0 : 0.6;
            if (!button.BackgroundColor.IsDefault)
            {
                button.BackgroundColor = Xamarin.Forms.Color.FromRgba(formsRedColor, formsGreenColor, formsBlueColor, formsIsEnabled);
            }

            (Control as TextView).SetTextColor(button.TextColor.ToAndroid());
        }
    }
}
