/*
 * Extends the stock Button with a bindable negative flag and a line-break mode kept as text. Each
 * value is held in the BindableObject value store behind a CLR wrapper, and the class stores these
 * values without reading them itself.
 */
using System;
using Xamarin.Forms;

namespace JalriZa.PCL
{
    public class CustomButton : Button
    {
        /// <summary>
        /// Defaults to false. The change callback writes the new value back through IsNegative,
        /// which simply stores that same value again.
        /// </summary>
        public static readonly BindableProperty IsNegativeProperty = BindableProperty.Create(
            propertyName: "IsNegative",
            returnType: typeof(Boolean),
            declaringType: typeof(CustomButton),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomButton)bindable).IsNegative = (bool)newValue);
        /// <summary>
        /// Stored as a free string defaulting to "WordWrap". It is not parsed or checked against
        /// the LineBreakMode enum, so any text, including null, is accepted.
        /// </summary>
        public static readonly BindableProperty LineBreakModeProperty = BindableProperty.Create(
            propertyName: "LineBreakMode",
            returnType: typeof(String),
            declaringType: typeof(CustomButton),
            defaultValue: "WordWrap",
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomButton)bindable).LineBreakMode = (string)newValue);

        public CustomButton() : base() { }

        public bool IsNegative
        {
            get { return (bool)GetValue(IsNegativeProperty); }
            set { SetValue(IsNegativeProperty, value); }
        }
        public string LineBreakMode
        {
            get { return (string)GetValue(LineBreakModeProperty); }
            set { SetValue(LineBreakModeProperty, value); }
        }
    }
}
