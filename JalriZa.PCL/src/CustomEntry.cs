/*
 * Adds padding, border colour, border size and an upper-case flag to the single-line Entry as
 * bindable properties, mirroring the editor subclass but without a hint. Each CLR wrapper goes
 * through GetValue and SetValue on its static field. Each change callback writes the new value
 * back through that wrapper.
 */
using Xamarin.Forms;

namespace JalriZa.PCL
{
    public class CustomEntry : Entry
    {
        /// <summary>
        /// default(Thickness) is zero on every side, the same as the new Thickness(0) used for
        /// BorderSize.
        /// </summary>
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(
            propertyName: "Padding",
            returnType: typeof(Thickness),
            declaringType: typeof(CustomEntry),
            defaultValue: default(Thickness),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomEntry)bindable).Padding = (Thickness)newValue);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
            propertyName: "BorderColor",
            returnType: typeof(Color),
            declaringType: typeof(CustomEntry),
            defaultValue: Color.Black,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomEntry)bindable).BorderColor = (Color)newValue);
        public static readonly BindableProperty BorderSizeProperty = BindableProperty.Create(
            propertyName: "BorderSize",
            returnType: typeof(Thickness),
            declaringType: typeof(CustomEntry),
            defaultValue: new Thickness(0),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomEntry)bindable).BorderSize = (Thickness)newValue);
        /// <summary>
        /// AllCaps is a plain flag in the store. Text is not transformed here, so existing text
        /// keeps whatever casing it had.
        /// </summary>
        public static readonly BindableProperty AllCapsProperty = BindableProperty.Create(
            propertyName: "AllCaps",
            returnType: typeof(bool),
            declaringType: typeof(CustomEntry),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomEntry)bindable).AllCaps = (bool)newValue);

        /// <summary>
        /// The constructor is empty because every default comes from the property registrations, so
        /// nothing has to be set before the entry is used.
        /// </summary>
        public CustomEntry() : base()
        {
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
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
