/*
 * Defines a ListView with bindable border colour and size, and a ViewCell with a bindable colour
 * for its selected state. The list properties use store-backed wrappers plus a change callback
 * that writes the value back. The cell property has no callback and is only stored.
 */
using Xamarin.Forms;

namespace JalriZa.PCL
{
    public class CustomListView : ListView
    {
        public CustomListView() : base()
        {
        }

        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
            propertyName: "BorderColor",
            returnType: typeof(Color),
            declaringType: typeof(CustomListView),
            defaultValue: Color.Black,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomListView)bindable).BorderColor = (Color)newValue);
        /// <summary>
        /// new Thickness() is zero on all sides, matching the new Thickness(0) defaults used by the
        /// other controls.
        /// </summary>
        public static readonly BindableProperty BorderSizeProperty = BindableProperty.Create(
            propertyName: "BorderSize",
            returnType: typeof(Thickness),
            declaringType: typeof(CustomListView),
            defaultValue: new Thickness(),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomListView)bindable).BorderSize = (Thickness)newValue);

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
    }

    public class CustomViewCell : ViewCell
    {
        /// <summary>
        /// Defaults to Color.Default, the library's marker for no specific colour, so an unset
        /// value can be told apart from any real colour. With propertyChanged null, setting it runs
        /// nothing beyond the store and its change notification.
        /// </summary>
        public static readonly BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create(
            propertyName: "SelectedBackgroundColor",
            returnType: typeof(Color),
            declaringType: typeof(CustomViewCell),
            defaultValue: Color.Default,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: null);

        public CustomViewCell() : base() { }

        public Color SelectedBackgroundColor
        {
            get { return (Color)GetValue(SelectedBackgroundColorProperty); }
            set { SetValue(SelectedBackgroundColorProperty, value); }
        }
    }
}
