/*
 * Extends Label with bindable padding, underline, a line limit, border colour and size, and a
 * single-line flag. Each value sits in the BindableObject store behind a CLR wrapper. Each change
 * callback assigns the new value to that wrapper, which stores it again unchanged. The class only
 * keeps these values and reads none of them back itself.
 */
using Xamarin.Forms;

namespace JalriZa.PCL
{
    public class CustomLabel : Label
    {
        /// <summary>
        /// Registered under the name "Margin" while its field and wrapper are called Padding.
        /// Property-changed notifications and name-based bindings for this value therefore carry
        /// "Margin"; from code, the Padding wrapper is the way to reach it.
        /// </summary>
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(
            propertyName: "Margin",
            returnType: typeof(Thickness),
            declaringType: typeof(CustomLabel),
            defaultValue: default(Thickness),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomLabel)bindable).Padding = (Thickness)newValue);
        /// <summary>
        /// default(bool) is false, so a new label starts with the underline flag off.
        /// </summary>
        public static readonly BindableProperty IsUnderlineProperty = BindableProperty.Create(
            propertyName: "IsUnderline",
            returnType: typeof(bool),
            declaringType: typeof(CustomLabel),
            defaultValue: default(bool),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomLabel)bindable).IsUnderline = (bool)newValue);
        /// <summary>
        /// Defaults to -1 rather than to a line count. No validation or coercion is registered, so
        /// zero, negative and very large values are all stored exactly as given.
        /// </summary>
        public static readonly BindableProperty MaxLinesProperty = BindableProperty.Create(
            propertyName: "MaxLines",
            returnType: typeof(int),
            declaringType: typeof(CustomLabel),
            defaultValue: -1,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomLabel)bindable).MaxLines = (int)newValue);

        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
            propertyName: "BorderColor",
            returnType: typeof(Color),
            declaringType: typeof(CustomLabel),
            defaultValue: Color.Black,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomLabel)bindable).BorderColor = (Color)newValue);
        public static readonly BindableProperty BorderSizeProperty = BindableProperty.Create(
            propertyName: "BorderSize",
            returnType: typeof(Thickness),
            declaringType: typeof(CustomLabel),
            defaultValue: new Thickness(0),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomLabel)bindable).BorderSize = (Thickness)newValue);

        /// <summary>
        /// ForceOneLine and MaxLines are independent: setting one does not touch the other, so both
        /// can hold values at once, for example ForceOneLine true alongside MaxLines 3.
        /// </summary>
        public static readonly BindableProperty ForceOneLineProperty = BindableProperty.Create(
            propertyName: "ForceOneLine",
            returnType: typeof(bool),
            declaringType: typeof(CustomLabel),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomLabel)bindable).ForceOneLine = (bool)newValue);

        public CustomLabel() : base()
        {
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }
        public bool IsUnderline
        {
            get { return (bool)GetValue(IsUnderlineProperty); }
            set { SetValue(IsUnderlineProperty, value); }
        }
        public int MaxLines
        {
            get { return (int)GetValue(MaxLinesProperty); }
            set { SetValue(MaxLinesProperty, value); }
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
        public bool ForceOneLine
        {
            get { return (bool)GetValue(ForceOneLineProperty); }
            set { SetValue(ForceOneLineProperty, value); }
        }
    }
}
