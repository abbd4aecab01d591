/*
 * Extends ProgressBar with bindable colours for the filled part and for the track behind it,
 * defaulting to white and black. Both are kept in the BindableObject store and reached through CLR
 * wrappers.
 */
using Xamarin.Forms;

namespace JalriZa.PCL
{
    public class CustomProgressBar : ProgressBar
    {
        /// <summary>
        /// The callback casts newValue to Color and assigns it back through ProgressColor, so the
        /// value is stored once more with no further effect. Progress itself is never touched here.
        /// </summary>
        public static readonly BindableProperty ProgressColorProperty = BindableProperty.Create(
            propertyName: "ProgressColor",
            returnType: typeof(Color),
            declaringType: typeof(CustomProgressBar),
            defaultValue: Color.White,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomProgressBar)bindable).ProgressColor = (Color)newValue);
        public static readonly BindableProperty BackgroundTrackColorProperty = BindableProperty.Create(
            propertyName: "BackgroundTrackColor",
            returnType: typeof(Color),
            declaringType: typeof(CustomProgressBar),
            defaultValue: Color.Black,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CustomProgressBar)bindable).BackgroundTrackColor = (Color)newValue);

        public CustomProgressBar() : base() { }

        public Color ProgressColor
        {
            get { return (Color)GetValue(ProgressColorProperty); }
            set { SetValue(ProgressColorProperty, value); }
        }

        public Color BackgroundTrackColor
        {
            get { return (Color)GetValue(BackgroundTrackColorProperty); }
            set { SetValue(BackgroundTrackColorProperty, value); }
        }
    }
}
