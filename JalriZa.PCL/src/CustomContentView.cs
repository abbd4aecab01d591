/*
 * Gives a ContentView three bindable border settings: a colour, a size and a radius. Size and
 * radius are Thickness values, so each of the four sides or corners can carry its own number.
 * Every setting lives in the BindableObject value store and is reached through a CLR wrapper. The
 * defaults are black with zero size and radius, so a fresh view has a border colour but zero
 * border width.
 */
using Xamarin.Forms;

namespace JalriZa.PCL
{
    public class CustomContentView : ContentView
    {
        /// <summary>
        /// The change callback assigns the new value back through the wrapper, which stores the
        /// same value again. TwoWay means a binding that sets no mode of its own also pushes edits
        /// back to its source.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
            propertyName: "BorderColor",
            returnType: typeof(Color),
            declaringType: typeof(CustomContentView),
            defaultValue: Color.Black,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomContentView)bindable).BorderColor = (Color)newValue);
        public static readonly BindableProperty BorderSizeProperty = BindableProperty.Create(
            propertyName: "BorderSize",
            returnType: typeof(Thickness),
            declaringType: typeof(CustomContentView),
            defaultValue: new Thickness(0),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomContentView)bindable).BorderSize = (Thickness)newValue);
        public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create(
            propertyName: "BorderRadius",
            returnType: typeof(Thickness),
            declaringType: typeof(CustomContentView),
            defaultValue: new Thickness(0),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomContentView)bindable).BorderRadius = (Thickness)newValue);

        public CustomContentView() : base() { }

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public Thickness BorderSize
        {
            get { return (Thickness)GetValue(BorderSizeProperty); }
            set { SetValue(BorderSizeProperty, value); }
        }

        public Thickness BorderRadius
        {
            get { return (Thickness)GetValue(BorderRadiusProperty); }
            set { SetValue(BorderRadiusProperty, value); }
        }
    }
}
