// Stand-in for Mono.Android: the Android.Widget views the renderers use. They keep the text and
// settings given to them and draw nothing.
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
    }

    public class TextView : View
    {
        Java.Lang.ICharSequence text = new Java.Lang.StringSequence("");
        IInputFilter[] filters = new IInputFilter[0];
        Typeface typeface;

        public TextView(Context context) : base(context) { }

        public string Text
        {
            get => text.ToString();
            set => text = new Java.Lang.StringSequence(value);
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => text;
            set => text = value ?? new Java.Lang.StringSequence("");
        }

        public string Hint { get; set; }

        public TextUtils.TruncateAt Ellipsize { get; set; }

        public PaintFlags PaintFlags { get; set; }

        public GravityFlags Gravity { get; set; }

        /// <summary>Text size in pixels (Android's default 14 sp).</summary>
        public float TextSize { get; private set; } = 14 * Android.App.Application.Context.Resources.DisplayMetrics.Density;

        /// <summary>
        /// Builds a new TextPaint on each read, so changes made to it do not reach the view, while
        /// Android returns the view's own paint.
        /// </summary>
        public TextPaint Paint
        {
            get
            {
                var paint = new TextPaint { TextSize = TextSize };
                paint.SetTypeface(typeface);
                return paint;
            }
        }

        public IInputFilter[] GetFilters() => filters;

        public void SetFilters(IInputFilter[] filters) => this.filters = filters;

        public void SetTypeface(Typeface tf, TypefaceStyle style) => typeface = Typeface.Create(tf, style);

        /// <summary>
        /// Ignored here, while Android shows the text in capitals through a transformation.
        /// </summary>
        public void SetAllCaps(bool allCaps) { }

        public void SetSingleLine(bool singleLine) { }

        public void SetMaxLines(int maxLines) { }

        public void SetTextColor(Color color) { }

        public void SetTextSize(ComplexUnitType unit, float size) =>
            TextSize = TypedValue.ApplyDimension(unit, size, Resources.DisplayMetrics);
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }

        /// <summary>
        /// Accepts any index here, while Android throws IndexOutOfBoundsException for an index
        /// outside the text.
        /// </summary>
        public void SetSelection(int index) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }

        public Orientation Orientation { get; set; }

        public float WeightSum { get; set; }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height, float weight) : base(width, height) { }
        }
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }

        public Android.Content.Res.ColorStateList ProgressBackgroundTintList { get; set; }

        public Android.Graphics.Drawables.Drawable ProgressDrawable { get; } = new Android.Graphics.Drawables.Drawable();
    }
}
