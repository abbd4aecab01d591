/*
 * Defines a precision enum and a view that stores rating settings as bindable properties: step
 * count, minimum value, precision, current rating, stroke and corner sizes, and selected,
 * unselected and stroke colors. The view only keeps these values and draws nothing itself. Each
 * property-changed callback writes the new value back through its own property. That write does
 * not fire again, because a bindable property raises propertyChanged only when the value differs.
 * MinimumValue and NumberOfSteps also adjust the minimum when it is set at or above the step
 * count, or when the step count drops below it.
 */
using System;
using Xamarin.Forms;

namespace JalriZa.PCL
{
    /// <summary>
    /// Marked as flags: Exact is the zero value, and Half and Full are separate single bits.
    /// RatingBar itself stores precision as an int.
    /// </summary>
    [Flags]
    public enum RatingPrecisions
    {
        Exact = 0,
        Half = 1,
        Full = 2
    }

    public class RatingBar : ContentView
    {
        /// <summary>
        /// A new minimum below NumberOfSteps is kept, and one at or above it is replaced by 0. With
        /// 5 steps, setting 3 stays 3, while setting 7 becomes 0. That second write re-enters this
        /// callback with 0, which is below 5, so it settles.
        /// </summary>
        public static readonly BindableProperty MinimumValueProperty = BindableProperty.Create(
                                                                       propertyName: "MinimumValue",
                                                                       returnType: typeof(int),
                                                                       declaringType: typeof(RatingBar),
                                                                       defaultValue: 0,
                                                                       propertyChanged: (bindable, oldValue, newValue) =>
            {
                var ratingBar = bindable as RatingBar;
                if (ratingBar != null)
                {
                    ratingBar.MinimumValue = (int)newValue < ratingBar.NumberOfSteps
                                             ? (int)newValue
                                             : 0;
                }
            });

        /// <summary>
        /// When the new step count falls below the current minimum, the minimum is set to that
        /// count. The MinimumValue callback then sees a value not below the steps and resets it to
        /// 0. Example: with minimum 3 and steps changed from 5 to 2, the minimum becomes 2 and then
        /// 0. Lowering the steps to exactly the minimum, say 3, leaves the minimum at 3.
        /// </summary>
        public static readonly BindableProperty NumberOfStepsProperty = BindableProperty.Create(
                                                                        propertyName: "NumberOfSteps",
                                                                        returnType: typeof(int),
                                                                        declaringType: typeof(RatingBar),
                                                                        defaultValue: 5,
                                                                        propertyChanged: (bindable, oldValue, newValue) =>
            {
                var ratingBar = bindable as RatingBar;

                if (ratingBar != null)
                {
                    ratingBar.NumberOfSteps = (int)newValue;
                    if ((int)newValue < ratingBar.MinimumValue)
                    {
                        ratingBar.MinimumValue = (int)newValue;
                    }
                }
            });

        /// <summary>
        /// Stored as an int with default 0, the numeric value of RatingPrecisions.Exact. No check
        /// limits it to the values the enum defines.
        /// </summary>
        public static readonly BindableProperty PrecisionProperty = BindableProperty.Create(
                                                                    propertyName: "Precision",
                                                                    returnType: typeof(int),
                                                                    declaringType: typeof(RatingBar),
                                                                    defaultValue: 0,
                                                                    propertyChanged: (bindable, oldValue, newValue) =>
             ((RatingBar)bindable).Precision = (int)newValue);

        /// <summary>
        /// Any float is accepted; it is not clamped to MinimumValue or NumberOfSteps.
        /// </summary>
        public static readonly BindableProperty RatingProperty = BindableProperty.Create(
                                                                 propertyName: "Rating",
                                                                 returnType: typeof(float),
                                                                 declaringType: typeof(RatingBar),
                                                                 defaultValue: 0f,
                                                                 propertyChanged: (bindable, oldValue, newValue) =>
             ((RatingBar)bindable).Rating = (float)newValue);

        /// <summary>
        /// Defaults to black.
        /// </summary>
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(
                                                                      propertyName: "StrokeColor",
                                                                      returnType: typeof(Color),
                                                                      declaringType: typeof(RatingBar),
                                                                      defaultValue: Color.Black,
                                                                      propertyChanged: (bindable, oldValue, newValue) =>
             ((RatingBar)bindable).StrokeColor = (Color)newValue);

        /// <summary>
        /// Defaults to 5. Stored as a float with no lower bound.
        /// </summary>
        public static readonly BindableProperty StrokeSizeProperty = BindableProperty.Create(
                                                                     propertyName: "StrokeSize",
                                                                     returnType: typeof(float),
                                                                     declaringType: typeof(RatingBar),
                                                                     defaultValue: 5f,
                                                                     propertyChanged: (bindable, oldValue, newValue) =>
             ((RatingBar)bindable).StrokeSize = (float)newValue);

        /// <summary>
        /// Defaults to 0. Like StrokeSize, the value is stored as given.
        /// </summary>
        public static readonly BindableProperty RadiusProperty = BindableProperty.Create(
                                                                 propertyName: "Radius",
                                                                 returnType: typeof(float),
                                                                 declaringType: typeof(RatingBar),
                                                                 defaultValue: 0f,
                                                                 propertyChanged: (bindable, oldValue, newValue) =>
             ((RatingBar)bindable).Radius = (float)newValue);

        /// <summary>
        /// Defaults to gold, while UnselectedColor below defaults to white.
        /// </summary>
        public static readonly BindableProperty SelectedColorProperty = BindableProperty.Create(
                                                                        propertyName: "SelectedColor",
                                                                        returnType: typeof(Color),
                                                                        declaringType: typeof(RatingBar),
                                                                        defaultValue: Color.Gold,
                                                                        propertyChanged: (bindable, oldValue, newValue) =>
             ((RatingBar)bindable).SelectedColor = (Color)newValue);

        public static readonly BindableProperty UnselectedColorProperty = BindableProperty.Create(
                                                                          propertyName: "UnselectedColor",
                                                                          returnType: typeof(Color),
                                                                          declaringType: typeof(RatingBar),
                                                                          defaultValue: Color.White,
                                                                          propertyChanged: (bindable, oldValue, newValue) =>
             ((RatingBar)bindable).UnselectedColor = (Color)newValue);

        /// <summary>
        /// Sets no Content and no values beyond the defaults declared on the bindable properties.
        /// </summary>
        public RatingBar()
        {
        }

        public Color StrokeColor
        {
            get { return (Color)GetValue(StrokeColorProperty); }
            set { SetValue(StrokeColorProperty, value); }
        }

        public float StrokeSize
        {
            get { return (float)GetValue(StrokeSizeProperty); }
            set { SetValue(StrokeSizeProperty, value); }
        }

        public float Radius
        {
            get { return (float)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public Color UnselectedColor
        {
            get { return (Color)GetValue(UnselectedColorProperty); }
            set { SetValue(UnselectedColorProperty, value); }
        }

        /// <summary>
        /// Reads and writes go through the bindable store, so setting this runs the
        /// NumberOfStepsProperty callback and may change MinimumValue.
        /// </summary>
        public int NumberOfSteps
        {
            get { return (int)GetValue(NumberOfStepsProperty); }
            set { SetValue(NumberOfStepsProperty, value); }
        }

        /// <summary>
        /// Setting this may store a different value than the one given: anything at or above
        /// NumberOfSteps becomes 0.
        /// </summary>
        public int MinimumValue
        {
            get { return (int)GetValue(MinimumValueProperty); }
            set { SetValue(MinimumValueProperty, value); }
        }

        public int Precision
        {
            get { return (int)GetValue(PrecisionProperty); }
            set { SetValue(PrecisionProperty, value); }
        }

        public float Rating
        {
            get { return (float)GetValue(RatingProperty); }
            set { SetValue(RatingProperty, value); }
        }
    }
}
