/*
 * Builds the login page in code. A scroll view sized to its parent relative layout holds a header
 * and the fiscal-code auto-complete. Below it sit a password entry with a show/hide overlay, a
 * notice box whose text starts collapsed, and the Accedi button.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using ScrollView = Xamarin.Forms.ScrollView;
using Application = Xamarin.Forms.Application;
using System.Collections.Generic;
using JalriZa.PCL;

namespace JalriZa.AllView
{
    public partial class SanitaLogin : ContentPage
    {
        private ActivityIndicatorView act;
        private JalriZa.BusinessObjects.Aggiornamento agg;
        private CustomButton btnAccedi;
        private CustomLabel btnBack;
        private CustomLabel btnHideShow;
        /// <summary>
        /// Starts hidden, so the notice first shows only its title row.
        /// </summary>
        private Frame frameTesto;
        private Frame frameTitle;
        private CustomButton GotoStoreButton;
        private StackLayout GoToStoreClose;
        private WebView infoText;
        private Label labelArrow;
        private Label labelComunicazione;
        private CustomLabel lblBack;
        private CustomLabel lblHideShow;
        private CustomLabel lblPasswordDimenticata;
        private ContentView LoadingOverlay;
        /// <summary>
        /// The page's content; mainScroll is constrained to its full width and height.
        /// </summary>
        private RelativeLayout MainRelativeLayout;
        private ScrollView mainScroll;
        private ContentView PopUp;
        private CustomButton PopUpButton;
        private StackLayout popUpClose;
        private CustomLabel PopUpText;
        private CustomLabel PopUpTitle;
        private CustomLabel quiLabel;
        /// <summary>
        /// Overlays the right-hand 15% of the password entry through proportional AbsoluteLayout
        /// bounds, over the 80-unit right padding left in the entry.
        /// </summary>
        private StackLayout stkHideShow;
        private StackLayout stkInfo;
        private StackLayout stkInfoLabel;
        private StackLayout stkQui;
        private List<string> Suggestions;
        /// <summary>
        /// Set to all capitals, which fits CustomAutoComplete comparing suggestions against
        /// upper-cased text.
        /// </summary>
        private CustomAutoComplete txtCF;
        private CustomEntry txtPassword;

        /// <summary>
        /// Casts the resource straight to T; a missing key or wrong type throws.
        /// </summary>
        private static T FromResources<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// Builds the login page in code; OnLogon is wired to the Accedi button.
        /// </summary>
        private void InitializeComponent()
        {
            var brown = Color.FromRgb(150, 113, 49);

            MainRelativeLayout = new RelativeLayout();
            mainScroll = new ScrollView();
            btnBack = new CustomLabel();
            lblBack = new CustomLabel();
            txtCF = new CustomAutoComplete();
            txtPassword = new CustomEntry();
            stkHideShow = new StackLayout();
            btnHideShow = new CustomLabel();
            lblHideShow = new CustomLabel();
            lblPasswordDimenticata = new CustomLabel();
            stkInfo = new StackLayout();
            frameTitle = new Frame();
            labelComunicazione = new Label();
            labelArrow = new Label();
            frameTesto = new Frame();
            stkInfoLabel = new StackLayout();
            stkQui = new StackLayout();
            quiLabel = new CustomLabel();
            infoText = new WebView();
            btnAccedi = new CustomButton();

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            mainScroll.BackgroundColor = FromResources<Color>("white");
            RelativeLayout.SetHeightConstraint(mainScroll, Constraint.RelativeToParent((parent) => { return parent.Height; }));
            RelativeLayout.SetWidthConstraint(mainScroll, Constraint.RelativeToParent((parent) => { return parent.Width; }));

            var pageStack = new StackLayout();
            pageStack.BackgroundColor = FromResources<Color>("white");
            pageStack.Padding = 0;

            //Header
            var headerStack = new StackLayout();
            headerStack.BackgroundColor = FromResources<Color>("white");
            headerStack.Padding = new Thickness(0, 10, 0, 0);

            var headerGrid = new Grid();
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            var backStack = new StackLayout();
            Grid.SetColumn(backStack, 0);
            Grid.SetRow(backStack, 0);
            backStack.Padding = new Thickness(10, 10, 5, 5);
            backStack.VerticalOptions = LayoutOptions.CenterAndExpand;
            backStack.HorizontalOptions = LayoutOptions.Start;
            AutomationProperties.SetIsInAccessibleTree(backStack, true);
            AutomationProperties.SetName(backStack, "INDIETRO pulsante");
            backStack.Margin = 0;

            btnBack.Text = "h";
            btnBack.TextColor = FromResources<Color>("primary");
            btnBack.VerticalOptions = LayoutOptions.Start;
            btnBack.HorizontalOptions = LayoutOptions.Center;
            btnBack.FontFamily = FromResources<string>("Icon");
            btnBack.FontSize = FromResources<double>("fontIcon");
            backStack.Children.Add(btnBack);

            lblBack.Text = "INDIETRO";
            lblBack.TextColor = FromResources<Color>("primary");
            lblBack.VerticalOptions = LayoutOptions.Start;
            lblBack.HorizontalOptions = LayoutOptions.Center;
            lblBack.FontFamily = FromResources<string>("BaseFont");
            lblBack.FontSize = FromResources<double>("fontS");
            backStack.Children.Add(lblBack);
            headerGrid.Children.Add(backStack);

            var titleStack = new StackLayout();
            Grid.SetColumn(titleStack, 0);
            Grid.SetColumnSpan(titleStack, 2);
            Grid.SetRow(titleStack, 0);
            titleStack.VerticalOptions = LayoutOptions.Center;
            titleStack.HorizontalOptions = LayoutOptions.CenterAndExpand;
            AutomationProperties.SetIsInAccessibleTree(titleStack, true);
            AutomationProperties.SetName(titleStack, "Loghìn con Sanità chilometro zero");

            var titleLabel = new CustomLabel();
            titleLabel.Text = "LOGIN CON SKZ";
            titleLabel.TextColor = FromResources<Color>("black");
            titleLabel.VerticalOptions = LayoutOptions.Center;
            titleLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            titleLabel.FontAttributes = FontAttributes.Bold;
            titleLabel.FontFamily = FromResources<string>("BaseFont");
            titleLabel.FontSize = FromResources<double>("fontM");
            titleStack.Children.Add(titleLabel);
            headerGrid.Children.Add(titleStack);

            headerStack.Children.Add(headerGrid);
            pageStack.Children.Add(headerStack);

            //Form
            var formStack = new StackLayout();
            formStack.BackgroundColor = FromResources<Color>("white");
            formStack.Padding = new Thickness(10, 10, 10, 0);

            var logo = new Image
            {
                Source = "logo_inline.png",
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 200,
                Margin = new Thickness(0, 20, 0, 20)
            };
            AutomationProperties.SetName(logo, "Logo Sanità chilometro zero");
            formStack.Children.Add(logo);

            /*TextInput*/
            txtCF.SetValue(CustomAutoComplete.PlaceholderProperty, "Codice fiscale");
            txtCF.SetValue(CustomAutoComplete.EntryPaddingProperty, new Thickness(25, 32, 80, 32));
            txtCF.PlaceHolderColor = FromResources<Color>("secondary");
            txtCF.ShowSearchButton = false;
            txtCF.VerticalOptions = LayoutOptions.Start;
            txtCF.HorizontalOptions = LayoutOptions.FillAndExpand;
            txtCF.FontSize = FromResources<double>("fontM");
            txtCF.FontFamily = FromResources<string>("BaseFont");
            txtCF.BorderColor = FromResources<Color>("primary");
            txtCF.SetValue(CustomAutoComplete.EntryFontAttributesProperty, FontAttributes.Bold);
            txtCF.SetValue(CustomAutoComplete.BorderSizeProperty, new Thickness(6));
            txtCF.SetValue(CustomAutoComplete.AllCapsProperty, true);
            txtCF.BackgroundColor = FromResources<Color>("white");
            txtCF.TextColor = FromResources<Color>("black");
            formStack.Children.Add(txtCF);

            AbsoluteLayout absoluteLayout = new AbsoluteLayout();
            absoluteLayout.VerticalOptions = LayoutOptions.Start;
            absoluteLayout.HorizontalOptions = LayoutOptions.FillAndExpand;

            txtPassword.Placeholder = "Password";
            txtPassword.PlaceholderColor = FromResources<Color>("secondary");
            txtPassword.FontFamily = FromResources<string>("BaseFont");
            txtPassword.FontSize = FromResources<double>("fontM");
            txtPassword.FontAttributes = FontAttributes.Bold;
            txtPassword.TextColor = FromResources<Color>("black");
            txtPassword.IsPassword = true;
            txtPassword.SetValue(CustomEntry.PaddingProperty, new Thickness(25, 32, 80, 32));
            txtPassword.BorderColor = FromResources<Color>("primary");
            txtPassword.SetValue(CustomEntry.BorderSizeProperty, new Thickness(6));
            AbsoluteLayout.SetLayoutBounds(txtPassword, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(txtPassword, AbsoluteLayoutFlags.All);
            absoluteLayout.Children.Add(txtPassword);

            stkHideShow.Orientation = StackOrientation.Vertical;
            stkHideShow.Spacing = 0;
            AbsoluteLayout.SetLayoutBounds(stkHideShow, new Rectangle(0.95, 0.5, 0.15, 1));
            AbsoluteLayout.SetLayoutFlags(stkHideShow, AbsoluteLayoutFlags.All);
            AutomationProperties.SetIsInAccessibleTree(stkHideShow, true);
            AutomationProperties.SetName(stkHideShow, "Mostra o nascondi password");

            //Icon a destra
            btnHideShow.Text = "y";
            btnHideShow.FontFamily = FromResources<string>("Icon");
            btnHideShow.FontSize = FromResources<double>("fontIconS");
            btnHideShow.TextColor = FromResources<Color>("primary");
            btnHideShow.VerticalTextAlignment = TextAlignment.Center;
            btnHideShow.HorizontalTextAlignment = TextAlignment.Center;
            stkHideShow.Children.Add(btnHideShow);

            //Label Mostra
            lblHideShow.Text = "Mostra";
            lblHideShow.FontFamily = FromResources<string>("BaseFont");
            lblHideShow.FontSize = FromResources<double>("fontXS");
            lblHideShow.TextColor = FromResources<Color>("primary");
            lblHideShow.VerticalTextAlignment = TextAlignment.Center;
            lblHideShow.HorizontalTextAlignment = TextAlignment.Center;
            stkHideShow.Children.Add(lblHideShow);

            absoluteLayout.Children.Add(stkHideShow);
            formStack.Children.Add(absoluteLayout);

            lblPasswordDimenticata.Text = "Hai dimenticato la password?";
            lblPasswordDimenticata.VerticalOptions = LayoutOptions.Start;
            lblPasswordDimenticata.Margin = 8;
            lblPasswordDimenticata.HorizontalOptions = LayoutOptions.CenterAndExpand;
            lblPasswordDimenticata.SetValue(CustomLabel.IsUnderlineProperty, true);
            lblPasswordDimenticata.FontFamily = FromResources<string>("BaseFont");
            lblPasswordDimenticata.FontSize = FromResources<double>("fontM");
            lblPasswordDimenticata.TextColor = FromResources<Color>("primary");
            formStack.Children.Add(lblPasswordDimenticata);

            // Info Zone
            var infoFrame = new Frame();
            infoFrame.BackgroundColor = brown;
            infoFrame.HasShadow = false;
            infoFrame.OutlineColor = brown;
            infoFrame.Padding = 3;

            stkInfo.Orientation = StackOrientation.Vertical;
            stkInfo.Spacing = 0;
            AutomationProperties.SetIsInAccessibleTree(stkInfo, true);
            AutomationProperties.SetName(stkInfo, "Comunicazione importante pulsante");

            //Title
            frameTitle.BackgroundColor = brown;
            frameTitle.OutlineColor = brown;
            frameTitle.HasShadow = false;
            frameTitle.Padding = 3;
            frameTitle.Margin = 0;

            var titleRow = new StackLayout();
            titleRow.Orientation = StackOrientation.Horizontal;

            var labelIcon = new Label();
            labelIcon.Text = "S";
            labelIcon.TextColor = Color.White;
            labelIcon.VerticalOptions = LayoutOptions.CenterAndExpand;
            labelIcon.HorizontalOptions = LayoutOptions.StartAndExpand;
            labelIcon.FontFamily = FromResources<string>("Icon");
            labelIcon.FontSize = FromResources<double>("fontIcon");
            labelIcon.Margin = new Thickness(2, 0, 0, 0);
            titleRow.Children.Add(labelIcon);

            labelComunicazione.Text = "Comunicazione Importante";
            labelComunicazione.BackgroundColor = brown;
            labelComunicazione.TextColor = Color.White;
            labelComunicazione.VerticalOptions = LayoutOptions.CenterAndExpand;
            labelComunicazione.HorizontalOptions = LayoutOptions.CenterAndExpand;
            labelComunicazione.FontFamily = FromResources<string>("BaseFont");
            labelComunicazione.FontSize = 18;
            labelComunicazione.FontAttributes = FontAttributes.Bold;
            titleRow.Children.Add(labelComunicazione);

            labelArrow.Text = "M";
            labelArrow.TextColor = Color.White;
            labelArrow.VerticalOptions = LayoutOptions.CenterAndExpand;
            labelArrow.HorizontalOptions = LayoutOptions.EndAndExpand;
            labelArrow.FontFamily = FromResources<string>("Icon");
            labelArrow.FontSize = FromResources<double>("fontIcon");
            labelArrow.Margin = new Thickness(0, 0, 0, 2);
            titleRow.Children.Add(labelArrow);

            frameTitle.Content = titleRow;
            stkInfo.Children.Add(frameTitle);

            frameTesto.BackgroundColor = Color.White;
            frameTesto.OutlineColor = Color.White;
            frameTesto.HasShadow = false;
            frameTesto.HorizontalOptions = LayoutOptions.FillAndExpand;
            frameTesto.VerticalOptions = LayoutOptions.FillAndExpand;
            frameTesto.Padding = 6;
            frameTesto.IsVisible = false;

            stkInfoLabel.Orientation = StackOrientation.Vertical;
            stkInfoLabel.Padding = 0;
            stkInfoLabel.Margin = 0;
            stkInfoLabel.Spacing = 0;
            AutomationProperties.SetIsInAccessibleTree(stkInfoLabel, true);
            AutomationProperties.SetName(stkInfoLabel, "Le credenziali Sanità chilometro zero sono in corso di dismissione: potranno essere utilizzate fino al 30 settembre 2021. Potrai comunque accedere ai servizi Sanità chilometro zero con SPID e CIE. Per maggiori informazioni leggi qui.");

            var noticeText = new Label();
            noticeText.TextColor = Color.Black;
            noticeText.HorizontalTextAlignment = TextAlignment.Center;
            noticeText.FontFamily = FromResources<string>("BaseFont");
            noticeText.FontSize = 16;
            noticeText.Margin = 0;
            noticeText.Text = "Le credenziali Sanità km zero sono in corso di dismissione: potranno essere utilizzate fino al 30 settembre 2021.\nPotrai comunque accedere ai servizi Sanità km zero con SPID e CIE.";
            stkInfoLabel.Children.Add(noticeText);

            stkQui.Orientation = StackOrientation.Horizontal;
            stkQui.HorizontalOptions = LayoutOptions.CenterAndExpand;
            stkQui.Spacing = 0;
            stkQui.Margin = 0;
            stkQui.Padding = 0;

            var moreInfoText = new Label();
            moreInfoText.TextColor = Color.Black;
            moreInfoText.HorizontalTextAlignment = TextAlignment.Center;
            moreInfoText.FontFamily = FromResources<string>("BaseFont");
            moreInfoText.FontSize = 16;
            moreInfoText.Text = "Per maggiori informazioni leggi ";
            stkQui.Children.Add(moreInfoText);

            var quiStack = new StackLayout();
            quiStack.Orientation = StackOrientation.Vertical;
            Grid.SetRow(quiStack, 2);
            Grid.SetColumn(quiStack, 1);
            quiStack.HorizontalOptions = LayoutOptions.Start;
            quiStack.MinimumWidthRequest = 1;
            AutomationProperties.SetIsInAccessibleTree(quiStack, true);
            AutomationProperties.SetName(quiStack, "qui pulsante");

            quiLabel.Text = "qui";
            quiLabel.VerticalOptions = LayoutOptions.Center;
            quiLabel.Margin = 0;
            quiLabel.HorizontalOptions = LayoutOptions.Start;
            quiLabel.SetValue(CustomLabel.IsUnderlineProperty, true);
            quiLabel.FontFamily = FromResources<string>("BaseFont");
            quiLabel.FontSize = 16;
            quiLabel.TextColor = Color.FromRgb(53, 147, 176);
            quiStack.Children.Add(quiLabel);
            stkQui.Children.Add(quiStack);

            var dotText = new Label();
            dotText.TextColor = Color.Black;
            dotText.HorizontalTextAlignment = TextAlignment.Center;
            dotText.FontFamily = FromResources<string>("BaseFont");
            dotText.FontSize = 16;
            dotText.Text = ".";
            stkQui.Children.Add(dotText);

            stkInfoLabel.Children.Add(stkQui);
            frameTesto.Content = stkInfoLabel;
            stkInfo.Children.Add(frameTesto);

            infoText.VerticalOptions = LayoutOptions.FillAndExpand;
            infoText.HorizontalOptions = LayoutOptions.FillAndExpand;
            stkInfo.Children.Add(infoText);

            infoFrame.Content = stkInfo;
            formStack.Children.Add(infoFrame);

            btnAccedi.Text = "Accedi";
            btnAccedi.Margin = new Thickness(0, 5, 0, 5);
            btnAccedi.VerticalOptions = LayoutOptions.Start;
            btnAccedi.Clicked += OnLogon;
            btnAccedi.SetValue(Button.BorderRadiusProperty, 0);
            btnAccedi.FontAttributes = FontAttributes.Bold;
            btnAccedi.FontFamily = FromResources<string>("BaseFont");
            btnAccedi.FontSize = FromResources<double>("fontXL");
            btnAccedi.TextColor = FromResources<Color>("white");
            btnAccedi.BackgroundColor = FromResources<Color>("primary");
            AutomationProperties.SetIsInAccessibleTree(btnAccedi, true);
            formStack.Children.Add(btnAccedi);

            pageStack.Children.Add(formStack);
            mainScroll.Content = pageStack;
            ((Layout<View>)MainRelativeLayout).Children.Add(mainScroll);
            Content = MainRelativeLayout;
        }
    }
}
