/*
 * Extends the multi-line Editor with padding, a hint text, border colour and size, and an
 * upper-case flag, all as bindable properties so XAML, styles and bindings can set them. Each CLR
 * property reads and writes the BindableObject store through its static field. The class keeps
 * these values without acting on them itself.
 */
using Xamarin.Forms;

namespace JalriZa.PCL
{
    public class CustomEditor : Editor
    {
        /// <summary>
        /// Defaults to a zero Thickness on all four sides. The wrapper is declared on this
        /// subclass, so code holding the control as a plain Editor does not see it.
        /// </summary>
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(
            propertyName: "Padding",
            returnType: typeof(Thickness),
            declaringType: typeof(CustomEditor),
            defaultValue: default(Thickness),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomEditor)bindable).Padding = (Thickness)newValue);
        /// <summary>
        /// The hint defaults to null, not an empty string, so reading it before any set returns
        /// null.
        /// </summary>
        public static readonly BindableProperty HintProperty = BindableProperty.Create(
            propertyName: "Hint",
            returnType: typeof(string),
            declaringType: typeof(CustomEditor),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomEditor)bindable).Hint = (string)newValue);
        /// <summary>
        /// Border colour defaults to black, but border size defaults to zero, so the colour is
        /// paired with zero thickness until BorderSize is given a non-zero value.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
            propertyName: "BorderColor",
            returnType: typeof(Color),
            declaringType: typeof(CustomEditor),
            defaultValue: Color.Black,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomEditor)bindable).BorderColor = (Color)newValue);
        public static readonly BindableProperty BorderSizeProperty = BindableProperty.Create(
            propertyName: "BorderSize",
            returnType: typeof(Thickness),
            declaringType: typeof(CustomEditor),
            defaultValue: new Thickness(0),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomEditor)bindable).BorderSize = (Thickness)newValue);
        /// <summary>
        /// The flag is only recorded. The callback just writes it back into the store, so Text
        /// already in the editor is not changed when the flag flips.
        /// </summary>
        public static readonly BindableProperty AllCapsProperty = BindableProperty.Create(
            propertyName: "AllCaps",
            returnType: typeof(bool),
            declaringType: typeof(CustomEditor),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomEditor)bindable).AllCaps = (bool)newValue);

        public CustomEditor() : base() { }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }
        public string Hint
        {
            get { return (string)GetValue(HintProperty); }
            set { SetValue(HintProperty, value); }
        }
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
        public bool AllCaps
        {
            get { return (bool)GetValue(AllCapsProperty); }
            set { SetValue(AllCapsProperty, value); }
        }
    }
}
