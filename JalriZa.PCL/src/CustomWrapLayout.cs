/*
 * Arranges child views left to right in rows and starts a new row when the next child would pass
 * the available width. NaiveLayout does all the placement for both measuring and arranging:
 * measuring reports the overall extent, and arranging shifts each computed rectangle by the
 * layout's origin. Each child is measured once with unbounded constraints, and that size is cached
 * until a child's measure or this layout is invalidated. Changing either spacing property also
 * invalidates the layout. Spacing is added after every child, so the reported extent includes one
 * trailing column gap and one trailing row gap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace JalriZa.PCL
{
    public class CustomWrapLayout : Layout<View>
    {
        /// <summary>
        /// Maps each child to its unconstrained size request. OnChildMeasureInvalidated and
        /// InvalidateLayout empty it, so stale sizes are not reused.
        /// </summary>
        private Dictionary<View, SizeRequest> layoutCache;

        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(
            "ColumnSpacing",
            typeof(double),
            typeof(CustomWrapLayout),
            defaultValue: 5.0,
            propertyChanged: (bindable, oldvalue, newvalue) =>
            {
                ((CustomWrapLayout)bindable).InvalidateLayout();
            });

        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(
            "RowSpacing",
            typeof(double),
            typeof(CustomWrapLayout),
            defaultValue: 5.0,
            propertyChanged: (bindable, oldvalue, newvalue) =>
            {
                ((CustomWrapLayout)bindable).InvalidateLayout();
            });

        public double ColumnSpacing
        {
            get { return (double)GetValue(ColumnSpacingProperty); }
            set { SetValue(ColumnSpacingProperty, value); }
        }

        public double RowSpacing
        {
            get { return (double)GetValue(RowSpacingProperty); }
            set { SetValue(RowSpacingProperty, value); }
        }

        public CustomWrapLayout()
        {
            layoutCache = new Dictionary<View, SizeRequest>();
            HorizontalOptions = VerticalOptions = LayoutOptions.FillAndExpand;
        }

        protected override void OnChildMeasureInvalidated()
        {
            base.OnChildMeasureInvalidated();
            layoutCache.Clear();
        }

        /// <summary>
        /// Runs the same placement as LayoutChildren and reports the farthest right and bottom
        /// edges it reached. With an infinite width constraint no child ever wraps, so the result
        /// is a single row.
        /// </summary>
        protected override SizeRequest OnSizeRequest(double widthConstraint, double heightConstraint)
        {
            double lastX, lastY;
            NaiveLayout(widthConstraint, heightConstraint, out lastX, out lastY);
            return new SizeRequest(new Size(lastX, lastY));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            double lastX, lastY;

            // The rectangles come back relative to 0,0, so each one is shifted by this layout's x
            // and y before its child is placed.
            foreach (var row in NaiveLayout(width, height, out lastX, out lastY))
            {
                foreach (var pair in row)
                {
                    Rectangle region = new Rectangle(
                        pair.Item2.X + x,
                        pair.Item2.Y + y,
                        pair.Item2.Width,
                        pair.Item2.Height);

                    LayoutChildIntoBoundingRegion(pair.Item1, region);
                }
            }
        }

        /// <summary>
        /// Returns rows of child and rectangle pairs, and through lastX and lastY the largest right
        /// and bottom edges including spacing. Example: with width 100, both spacings 5 and three
        /// 40 by 20 children, the first two go at x 0 and 45. The third wraps because 90 + 45 &gt;
        /// 100 and lands at 0,25, giving lastX 90 and lastY 50.
        /// </summary>
        List<List<Tuple<View, Rectangle>>> NaiveLayout(
            double width, double height, out double lastX, out double lastY)
        {
            double x = 0.0;
            double y = 0.0;
            double spaceLeft = width;
            double maxHeight = 0.0;

            lastX = 0.0;
            lastY = 0.0;

            List<List<Tuple<View, Rectangle>>> layoutList =
                new List<List<Tuple<View, Rectangle>>>();

            List<Tuple<View, Rectangle>> layoutRow =
                new List<Tuple<View, Rectangle>>();

            foreach (View child in Children)
            {
                SizeRequest childRequest;

                // Sizes are requested with infinite constraints, so a child never learns the row
                // width and keeps its natural size.
                if (!layoutCache.TryGetValue(child, out childRequest))
                {
                    layoutCache[child] = childRequest =
                        child.GetSizeRequest(double.PositiveInfinity, double.PositiveInfinity);
                }

                double childWidth = childRequest.Request.Width + ColumnSpacing;
                double childHeight = childRequest.Request.Height + RowSpacing;

                // A wrap moves down by the tallest child of the row just ended, and maxHeight
                // starts again for the new row.
                if (x + childWidth > spaceLeft)
                {
                    x = 0;
                    y += maxHeight;
                    maxHeight = 0.0;

                    // A child wider than the whole width wraps even at the start of a row. This
                    // check stops that from adding an empty row, and y grows by 0 because
                    // maxHeight is still 0, so the child sits alone on its row at full size.
                    if (layoutRow.Count > 0)
                    {
                        layoutList.Add(layoutRow);
                        layoutRow = new List<Tuple<View, Rectangle>>();
                    }
                }
                layoutRow.Add(new Tuple<View, Rectangle>(child,
                        new Rectangle(x, y, childRequest.Request.Width, childRequest.Request.Height)));

                lastX = Math.Max(lastX, x + childWidth);
                lastY = Math.Max(lastY, y + childHeight);
                maxHeight = Math.Max(maxHeight, childHeight);

                x += childWidth;
            }
            // The last row is always added, so with no children the result is one empty row and
            // both extents stay 0.
            layoutList.Add(layoutRow);
            return layoutList;
        }

        protected override void InvalidateLayout()
        {
            base.InvalidateLayout();
            layoutCache.Clear();
        }
    }
}
