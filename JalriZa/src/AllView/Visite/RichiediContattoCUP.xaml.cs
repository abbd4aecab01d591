/*
 * Builds a request-a-CUP-contact view entirely in code: a scrollable column with the CUP header, a
 * notes editor, and email or mobile contact choices, above a fixed confirm button. Every font,
 * colour and size comes from application resources. lblCUP shows the CUP property of the
 * BindingContext. Clicks call ContactAnotherCup and Continue asynchronously.
 */
using JalriZa.PCL;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView.Visite
{
    /// <summary>
    /// Pagina di richiesta contatto CUP
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RichiediContattoCUP : ContentView
	{
        /// <summary>
        /// Created disabled, so Continue cannot fire until something enables it.
        /// </summary>
        private CustomButton btnContinua;
        private CustomButton btnSelectCup;
        private CustomLabel lblCellulare;
        private CustomLabel lblCellulareToggle;
        private CustomLabel lblCUP;
        private CustomLabel lblCupImpostato;
        private CustomLabel lblDatiContatto;
        private CustomLabel lblEmail;
        private CustomLabel lblEmailToggle;
        private CustomLabel lblMetodoContatto;
        private CustomLabel lblNoteCUP;
        /// <summary>
        /// Accepts at most 500 characters.
        /// </summary>
        private CustomEditor Note;
        /// <summary>
        /// Its accessible name "Cellulare" stands in for TB_Cellulare, which is kept out of the
        /// accessibility tree.
        /// </summary>
        private StackLayout radioContainerCellulare;
        /// <summary>
        /// Its accessible name "Email" stands in for TB_Email, which is kept out of the
        /// accessibility tree.
        /// </summary>
        private StackLayout radioContainerEmail;
        private ToggleButton TB_Cellulare;
        private ToggleButton TB_Email;
        private CustomLabel UlssName;

        /// <summary>
        /// Costruttore
        /// </summary>
        public RichiediContattoCUP ()
		{
			// The whole layout is built in code, so the controls exist only after this call.
			InitializeComponent ();
		}

        /// <summary>
        /// Recupera una risorsa dell'applicazione
        /// </summary>
        private static T Risorsa<T>(string chiave)
        {
            // Throws if the key is missing or the stored value is not exactly T, so a double
            // resource cannot be read as int; Application.Current must already exist.
            return (T)Application.Current.Resources[chiave];
        }

        /// <summary>
        /// Costruzione dell'interfaccia
        /// </summary>
        private void InitializeComponent()
        {
            // Intestazione con il CUP impostato
            lblCupImpostato = new CustomLabel
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Risorsa<Color>("black"),
                FontFamily = Risorsa<string>("BaseFont"),
                FontSize = Risorsa<double>("fontL"),
                FontAttributes = FontAttributes.Bold
            };
            AutomationProperties.SetIsInAccessibleTree(lblCupImpostato, true);

            UlssName = new CustomLabel
            {
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Risorsa<Color>("black"),
                FontFamily = Risorsa<string>("BaseFont"),
                FontSize = Risorsa<double>("fontM"),
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 5, 0, 0)
            };
            UlssName.SetValue(CustomLabel.IsUnderlineProperty, true);

            lblCUP = new CustomLabel
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Risorsa<Color>("black"),
                FontFamily = Risorsa<string>("BaseFont"),
                FontSize = Risorsa<double>("fontMS")
            };
            lblCUP.SetBinding(Label.TextProperty, "CUP");
            AutomationProperties.SetIsInAccessibleTree(lblCUP, true);

            btnSelectCup = new CustomButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Contatta un altro CUP",
                Margin = new Thickness(0, 10, 0, 0),
                BorderRadius = 0,
                FontFamily = Risorsa<string>("BaseFont"),
                FontSize = Risorsa<double>("fontM"),
                TextColor = Risorsa<Color>("white"),
                BackgroundColor = Risorsa<Color>("primary")
            };
            btnSelectCup.Clicked += async (s, e) => await ContactAnotherCup(s, e);
            btnSelectCup.SetValue(CustomButton.LineBreakModeProperty, "TailTruncation");
            AutomationProperties.SetIsInAccessibleTree(btnSelectCup, true);
            AutomationProperties.SetName(btnSelectCup, "Contatta un altro CUP");

            var separatoreCup = new BoxView
            {
                BackgroundColor = Risorsa<Color>("black"),
                HeightRequest = 2,
                Margin = new Thickness(0, 20, 0, 15)
            };

            // Note per il CUP
            lblNoteCUP = new CustomLabel
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Risorsa<Color>("black"),
                FontFamily = Risorsa<string>("BaseFont"),
                FontSize = Risorsa<double>("fontL"),
                FontAttributes = FontAttributes.Bold
            };
            AutomationProperties.SetIsInAccessibleTree(lblNoteCUP, true);

            Note = new CustomEditor
            {
                BackgroundColor = Risorsa<Color>("white"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Risorsa<Color>("black"),
                HeightRequest = 100,
                FontFamily = Risorsa<string>("BaseFont"),
                FontSize = Risorsa<double>("fontMS"),
                MaxLength = 500
            };
            Note.BorderColor = Risorsa<Color>("primary");
            AutomationProperties.SetIsInAccessibleTree(Note, true);
            Note.SetValue(CustomEditor.BorderSizeProperty, new Thickness(6));
            Note.SetValue(CustomEditor.HintProperty, "ad esempio difficoltà motorie, struttura di preferenza, data di disponibilità...");
            Note.SetValue(CustomEditor.PaddingProperty, new Thickness(30, 10, 30, 10));

            var contenitoreNote = new StackLayout
            {
                Children = { lblNoteCUP, Note }
            };

            var separatoreNote = new BoxView
            {
                BackgroundColor = Risorsa<Color>("black"),
                HeightRequest = 2,
                Margin = new Thickness(0, 20, 0, 15)
            };

            // Metodo di contatto
            lblMetodoContatto = new CustomLabel
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Risorsa<Color>("black"),
                FontFamily = Risorsa<string>("BaseFont"),
                FontSize = Risorsa<double>("fontL"),
                FontAttributes = FontAttributes.Bold
            };
            AutomationProperties.SetIsInAccessibleTree(lblMetodoContatto, true);

            TB_Email = new ToggleButton
            {
                Margin = new Thickness(5, 0, 5, 0)
            };
            FlexLayout.SetShrink(TB_Email, 0f);
            TB_Email.SetValue(ToggleButton.AnimateProperty, false);
            TB_Email.FontSize = Risorsa<double>("fontIconS");
            AutomationProperties.SetIsInAccessibleTree(TB_Email, false);

            lblEmailToggle = new CustomLabel
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = Risorsa<double>("fontM"),
                FontFamily = Risorsa<string>("BaseFont"),
                TextColor = Risorsa<Color>("black"),
                FontAttributes = FontAttributes.Bold
            };

            radioContainerEmail = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                Children = { TB_Email, lblEmailToggle }
            };
            Grid.SetColumn(radioContainerEmail, 0);
            Grid.SetRow(radioContainerEmail, 1);
            AutomationProperties.SetIsInAccessibleTree(radioContainerEmail, true);
            AutomationProperties.SetName(radioContainerEmail, "Email");

            TB_Cellulare = new ToggleButton
            {
                Margin = new Thickness(5, 0, 5, 0)
            };
            FlexLayout.SetShrink(TB_Cellulare, 0f);
            TB_Cellulare.SetValue(ToggleButton.AnimateProperty, false);
            TB_Cellulare.FontSize = Risorsa<double>("fontIconS");
            AutomationProperties.SetIsInAccessibleTree(TB_Cellulare, false);

            lblCellulareToggle = new CustomLabel
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = Risorsa<double>("fontM"),
                FontFamily = Risorsa<string>("BaseFont"),
                TextColor = Risorsa<Color>("black"),
                FontAttributes = FontAttributes.Bold
            };

            radioContainerCellulare = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Children = { TB_Cellulare, lblCellulareToggle }
            };
            Grid.SetColumn(radioContainerCellulare, 1);
            Grid.SetRow(radioContainerCellulare, 1);
            AutomationProperties.SetIsInAccessibleTree(radioContainerCellulare, true);
            AutomationProperties.SetName(radioContainerCellulare, "Cellulare");

            var grigliaContatto = new Grid();
            grigliaContatto.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grigliaContatto.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grigliaContatto.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grigliaContatto.Children.Add(radioContainerEmail);
            grigliaContatto.Children.Add(radioContainerCellulare);

            // Dati di contatto
            lblDatiContatto = new CustomLabel
            {
                Margin = new Thickness(0, 10, 0, 0),
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = Risorsa<double>("fontMS"),
                FontFamily = Risorsa<string>("BaseFont"),
                TextColor = Risorsa<Color>("black")
            };
            AutomationProperties.SetIsInAccessibleTree(lblDatiContatto, true);

            lblEmail = new CustomLabel
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = Risorsa<double>("fontMS"),
                FontFamily = Risorsa<string>("BaseFont"),
                TextColor = Risorsa<Color>("black")
            };
            AutomationProperties.SetIsInAccessibleTree(lblEmail, true);

            lblCellulare = new CustomLabel
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = Risorsa<double>("fontMS"),
                FontFamily = Risorsa<string>("BaseFont"),
                TextColor = Risorsa<Color>("black")
            };
            AutomationProperties.SetIsInAccessibleTree(lblCellulare, true);

            var contenitoreContatto = new StackLayout
            {
                Children = { lblMetodoContatto, grigliaContatto, lblDatiContatto, lblEmail, lblCellulare }
            };

            var contenuto = new StackLayout
            {
                BackgroundColor = Risorsa<Color>("white"),
                Padding = new Thickness(10, 0, 10, 0),
                Spacing = 0,
                Children =
                {
                    lblCupImpostato,
                    UlssName,
                    lblCUP,
                    btnSelectCup,
                    separatoreCup,
                    contenitoreNote,
                    separatoreNote,
                    contenitoreContatto
                }
            };

            var scroll = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Fill,
                Orientation = ScrollOrientation.Vertical,
                Content = contenuto
            };

            // Pulsante di conferma
            btnContinua = new CustomButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BorderRadius = 0,
                IsEnabled = false,
                FontAttributes = FontAttributes.Bold,
                HeightRequest = Risorsa<double>("buttonHeightL"),
                FontFamily = Risorsa<string>("BaseFont"),
                FontSize = Risorsa<double>("fontXL"),
                TextColor = Risorsa<Color>("white"),
                BackgroundColor = Risorsa<Color>("primary")
            };
            AutomationProperties.SetIsInAccessibleTree(btnContinua, true);
            AutomationProperties.SetName(btnContinua, "Continua");
            btnContinua.Clicked += async (s, e) => await Continue(s, e);
            btnContinua.SetValue(CustomButton.LineBreakModeProperty, "TailTruncation");

            Content = new StackLayout
            {
                Children = { scroll, btnContinua }
            };
        }
	}
}
