/*
 * Replaces the BoxView drawing of a CustomSeparator with a line in StrokeColor whose shape depends
 * on SeparatorStyle. The value "dashed" gives short dashes, "dotted" gives finer short marks, and
 * any other value, null included, gives a straight line with a V-shaped notch at the centre.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using JalriZa.PCL;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(JalriZa.PCL.CustomSeparator), typeof(JalriZa.Droid.CustomRenderer.CustomSeparatorRenderer))]
namespace JalriZa.Droid.CustomRenderer
{
    public class CustomSeparatorRenderer : BoxRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<BoxView> e)
        {
            base.OnElementChanged(e);
            SetWillNotDraw(false);
            Invalidate();
        }

        public override void Draw(Canvas canvas)
        {
            // The drawing rectangle supplies the width and height used below. base.Draw is not
            // called, so only these lines are painted.
            Android.Graphics.Rect rect = new Android.Graphics.Rect();
            this.GetDrawingRect(rect);
            if (Element is PCL.CustomSeparator element)
            {
                Paint p = new Paint
                {
                    Color = element.StrokeColor.ToAndroid(),
                    AntiAlias = true,
                    StrokeWidth = 6f,
                    StrokeCap = Paint.Cap.Square
                };
                float height = rect.Height();
                float width = rect.Width();
                // The style match is exact and case-sensitive, so "Dashed" falls through to the
                // notched line.
                if ("dashed".Equals(element.SeparatorStyle))
                {
                    p.StrokeWidth =(float) 3.0;
                    // Dashes are 5 long and start every 15, which leaves gaps of 10. For example,
                    // a width of 40 gives dashes starting at 0, 15 and 30.
                    for (float steps = 0; steps < width; steps += 15)
                    {
                        canvas.DrawLine(steps, 0f, steps + 5, 0f, p);
                    }
                }
                else if ("dotted".Equals(element.SeparatorStyle))
                {
                    p.StrokeWidth = 1.0f;
                    // Marks are 5 long and start every 10, with a stroke width of 1.
                    for (float step = 0; step < width; step += 10)
                    {
                        canvas.DrawLine(step, 0f, step + 5, 0f, p);
                    }

                }
                else
                {
                    // The notch spans 3% of the width on either side of the centre and dips to the
                    // full height. For example, with a width of 200 and a centre of 100, the line
                    // runs flat to 94, down to (100, height), back up to 106, and then flat to
                    // 200.
                    float centerX = rect.ExactCenterX();
                    float AccentOneX = centerX - (width * 0.03f);
                    float AccentTwoX = centerX + (width * 0.03f);
                    canvas.DrawLine(0, 0f, AccentOneX, 0f, p);
                    canvas.DrawLine(AccentOneX, 0f, (float)centerX, height, p);
                    canvas.DrawLine((float)centerX, height, AccentTwoX, 0f, p);
                    canvas.DrawLine(AccentTwoX, 0f, width, 0f, p);
                }
            }
        }
    }
}
