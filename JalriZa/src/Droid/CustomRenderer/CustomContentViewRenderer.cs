/*
 * Paints a border line along each edge of a CustomContentView, using BorderSize for each edge's
 * stroke width and BorderColor for all four edges. OnElementChanged turns drawing on so that Draw
 * runs, and Draw then strokes the top, right, bottom and left edges in that order with one shared
 * Paint.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using JalriZa.PCL;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(JalriZa.PCL.CustomContentView), typeof(JalriZa.Droid.CustomRenderer.CustomContentViewRenderer))]
namespace JalriZa.Droid.CustomRenderer
{
    class CustomContentViewRenderer : ViewRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);
            // This clears the flag that lets Android skip this view's own drawing. Without it the
            // border painted in Draw may never appear.
            SetWillNotDraw(false);
            Invalidate();
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            CustomContentView element = (CustomContentView)Element;

            Android.Graphics.Rect rect = new Android.Graphics.Rect();
            GetDrawingRect(rect);
            Paint pborder = null;
            Xamarin.Forms.Thickness outerBorder = element.BorderSize;

            pborder = new Paint
            {
                Color = element.BorderColor.ToAndroid(),
                AntiAlias = true,
                StrokeWidth = (float)outerBorder.Top,
                StrokeCap = Paint.Cap.Butt
            };
           

            float height = canvas.Height;
            float width = canvas.Width;
            // A line's stroke is centred on its coordinate, so each edge is moved inward by half
            // its width to keep the whole stroke inside the canvas. For example, Top = 4 gives top
            // = 2, and the stroke covers 0 to 4.
            float left = 0 + (float)outerBorder.Left / 2;
            float top = 0 + (float)outerBorder.Top / 2;
            float bottom = canvas.Height - (float)(outerBorder.Bottom / 2);
            float right = canvas.Width - (float)(outerBorder.Right / 2);
            #region Top border
            if (outerBorder.Top > 0)
            {
                // Horizontal edges run the full width, so they overlap the side lines at the
                // corners.
                canvas.DrawLine(0f, top, width, top, pborder);
            }
            #endregion
            #region Right border
            // The Paint is shared by all four edges, so the stroke width must be reset before each
            // edge is drawn. An edge of 0 or less is skipped.
            pborder.StrokeWidth = (float)outerBorder.Right;
            if (outerBorder.Right > 0)
            {
                canvas.DrawLine(right, 0f, right, height, pborder);
            }
            #endregion
            #region Bottom
            pborder.StrokeWidth = (float)outerBorder.Bottom;
            if (outerBorder.Bottom > 0)
            {
                canvas.DrawLine(width, bottom, 0f, bottom, pborder);
            }
            #endregion
            #region Left
            pborder.StrokeWidth = (float)outerBorder.Left;
            if (outerBorder.Left > 0)
            {
                canvas.DrawLine(left, height, left, 0f, pborder);
            }
            #endregion
        }

    }
}
