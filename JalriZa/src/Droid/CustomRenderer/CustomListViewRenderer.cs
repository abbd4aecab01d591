/*
 * Draws a border along each edge of a CustomListView and turns on nested scrolling for the native
 * list. OnElementChanged enables drawing, which is required for the Draw override to show. Draw
 * strokes the top, right, bottom and left edges with one Paint, using each BorderSize side as the
 * width for that edge and BorderColor for all of them.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using JalriZa.PCL;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(JalriZa.PCL.CustomListView), typeof(JalriZa.Droid.CustomRenderer.CustomListViewRenderer))]
namespace JalriZa.Droid.CustomRenderer
{
    public class CustomListViewRenderer : ListViewRenderer
    {
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged(e);
            SetWillNotDraw(false);
            Invalidate();
            var element = (CustomListView)Element;
            try
            {
               // Nested scrolling lets the list scroll together with a scrolling parent. If
               // setting it throws, the exception is ignored and the list keeps its default
               // behaviour.
               Control.NestedScrollingEnabled = true;
            }
            catch
            {
            }
        }
    public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            CustomListView element = (CustomListView)Element;

            Rect rect = new Rect();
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
            // Each stroke is centred on its coordinate, so every edge is inset by half its width
            // to stay inside the canvas. For example, Bottom = 2 on a 100-high canvas places the
            // line at y = 99.
            float left = 0 + (float)outerBorder.Left / 2;
            float top = 0 + (float)outerBorder.Top / 2;
            float bottom = canvas.Height - (float)(outerBorder.Bottom / 2);
            float right = canvas.Width - (float)(outerBorder.Right / 2);
            #region Top border
            if (outerBorder.Top > 0)
            {
                canvas.DrawLine(0f, top, width, top, pborder);
            }
            #endregion
            #region Right border
            // The shared Paint is given each edge's own width before that edge is drawn. Edges
            // whose thickness is zero or negative are not drawn.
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
                // Horizontal lines span the full width, so their ends overlap the vertical edges
                // at the corners.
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
