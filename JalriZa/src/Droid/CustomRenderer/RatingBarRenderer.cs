/*
 * Renders the shared RatingBar as a horizontal row of StarView children, one per step, each with
 * weight 1 so the row splits into NumberOfSteps equal slots. A touch becomes a rating taken from
 * its horizontal position inside the control, rounded by Precision, clamped and written to
 * Element.Rating. Each star is handed that rating, and changes to the rating or to any listed
 * appearance property rebuild all stars.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using JalriZa.Droid.CustomRenderer;
using JalriZa.PCL;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;
using RatingBar = JalriZa.PCL.RatingBar;

[assembly: ExportRenderer(typeof(JalriZa.PCL.RatingBar), typeof(RatingBarRenderer))]

namespace JalriZa.Droid.CustomRenderer
{
    public class RatingBarRenderer : ViewRenderer<RatingBar, LinearLayout>
    {
        public RatingBarRenderer(Context context) : base(context)
        {
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // A touch is mapped linearly across the control's width. For example, with width 500,
            // 5 steps and a touch 230 px from the left edge, the raw rate is 2.3.
            var width = Control.MeasuredWidth;
            int[] locations = { 0, 0 };
            Control.GetLocationInWindow(locations);

            // RawX is a screen coordinate. Subtracting the control's window x gives the offset
            // within the control, which assumes the window sits at the screen's left edge.
            float x = e.RawX - locations[0];

            var rate = x * Element.NumberOfSteps / width;
            switch (Element.Precision)
            {
                // Precision 1 snaps the rate to halves: for example, 2.3 becomes Math.Round(4.6) /
                // 2 = 2.5. Math.Round uses banker's rounding, so 1.25 becomes 2 / 2 = 1.0.
                case 1: //half
                    rate = (float)(Math.Round(rate * 2) / 2);
                    break;
                // Precision 2 snaps to whole steps with midpoints rounded up, so 2.3 becomes 2 and
                // 2.5 becomes 3. Any other value keeps the raw rate.
                case 2: //full
                    rate = (float)Math.Round(rate, 0, MidpointRounding.AwayFromZero);
                    break;
                default:
                    break;
            }
            // The rate is clamped between MinimumValue and
            // NumberOfSteps.
            if (rate < Element.MinimumValue)
                rate = Element.MinimumValue;
            if (rate > Element.NumberOfSteps)
                rate = Element.NumberOfSteps;
            Element.Rating = rate;

            // Returning true consumes down, move and up events, so dragging keeps updating the
            // rating.
            return true;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<RatingBar> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                SetNativeControl(new LinearLayout(Context));
                Control.Orientation = Orientation.Horizontal;
                Control.WeightSum = Element.NumberOfSteps;
                // Raising the rating here fires a property change, which rebuilds the stars
                // because Control already exists.
                if (Element.Rating < Element.MinimumValue)
                    Element.Rating = Element.MinimumValue;
                setupButtons();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == RatingBar.RatingProperty.PropertyName ||
                e.PropertyName == RatingBar.NumberOfStepsProperty.PropertyName ||
                e.PropertyName == RatingBar.MinimumValueProperty.PropertyName ||
                e.PropertyName == RatingBar.StrokeColorProperty.PropertyName ||
                e.PropertyName == RatingBar.SelectedColorProperty.PropertyName ||
                e.PropertyName == RatingBar.RadiusProperty.PropertyName ||
                e.PropertyName == RatingBar.StrokeSizeProperty.PropertyName ||
                e.PropertyName == RatingBar.UnselectedColorProperty.PropertyName)
            {
                setupButtons();
            }
        }

        private void setupButtons()
        {
            // Old stars are removed first, so every rebuild starts from an empty row.
            Control.RemoveAllViews();
            for (int i = 0; i < Element.NumberOfSteps; i++)
            {
                var star = new StarView(Context,
                    i,
                    Element.Precision,
                    Element.StrokeColor.ToAndroid(),
                    Element.SelectedColor.ToAndroid(),
                    Element.UnselectedColor.ToAndroid(),
                    Element.StrokeSize,
                    Element.Radius,
                    Element.Rating);

                // A value of -1 means match parent in both directions, and a weight of 1 against
                // WeightSum = NumberOfSteps gives each star an equal share.
                star.LayoutParameters = new LinearLayout.LayoutParams(-1, -1, 1);
                star.Enabled = false;
                Control.AddView(star);
            }
        }
    }
}
