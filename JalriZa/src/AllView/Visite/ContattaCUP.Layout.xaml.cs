/*
 * Builds the CUP contact view in code: a scrolling column of header labels and two hidden
 * sections, a strip of bottom buttons, and a hidden panel of further actions placed below that
 * strip. Colours, fonts and sizes come from the application resources through three casting
 * helpers, so every key they read must exist before the constructor runs. Every button is a flex
 * layout around one label, made by a shared factory and given an accessible name. No texts for the
 * header labels, tap handlers or visibility changes are set here.
 */
using JalriZa.PCL;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace JalriZa.AllView.Visite
{
    public partial class ContattaCUP : ContentView
    {
        /// <summary>
        /// These fields hold the controls the builder creates, so other members of the partial
        /// class can set their text and visibility; all of them stay null until InitializeComponent
        /// has run.
        /// </summary>
        private StackLayout altreAzioniSlide;
        private FlexLayout btnCercaInAltroCUP;
        private FlexLayout btnChiamaCUP;
        private StackLayout btnCloseSlide;
        private FlexLayout btnInviaRichiestaContattoCUP;
        private FlexLayout btnNotSuitableOption;
        private FlexLayout CercaAltroCUPMainBtn;
        private StackLayout ceRicettaContainer;
        private FlexLayout ChiamaCUPMainBtn;
        private CustomLabel lblAccettazioneDiretta;
        private CustomLabel lblClose;
        private CustomLabel lblCUP;
        private CustomLabel lblprenotazionediretta;
        private CustomLabel lblULSS;
        private StackLayout mainLayout;
        private ContentView STVisitaMedicaAccettazioneDiretta;
        private StackLayout STVisitaMedicaPrenotabile;


        public ContattaCUP()
        {
            // Must stay the first step, since every field is assigned here.
            InitializeComponent();
        }

        /// <summary>
        /// Builds the whole tree in code; the action panel is added last so it sits below the
        /// bottom buttons, and it stays hidden until shown.
        /// </summary>
        private void InitializeComponent()
        {
            mainLayout = new StackLayout
            {
                BackgroundColor = ResourceColor("white"),
                Padding = new Thickness(10, 0, 10, 0),
                Spacing = 0
            };

            lblprenotazionediretta = new CustomLabel
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = ResourceColor("black"),
                FontFamily = ResourceString("BaseFont"),
                FontSize = ResourceDouble("fontM"),
                FontAttributes = FontAttributes.Bold
            };
            AutomationProperties.SetIsInAccessibleTree(lblprenotazionediretta, true);
            mainLayout.Children.Add(lblprenotazionediretta);

            var ceRicettaBorder = new StackLayout
            {
                BackgroundColor = ResourceColor("primary"),
                IsEnabled = false,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 5, 0, 5),
                Padding = new Thickness(3)
            };
            ceRicettaContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = new Thickness(5),
                BackgroundColor = ResourceColor("white")
            };
            ceRicettaBorder.Children.Add(ceRicettaContainer);
            mainLayout.Children.Add(ceRicettaBorder);

            lblULSS = new CustomLabel
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = ResourceColor("black"),
                FontFamily = ResourceString("BaseFont"),
                FontSize = ResourceDouble("fontM"),
                FontAttributes = FontAttributes.Bold
            };
            lblULSS.SetValue(CustomLabel.IsUnderlineProperty, true);
            AutomationProperties.SetIsInAccessibleTree(lblULSS, true);
            mainLayout.Children.Add(lblULSS);

            lblCUP = new CustomLabel
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = ResourceColor("black"),
                FontFamily = ResourceString("BaseFont"),
                FontSize = ResourceDouble("fontM")
            };
            AutomationProperties.SetIsInAccessibleTree(lblCUP, true);
            mainLayout.Children.Add(lblCUP);

            var separator = new CustomSeparator
            {
                Margin = new Thickness(0, 10, 0, 10),
                HeightRequest = 10,
                StrokeColor = ResourceColor("black")
            };
            mainLayout.Children.Add(separator);

            STVisitaMedicaPrenotabile = new StackLayout
            {
                IsVisible = false,
                Spacing = 0
            };
            mainLayout.Children.Add(STVisitaMedicaPrenotabile);

            STVisitaMedicaAccettazioneDiretta = new ContentView
            {
                Padding = new Thickness(3),
                Margin = new Thickness(0),
                IsVisible = false,
                BackgroundColor = ResourceColor("primary")
            };
            var accettazioneDirettaLayout = new StackLayout
            {
                BackgroundColor = ResourceColor("white")
            };
            lblAccettazioneDiretta = new CustomLabel
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = ResourceColor("black"),
                FontFamily = ResourceString("BaseFont"),
                FontSize = ResourceDouble("fontM")
            };
            AutomationProperties.SetIsInAccessibleTree(lblAccettazioneDiretta, true);
            lblAccettazioneDiretta.SetValue(CustomLabel.PaddingProperty, new Thickness(30, 10, 30, 20));
            accettazioneDirettaLayout.Children.Add(lblAccettazioneDiretta);
            STVisitaMedicaAccettazioneDiretta.Content = accettazioneDirettaLayout;
            mainLayout.Children.Add(STVisitaMedicaAccettazioneDiretta);

            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = ScrollOrientation.Vertical,
                Content = mainLayout
            };

            var bottomButtons = new StackLayout
            {
                Spacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };

            btnNotSuitableOption = CreateFlexButton("Non trovi un'opzione adatta?");
            btnNotSuitableOption.VerticalOptions = LayoutOptions.EndAndExpand;
            SetAccessibleName(btnNotSuitableOption, "Non trovi un'opzione adatta?");
            bottomButtons.Children.Add(btnNotSuitableOption);

            CercaAltroCUPMainBtn = CreateFlexButton("Cerca in un altro CUP");
            CercaAltroCUPMainBtn.VerticalOptions = LayoutOptions.EndAndExpand;
            CercaAltroCUPMainBtn.IsVisible = false;
            SetAccessibleName(CercaAltroCUPMainBtn, "Cerca in un altro CUP");
            bottomButtons.Children.Add(CercaAltroCUPMainBtn);

            ChiamaCUPMainBtn = CreateFlexButton("Chiama CUP");
            ChiamaCUPMainBtn.IsVisible = false;
            ChiamaCUPMainBtn.VerticalOptions = LayoutOptions.EndAndExpand;
            SetAccessibleName(ChiamaCUPMainBtn, "Chiama CUP");
            bottomButtons.Children.Add(ChiamaCUPMainBtn);

            altreAzioniSlide = new StackLayout
            {
                IsVisible = false,
                Spacing = 0,
                BackgroundColor = ResourceColor("primary")
            };
            AbsoluteLayout.SetLayoutBounds(altreAzioniSlide, new Rectangle(0, 1, 1, -1));
            AbsoluteLayout.SetLayoutFlags(altreAzioniSlide, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);

            btnCloseSlide = new StackLayout
            {
                Margin = new Thickness(0, 15, 10, 10),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            SetAccessibleName(btnCloseSlide, "Chiudi");
            var closeIcon = new CustomLabel
            {
                Text = "i",
                HorizontalOptions = LayoutOptions.Center,
                TextColor = ResourceColor("white"),
                FontSize = ResourceDouble("fontIcon"),
                FontFamily = ResourceString("Icon")
            };
            btnCloseSlide.Children.Add(closeIcon);
            lblClose = new CustomLabel
            {
                Text = "CHIUDI",
                HorizontalOptions = LayoutOptions.Center,
                TextColor = ResourceColor("white"),
                FontSize = ResourceDouble("fontS"),
                FontFamily = ResourceString("BaseFont")
            };
            btnCloseSlide.Children.Add(lblClose);
            altreAzioniSlide.Children.Add(btnCloseSlide);

            var cercaInAltroCUPSection = CreateSlideSection();
            btnCercaInAltroCUP = CreateFlexButton("Cerca in un altro CUP");
            SetAccessibleName(btnCercaInAltroCUP, "Cerca in un altro CUP");
            cercaInAltroCUPSection.Children.Add(btnCercaInAltroCUP);
            altreAzioniSlide.Children.Add(cercaInAltroCUPSection);

            var inviaRichiestaSection = CreateSlideSection();
            SetAccessibleName(inviaRichiestaSection, "Invia richiesta contatto CUP");
            btnInviaRichiestaContattoCUP = CreateFlexButton("Invia richiesta contatto CUP");
            inviaRichiestaSection.Children.Add(btnInviaRichiestaContattoCUP);
            altreAzioniSlide.Children.Add(inviaRichiestaSection);

            var chiamaCUPSection = CreateSlideSection();
            btnChiamaCUP = CreateFlexButton("Chiama CUP");
            SetAccessibleName(btnChiamaCUP, "Chiama CUP");
            chiamaCUPSection.Children.Add(btnChiamaCUP);
            altreAzioniSlide.Children.Add(chiamaCUPSection);

            var rootLayout = new StackLayout
            {
                Spacing = 0
            };
            rootLayout.Children.Add(scrollView);
            rootLayout.Children.Add(bottomButtons);
            rootLayout.Children.Add(altreAzioniSlide);

            Content = rootLayout;
        }

        /// <summary>
        /// Each call returns a new layout with one label child, so a text used twice yields two
        /// independent buttons.
        /// </summary>
        private static FlexLayout CreateFlexButton(string text)
        {
            // The primary background is what makes the layout read as a button; centred
            // justification keeps the single label in the middle of the row.
            var button = new FlexLayout
            {
                JustifyContent = FlexJustify.Center,
                Direction = FlexDirection.Row,
                BackgroundColor = ResourceColor("primary")
            };
            // The label's height request, not the layout, fixes the button height to the
            // buttonHeightM resource.
            button.Children.Add(new CustomLabel
            {
                Text = text,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = ResourceDouble("buttonHeightM"),
                TextColor = ResourceColor("white"),
                FontFamily = ResourceString("BaseFont"),
                FontSize = ResourceDouble("fontXL")
            });
            return button;
        }

        /// <summary>
        /// Panel sections are white with 2-unit padding on the primary panel, so the primary colour
        /// shows as a thin border.
        /// </summary>
        private static StackLayout CreateSlideSection()
        {
            // Sections are visible by default; the whole panel is hidden instead.
            return new StackLayout
            {
                Padding = new Thickness(2),
                Margin = new Thickness(10, 0, 10, 10),
                IsVisible = true,
                BackgroundColor = ResourceColor("white")
            };
        }

        /// <summary>
        /// Adds the view to the accessible tree as well, since a name alone is not announced on a
        /// layout.
        /// </summary>
        private static void SetAccessibleName(BindableObject view, string name)
        {
            // A name alone is not enough for layouts to be read out, so both properties are set
            // together.
            AutomationProperties.SetIsInAccessibleTree(view, true);
            AutomationProperties.SetName(view, name);
        }

        private static Color ResourceColor(string key)
        {
            // Throws if the key is missing from the app resources or holds a different type, so
            // every key used here must exist before this view is built.
            return (Color)Application.Current.Resources[key];
        }

        /// <summary>
        /// Same rule as ResourceColor: a missing key or a value that is not a double throws here.
        /// </summary>
        private static double ResourceDouble(string key)
        {
            return (double)Application.Current.Resources[key];
        }

        /// <summary>
        /// A missing key yields null and passes the cast; a non-string value throws.
        /// </summary>
        private static string ResourceString(string key)
        {
            return (string)Application.Current.Resources[key];
        }
    }
}
