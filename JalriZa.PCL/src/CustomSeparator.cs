/*
 * Turns a BoxView into a separator with a bindable stroke colour and a style name. Each is kept in
 * the BindableObject value store behind a CLR wrapper, and each change callback writes the new
 * value back through that wrapper.
 */
using Xamarin.Forms;

namespace JalriZa.PCL
{
    public class CustomSeparator : BoxView
    {
        /// <summary>
        /// The default stroke colour is parsed from a hex string only once, when the static field
        /// is initialised, and is then used as the default for every instance.
        /// </summary>
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(
            propertyName: "StrokeColor",
            returnType: typeof(Color),
            declaringType: typeof(CustomSeparator),
            defaultValue: Color.FromHex("#1b7ea9"),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomSeparator)bindable).StrokeColor = (Color)newValue);
        /// <summary>
        /// The style is free text defaulting to "normal". No list of allowed names is checked, so
        /// any string, including null, is stored as given.
        /// </summary>
        public static readonly BindableProperty SeparatorStyleProperty = BindableProperty.Create(
            propertyName: "SeparatorStyle",
            returnType: typeof(string),
            declaringType: typeof(CustomSeparator),
            defaultValue: "normal",
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomSeparator)bindable).SeparatorStyle = (string)newValue);

        public CustomSeparator() : base() { }

        public Color StrokeColor
        {
            get { return (Color)GetValue(StrokeColorProperty); }
            set { SetValue(StrokeColorProperty, value); }
        }
        public string SeparatorStyle
        {
            get { return (string)GetValue(SeparatorStyleProperty); }
            set { SetValue(SeparatorStyleProperty, value); }
        }
    }
}
