/*
 * Draws one star of a rating row as a five-pointed outline, then fills it split between the
 * selected and unselected colours. The split point is t, the rating minus this star's position
 * clamped to 0..1. With a rating of 2.5, the star at position 1 is full, position 2 is half filled
 * and position 3 is empty. All values are fixed at construction, so a new rating needs a new
 * StarView.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace JalriZa.Droid.CustomRenderer
{
    public class StarView : View
    {
        private readonly float strokeSize;
        private readonly float radius;
        private readonly Color strokeColor;
        private readonly Color selectedColor;
        private readonly Color unselectedColor;
        private readonly float rating;
        private readonly float position;
        private readonly int precision;

        public float Position
        {
            get { return position; }
        }

        public StarView(Context context, int position, int precision, Color strokeColor, Color selectedColor, Color unselectedColor, float strokeSize, float radius, float rating = 0f) : base(context)
        {
            this.position = position;
            this.precision = precision;
            this.strokeColor = strokeColor;
            this.selectedColor = selectedColor;
            this.unselectedColor = unselectedColor;
            this.strokeSize = strokeSize;
            this.radius = radius;
            this.rating = rating;
        }

        public override void Draw(Canvas canvas)
        {
            Paint strokePaint = new Paint
            {
                Color = strokeColor,
                AntiAlias = true,
                StrokeWidth = strokeSize,
                StrokeCap = Paint.Cap.Square
            };
            strokePaint.SetStyle(Paint.Style.Stroke);

            float t = rating - position;
            if (t < 0f)
                t = 0f;
            if (t > 1f)
                t = 1f;


            var height = canvas.Height;
            var width = canvas.Width;
            float centerX = canvas.Width / 2;
            float centerY = canvas.Height / 2;
            // The star fits the smaller side of the canvas, and the inner vertices at 40% of the
            // outer radius set the depth of the notches. For a 100 x 80 view, the outer radius is
            // 40 and the inner radius is 16.
            float outerRadius = Math.Min(height, width) / 2f;
            float innerRadius = outerRadius * 0.4f;

            int points = 5; // 5 corners!
            double pointsInRadians = 2 * Math.PI / points; // full circle radians divided by number of points

            Android.Graphics.Path p = new Android.Graphics.Path();
            p.Reset();

            // Outer points sit at 36, 108, 180, 252 and 324 degrees. Turning the canvas 90 degrees
            // about its centre moves the point at 180 degrees to the top.
            canvas.Rotate(90, centerX, centerY); // Correctly orientate the shape.
            p.MoveTo((float)(centerX + innerRadius * Math.Cos(0)), (float)(centerY + innerRadius * Math.Sin(0)));
            p.LineTo((float)(centerX + outerRadius * Math.Cos(0 + pointsInRadians / 2)), (float)(centerY + outerRadius * Math.Sin(0 + pointsInRadians / 2)));


            for (int i = 1; i < points; i++) // already did point 1
            {
                p.LineTo((float)(centerX + innerRadius * Math.Cos(pointsInRadians * i)),
                    (float)(centerY + innerRadius * Math.Sin(pointsInRadians * i)));

                p.LineTo((float)(centerX + outerRadius * Math.Cos(pointsInRadians * i + pointsInRadians / 2)),
                    (float)(centerY + outerRadius * Math.Sin(pointsInRadians * i + pointsInRadians / 2)));
            }
            p.Close();


            // CornerPathEffect rounds the corners by the given radius. The same paint keeps this
            // effect for the fill below.
            var p1 = new CornerPathEffect(radius);
            strokePaint.SetPathEffect(p1);
            canvas.DrawPath(p, strokePaint);


            // Each colour appears twice, with both middle stops at t, so the edge is hard rather
            // than blended: 0 to t is selected and t to 1 is unselected.
            var colors = new int[] { (int) selectedColor, (int) selectedColor, (int)unselectedColor, (int)unselectedColor};

            var colorPoints = new float[] {0.0f, t, t, 1.0f};


            // The canvas is still rotated, so this gradient, vertical in local coordinates, runs
            // across the screen and fills from the left side.
            LinearGradient lg = new LinearGradient(0, height, 0, 0, colors, colorPoints, Shader.TileMode.Clamp);

            strokePaint.SetShader(lg);
            strokePaint.SetStyle(Paint.Style.Fill);
            canvas.DrawPath(p, strokePaint);
        }
    }
}
