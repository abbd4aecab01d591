/*
 * Applies the two CustomProgressBar colours to the native Android progress bar when the element is
 * attached: BackgroundTrackColor tints the track and ProgressColor tints the filled part.
 */
using Android.Content;
using Android.Content.Res;
using JalriZa.PCL;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(JalriZa.PCL.CustomProgressBar), typeof(JalriZa.Droid.CustomRenderer.CustomProgressBarRenderer))]
namespace JalriZa.Droid.CustomRenderer
{
    class CustomProgressBarRenderer : ProgressBarRenderer
    {

        protected override void OnElementChanged(ElementChangedEventArgs<ProgressBar> e)
        {
            base.OnElementChanged(e);

            try
            {

                // Setup is skipped while there is no native control or when the element is being
                // detached. Any exception is swallowed, leaving the default colours.
                if (Control != null && e.NewElement != null)
                {

                    var element = (CustomProgressBar)Element;

                    Control.ProgressBackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(element.BackgroundTrackColor.ToAndroid());

                    // The tint is applied to the progress drawable itself, which colours the
                    // filled portion of the bar.
                    Control.ProgressDrawable.SetTintList(Android.Content.Res.ColorStateList.ValueOf(element.ProgressColor.ToAndroid()));
                }
            }
            catch (Exception e2)
            {
                
            }
        }
    }
}
