// Stand-in for Xamarin.Forms.Platform.Android: the renderer base classes the app's renderers derive
// from, ElementChangedEventArgs, and the Color/Font extensions they call. A renderer holds its
// element (SetElement) and a native control; it draws nothing.
using System;
using System.ComponentModel;
using AButton = Android.Widget.Button;
using AContext = Android.Content.Context;
using AEditText = Android.Widget.EditText;
using AListView = Android.Widget.ListView;
using AProgressBar = Android.Widget.ProgressBar;
using ATextView = Android.Widget.TextView;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using AWebView = Android.Webkit.WebView;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Xamarin.Forms' renderers update the native control here when an element property changes. In
    /// this stub the base method does nothing, so only a derived renderer's override reacts to a
    /// change.
    /// </summary>
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement NewElement { get; }
        public TElement OldElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : AViewGroup where TElement : VisualElement
    {
        protected VisualElementRenderer(AContext context) : base(context) { }

        [Obsolete("Use the constructor that takes a Context.")]
        protected VisualElementRenderer() : base(Forms.Context) { }

        public TElement Element { get; private set; }

        /// <summary>Attaches the renderer to an element (or detaches it, with null).</summary>
        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null) element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : AView
    {
        protected ViewRenderer(AContext context) : base(context) { }

        [Obsolete("Use the constructor that takes a Context.")]
        protected ViewRenderer() { }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null) RemoveAllViews();
            Control = control;
            if (control != null) AddView(control);
        }

        /// <summary>Gives the renderer its native control the first time an element is attached.</summary>
        protected void EnsureControl(ElementChangedEventArgs<TView> e, Func<AContext, TNativeView> create)
        {
            if (e.NewElement != null && Control == null) SetNativeControl(create(Context));
        }
    }

    public class ViewRenderer : ViewRenderer<View, AView>
    {
        [Obsolete("Use the constructor that takes a Context.")]
        public ViewRenderer() { }
    }

    public class BoxRenderer : VisualElementRenderer<BoxView>
    {
        [Obsolete("Use the constructor that takes a Context.")]
        public BoxRenderer() { }
    }

    public class ButtonRenderer : ViewRenderer<Button, AButton>
    {
        [Obsolete("Use the constructor that takes a Context.")]
        public ButtonRenderer() { }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            // Xamarin.Forms' Android renderers copy the element's text, colors and fonts onto the
            // native control and handle its events. Here the control is only created and added,
            // and nothing of the element is set on it.
            EnsureControl(e, c => new AButton(c));
            base.OnElementChanged(e);
        }
    }

    public class LabelRenderer : ViewRenderer<Label, ATextView>
    {
        [Obsolete("Use the constructor that takes a Context.")]
        public LabelRenderer() { }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            EnsureControl(e, c => new ATextView(c));
            base.OnElementChanged(e);
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, AEditText>
    {
        [Obsolete("Use the constructor that takes a Context.")]
        public EntryRenderer() { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            EnsureControl(e, c => new AEditText(c));
            base.OnElementChanged(e);
        }
    }

    public class EditorRenderer : ViewRenderer<Editor, AEditText>
    {
        [Obsolete("Use the constructor that takes a Context.")]
        public EditorRenderer() { }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            EnsureControl(e, c => new AEditText(c));
            base.OnElementChanged(e);
        }
    }

    public class ListViewRenderer : ViewRenderer<ListView, AListView>
    {
        [Obsolete("Use the constructor that takes a Context.")]
        public ListViewRenderer() { }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            EnsureControl(e, c => new AListView(c));
            base.OnElementChanged(e);
        }
    }

    public class ProgressBarRenderer : ViewRenderer<ProgressBar, AProgressBar>
    {
        [Obsolete("Use the constructor that takes a Context.")]
        public ProgressBarRenderer() { }

        protected override void OnElementChanged(ElementChangedEventArgs<ProgressBar> e)
        {
            EnsureControl(e, c => new AProgressBar(c));
            base.OnElementChanged(e);
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, AWebView>
    {
        public WebViewRenderer(AContext context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            EnsureControl(e, c => new AWebView(c));
            base.OnElementChanged(e);
        }
    }

    public class CellRenderer
    {
        /// <summary>Builds the native view of a cell and follows the cell's property changes.</summary>
        public AView GetCell(Cell item, AView convertView, AViewGroup parent, AContext context)
        {
            item.PropertyChanged += OnCellPropertyChanged;
            return GetCellCore(item, convertView, parent, context);
        }

        /// <summary>
        /// Xamarin.Forms builds a native cell view that shows the cell's content. This stub returns
        /// the recycled view as it is, or else an empty view group.
        /// </summary>
        protected virtual AView GetCellCore(Cell item, AView convertView, AViewGroup parent, AContext context) =>
            convertView ?? new AViewGroup(context);

        protected virtual void OnCellPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public class ViewCellRenderer : CellRenderer { }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            static int Byte(double v) => (int)Math.Round(Math.Clamp(v, 0, 1) * 255);
            return new global::Android.Graphics.Color(
                Byte(self.A) << 24 | Byte(self.R) << 16 | Byte(self.G) << 8 | Byte(self.B));
        }
    }

    public static class FontExtensions
    {
        public static global::Android.Graphics.Typeface ToTypeface(this Font self)
        {
            var style = global::Android.Graphics.TypefaceStyle.Normal;
            if (self.FontAttributes.HasFlag(FontAttributes.Bold)) style |= global::Android.Graphics.TypefaceStyle.Bold;
            if (self.FontAttributes.HasFlag(FontAttributes.Italic)) style |= global::Android.Graphics.TypefaceStyle.Italic;
            return new global::Android.Graphics.Typeface(self.FontFamily, style);
        }

        /// <summary>The font size in sp (14 for the default font).</summary>
        public static float ToScaledPixel(this Font self) =>
            self.IsDefault ? 14
            : self.UseNamedSize ? (float)Device.GetNamedSize(self.NamedSize, typeof(Label))
            : (float)self.FontSize;
    }

    /// <summary>Holds the span types of Xamarin.Forms' formatted text; this stand-in builds none.</summary>
    public static class FormattedStringExtensions { }
}
