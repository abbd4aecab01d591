/*
 * Builds a tappable toggle that shows one icon-font label, whose text is "s" when checked and "t"
 * when not. A tap runs ToogleCommand, which flips the label and IsChecked and may play a short
 * shrink-and-restore animation. It then executes the bound Command with CommandParameter and
 * raises Clicked. Any change to IsChecked calls changeImage, so the label follows the property.
 * The label's font, size and color are applied at construction and again when the view gets a
 * parent, so values set after construction reach the label at that point.
 */
using System;

using Xamarin.Forms;
using System.Collections.Generic;
using System.Windows.Input;
using System.Threading.Tasks;

namespace JalriZa.PCL
{
    public class ToggleButton : ContentView
    {
        public static readonly BindableProperty CommandProperty =
          BindableProperty.Create<ToggleButton, ICommand>(p => p.Command, default(ICommand),
              propertyChanged: (bindable, oldValue, newValue) =>
                  ((ToggleButton)bindable).Command = newValue);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create<ToggleButton, object>(p => p.CommandParameter, null,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((ToggleButton)bindable).CommandParameter = newValue);


        /// <summary>
        /// After the value changes, changeImage updates the label text, and the write-back of the
        /// same value raises nothing more. It needs _toggleImage to exist already, and Initialize
        /// creates the label before anything sets IsChecked.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(
 propertyName: "IsChecked",
 returnType: typeof(bool),
 declaringType: typeof(ToggleButton),
 defaultValue: false,
 propertyChanged: (bindable, oldValue, newValue) =>
 {
     ((ToggleButton)bindable).IsChecked = (bool)newValue;
     ((ToggleButton)bindable).changeImage();
 });


        public static readonly BindableProperty AnimateProperty = BindableProperty.Create(
 propertyName: "Animate",
 returnType: typeof(bool),
 declaringType: typeof(ToggleButton),
 defaultValue: false,
 propertyChanged: (bindable, oldValue, newValue) => ((ToggleButton)bindable).Animate = (bool)newValue);

        public static readonly BindableProperty CheckedImageProperty = BindableProperty.Create(
 propertyName: "CheckedImage",
 returnType: typeof(CustomLabel),
 declaringType: typeof(ToggleButton),
 defaultValue: null,
 propertyChanged: (bindable, oldValue, newValue) => ((ToggleButton)bindable).CheckedImage = (CustomLabel)newValue);

        public static readonly BindableProperty UnCheckedImageProperty = BindableProperty.Create(
propertyName: "UnCheckedImage",
returnType: typeof(CustomLabel),
declaringType: typeof(ToggleButton),
defaultValue: null,
propertyChanged: (bindable, oldValue, newValue) => ((ToggleButton)bindable).UnCheckedImage = (CustomLabel)newValue);

        /// <summary>
        /// Defaults to 0. The label receives this value only in Initialize and OnParentSet.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
propertyName: "FontSize",
returnType: typeof(double),
declaringType: typeof(ToggleButton),
defaultValue: 0d,
propertyChanged: (bindable, oldValue, newValue) => ((ToggleButton)bindable).FontSize = (double)newValue);

        /// <summary>
        /// Holds the font family for each Device.RuntimePlatform. Only "Android" and "iOS" are
        /// keys, so on any other platform the indexer in Initialize throws KeyNotFoundException and
        /// construction fails.
        /// </summary>
        static readonly Dictionary<string, string> FONT_ICON = new Dictionary<string, string>()
        {
            { "Android" ,"sk0.ttf#sk0"},
            { "iOS","sk0"}
        };

        /// <summary>
        /// Raised after the command runs, with null in place of an EventArgs instance, so handlers
        /// must not read the args.
        /// </summary>
        public event EventHandler<EventArgs> Clicked;

        public ToggleButton()
        {
            this.Initialize();

        }


        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public bool Animate
        {
            get { return (bool)GetValue(AnimateProperty); }
            set { SetValue(AnimateProperty, value); }
        }

        public CustomLabel CheckedImage
        {
            get { return (CustomLabel)GetValue(CheckedImageProperty); }
            set { SetValue(CheckedImageProperty, value); }
        }

        public CustomLabel UnCheckedImage
        {
            get { return (CustomLabel)GetValue(UnCheckedImageProperty); }
            set { SetValue(UnCheckedImageProperty, value); }
        }
        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }
        /// <summary>
        /// Changes only the text; font and color stay as Initialize or OnParentSet set them.
        /// </summary>
        void changeImage()
        {

            if (IsChecked)
            {
                this._toggleImage.Text = "s";

            }
            else
            {
                this._toggleImage.Text = "t";
            }

        }
        /// <summary>
        /// Flips IsChecked, which updates the label through changeImage, then follows the same
        /// animate, Command and Clicked order as ToogleCommand. Because it is async void, the
        /// caller regains control at the first await and cannot observe completion or exceptions.
        /// </summary>
        public async void Toogle()
        {


            if (IsChecked)
            {
                IsChecked = false;
            }
            else
            {
                IsChecked = true;
            }


            // The animation takes about 200 ms: two 50 ms scales with a 100 ms pause between them.
            // It is awaited, so Command and Clicked run only after it finishes.
            if (Animate)
            {
                await this.ScaleTo(0.8, 50, Easing.Linear);
                await Task.Delay(100);
                await this.ScaleTo(1, 50, Easing.Linear);
            }

            if (this.Command != null)
            {
                this.Command.Execute(this.CommandParameter);
            }


            if (Clicked != null)
            {
                Clicked(this, null);
            }

        }

        /// <summary>
        /// Created on the first read of ToogleCommand and reused after that, so the tap recognizer
        /// and any later callers share one instance.
        /// </summary>
        ICommand _toggleCommand;


        public ICommand ToogleCommand
        {
            get
            {

                return _toggleCommand ??
                  (this._toggleCommand = new Command(
                      async () =>
                      {
                          // Decides from the label text, not from IsChecked. Setting the text
                          // first and then IsChecked means changeImage writes the same text again.
                          if (this._toggleImage.Text.Equals("t"))
                          {
                              this._toggleImage.Text = "s";
                              IsChecked = true;

                          }
                          else
                          {
                              this._toggleImage.Text = "t";
                              IsChecked = false;
                          }


                          if (Animate)
                          {
                              await this.ScaleTo(0.8, 50, Easing.Linear);
                              await Task.Delay(100);
                              await this.ScaleTo(1, 50, Easing.Linear);
                          }

                          if (this.Command != null)
                          {
                              this.Command.Execute(this.CommandParameter);
                          }


                          if (Clicked != null)
                          {
                              Clicked(this, null);
                          }


                      }
                      ));
            }


        }

        CustomLabel _toggleImage;
        /// <summary>
        /// Creates the label before anything can trigger changeImage, and sets Animate to true in
        /// place of its false default. It then attaches the tap recognizer, which reads
        /// ToogleCommand.
        /// </summary>
        void Initialize()
        {

            this._toggleImage = new CustomLabel();


            Animate = true;

            this.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = ToogleCommand
            });


            this._toggleImage.Text = IsChecked ? "s" : "t";
            this._toggleImage.FontFamily = FONT_ICON[Device.RuntimePlatform];
            this._toggleImage.FontSize = FontSize;
            this._toggleImage.TextColor = Color.FromHex("1b7ea9");
            this.Content = this._toggleImage;

        }

        /// <summary>
        /// Repeats the label setup from Initialize, so FontSize and IsChecked values set after
        /// construction reach the label once the view is attached.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            this._toggleImage.Text = IsChecked ? "s" : "t";
            this._toggleImage.FontFamily = FONT_ICON[Device.RuntimePlatform];
            this._toggleImage.FontSize = FontSize;
            this._toggleImage.TextColor = Color.FromHex("1b7ea9");
            this.Content = this._toggleImage;
        }
    }
}
