namespace JalriZa.AllView {
    using Xamarin.Forms;
    using JalriZa.PCL;

    public partial class FarmaciRequestView : ContentView {
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            activity = new ActivityIndicator();
            description = new CustomLabel();
            update = new StackLayout();
            lblMessage = new CustomLabel();
            messageLayout = new StackLayout();
            FarmaciList = new ListView();
            StackLayout listLayout = new StackLayout();
            CustomContentView listBorder = new CustomContentView();
            richiestaPrescrizioneButton = new CustomButton();
            richiestaLayout = new StackLayout();
            StackLayout mainLayout = new StackLayout();
            RowDefinition titleRow = new RowDefinition();
            RowDefinition optionsRow = new RowDefinition();
            ColumnDefinition titleColumn = new ColumnDefinition();
            ColumnDefinition closeColumn = new ColumnDefinition();
            CustomLabel sendTitle = new CustomLabel();
            CustomLabel closeIcon = new CustomLabel();
            lblClose = new CustomLabel();
            btnCloseRequest = new StackLayout();
            CustomLabel fissoIcon = new CustomLabel();
            lblFisso = new CustomLabel();
            ambulatorio = new StackLayout();
            CustomLabel cellulareIcon = new CustomLabel();
            lblCellulare = new CustomLabel();
            cellulare = new StackLayout();
            CustomLabel emailIcon = new CustomLabel();
            lblEmail = new CustomLabel();
            email = new StackLayout();
            StackLayout firstRow = new StackLayout();
            CustomLabel smsIcon = new CustomLabel();
            lblSms = new CustomLabel();
            sms = new StackLayout();
            CustomLabel whatsappIcon = new CustomLabel();
            lblWhatsapp = new CustomLabel();
            whatsapp = new StackLayout();
            StackLayout secondRow = new StackLayout();
            StackLayout sendOptions = new StackLayout();
            Grid sendGrid = new Grid();
            selezionaInvio = new StackLayout();
            AbsoluteLayout rootLayout = new AbsoluteLayout();

            AbsoluteLayout.SetLayoutBounds(mainLayout, new Rectangle(0D, 0D, 1D, 1D));
            AbsoluteLayout.SetLayoutFlags(mainLayout, AbsoluteLayoutFlags.All);
            mainLayout.Spacing = 0D;
            mainLayout.VerticalOptions = LayoutOptions.FillAndExpand;

            listBorder.Margin = new Thickness(10D, 0D, 10D, 0D);
            listBorder.BorderColor = GetResource<Color>("primary");
            listBorder.SetValue(CustomContentView.BorderSizeProperty, new Thickness(3D, 0D));
            listBorder.VerticalOptions = LayoutOptions.StartAndExpand;
            listBorder.BackgroundColor = GetResource<Color>("white");

            update.Orientation = StackOrientation.Horizontal;
            update.HorizontalOptions = LayoutOptions.CenterAndExpand;
            update.IsVisible = true;

            activity.HorizontalOptions = LayoutOptions.Center;
            activity.IsRunning = true;
            activity.VerticalOptions = LayoutOptions.Center;
            activity.Color = GetResource<Color>("primary");
            activity.HeightRequest = 25D;
            update.Children.Add(activity);

            description.FontSize = GetResource<double>("fontM");
            description.HorizontalOptions = LayoutOptions.Center;
            description.VerticalOptions = LayoutOptions.Center;
            description.HorizontalTextAlignment = TextAlignment.Center;
            description.TextColor = GetResource<Color>("black");
            description.FontFamily = GetResource<string>("BaseFont");
            description.Margin = new Thickness(0D, 10D, 0D, 10D);
            description.Text = "caricamento dati in corso";
            update.Children.Add(description);
            listLayout.Children.Add(update);

            messageLayout.IsVisible = false;
            messageLayout.Margin = new Thickness(10D, 10D, 10D, 10D);

            lblMessage.FontSize = GetResource<double>("fontM");
            lblMessage.FontFamily = GetResource<string>("BaseFont");
            lblMessage.TextColor = GetResource<Color>("black");
            lblMessage.HorizontalTextAlignment = TextAlignment.Center;
            AutomationProperties.SetIsInAccessibleTree(lblMessage, true);
            messageLayout.Children.Add(lblMessage);
            listLayout.Children.Add(messageLayout);

            FarmaciList.HasUnevenRows = true;
            FarmaciList.ItemTapped += ListItem_Tap;
            FarmaciList.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            FarmaciList.IsPullToRefreshEnabled = false;
            FarmaciList.SetBinding(ListView.ItemsSourceProperty, "ListaFarmaci");
            FarmaciList.SeparatorVisibility = SeparatorVisibility.None;
            FarmaciList.VerticalOptions = LayoutOptions.FillAndExpand;
            FarmaciList.Margin = new Thickness(10D, 5D, 10D, 0D);
            FarmaciList.BackgroundColor = GetResource<Color>("white");
            DataTemplate farmaciTemplate = new DataTemplate();
            FarmacoItemTemplate templateLoader = new FarmacoItemTemplate();
            templateLoader.parentValues = new object[] { farmaciTemplate, FarmaciList, listLayout, listBorder, mainLayout, rootLayout, this };
            templateLoader.root = this;
            ((Xamarin.Forms.Internals.IDataTemplate)farmaciTemplate).LoadTemplate = templateLoader.LoadDataTemplate;
            FarmaciList.ItemTemplate = farmaciTemplate;
            listLayout.Children.Add(FarmaciList);
            listBorder.Content = listLayout;
            mainLayout.Children.Add(listBorder);

            richiestaLayout.Spacing = 0D;
            richiestaLayout.VerticalOptions = LayoutOptions.End;

            richiestaPrescrizioneButton.HeightRequest = 75D;
            richiestaPrescrizioneButton.BackgroundColor = GetResource<Color>("primary");
            richiestaPrescrizioneButton.BorderRadius = 0;
            richiestaPrescrizioneButton.IsEnabled = false;
            richiestaPrescrizioneButton.Text = "Continua";
            richiestaPrescrizioneButton.FontAttributes = FontAttributes.Bold;
            richiestaPrescrizioneButton.FontSize = GetResource<double>("fontXL");
            richiestaPrescrizioneButton.TextColor = GetResource<Color>("white");
            richiestaPrescrizioneButton.VerticalOptions = LayoutOptions.End;
            AutomationProperties.SetIsInAccessibleTree(richiestaPrescrizioneButton, true);
            richiestaLayout.Children.Add(richiestaPrescrizioneButton);
            mainLayout.Children.Add(richiestaLayout);
            rootLayout.Children.Add(mainLayout);

            AbsoluteLayout.SetLayoutBounds(selezionaInvio, new Rectangle(0D, 1D, 1D, -1D));
            AbsoluteLayout.SetLayoutFlags(selezionaInvio, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            selezionaInvio.IsVisible = false;
            selezionaInvio.BackgroundColor = GetResource<Color>("primary");

            sendGrid.VerticalOptions = LayoutOptions.EndAndExpand;
            sendGrid.Margin = new Thickness(15D, 15D, 15D, 0D);
            titleRow.Height = GridLength.Auto;
            sendGrid.RowDefinitions.Add(titleRow);
            optionsRow.Height = GridLength.Auto;
            sendGrid.RowDefinitions.Add(optionsRow);
            titleColumn.Width = new GridLength(2D, GridUnitType.Star);
            sendGrid.ColumnDefinitions.Add(titleColumn);
            closeColumn.Width = GridLength.Star;
            sendGrid.ColumnDefinitions.Add(closeColumn);

            Grid.SetRow(sendTitle, 0);
            Grid.SetColumn(sendTitle, 0);
            sendTitle.Text = "Invia la tua richiesta tramite...";
            sendTitle.TextColor = GetResource<Color>("white");
            sendTitle.FontSize = GetResource<double>("fontL");
            sendTitle.FontFamily = GetResource<string>("BaseFont");
            sendTitle.HorizontalOptions = LayoutOptions.StartAndExpand;
            sendTitle.VerticalOptions = LayoutOptions.CenterAndExpand;
            AutomationProperties.SetIsInAccessibleTree(sendTitle, true);
            sendGrid.Children.Add(sendTitle);

            Grid.SetRow(btnCloseRequest, 0);
            Grid.SetColumn(btnCloseRequest, 1);
            btnCloseRequest.HorizontalOptions = LayoutOptions.EndAndExpand;
            AutomationProperties.SetIsInAccessibleTree(btnCloseRequest, true);
            AutomationProperties.SetName(btnCloseRequest, "Chiudi");

            closeIcon.Text = "i";
            closeIcon.HorizontalOptions = LayoutOptions.Center;
            closeIcon.TextColor = GetResource<Color>("white");
            closeIcon.FontSize = GetResource<double>("fontIcon");
            closeIcon.FontFamily = GetResource<string>("Icon");
            btnCloseRequest.Children.Add(closeIcon);

            lblClose.Text = "CHIUDI";
            lblClose.HorizontalOptions = LayoutOptions.Center;
            lblClose.TextColor = GetResource<Color>("white");
            lblClose.FontSize = GetResource<double>("fontS");
            lblClose.FontFamily = GetResource<string>("BaseFont");
            btnCloseRequest.Children.Add(lblClose);
            sendGrid.Children.Add(btnCloseRequest);

            Grid.SetRow(sendOptions, 1);
            Grid.SetColumn(sendOptions, 0);
            Grid.SetColumnSpan(sendOptions, 2);
            sendOptions.Padding = new Thickness(0D, 5D, 0D, 10D);
            sendOptions.Orientation = StackOrientation.Vertical;
            sendOptions.HorizontalOptions = LayoutOptions.StartAndExpand;

            firstRow.HorizontalOptions = LayoutOptions.StartAndExpand;
            firstRow.Margin = new Thickness(0D, 0D, 0D, 10D);
            firstRow.Orientation = StackOrientation.Horizontal;
            firstRow.Spacing = 8D;

            ambulatorio.HorizontalOptions = LayoutOptions.Start;
            ambulatorio.Spacing = 2D;
            AutomationProperties.SetIsInAccessibleTree(ambulatorio, true);
            AutomationProperties.SetLabeledBy(ambulatorio, lblFisso);
            AutomationProperties.SetName(ambulatorio, "Fisso");

            fissoIcon.Text = "a";
            fissoIcon.SetValue(CustomLabel.ForceOneLineProperty, true);
            fissoIcon.HorizontalOptions = LayoutOptions.Center;
            fissoIcon.TextColor = GetResource<Color>("white");
            fissoIcon.FontSize = GetResource<double>("fontIconXXL");
            fissoIcon.FontFamily = GetResource<string>("Icon");
            ambulatorio.Children.Add(fissoIcon);

            lblFisso.Text = "Fisso";
            lblFisso.HorizontalOptions = LayoutOptions.Center;
            lblFisso.TextColor = GetResource<Color>("white");
            lblFisso.FontSize = GetResource<double>("fontSM");
            lblFisso.FontFamily = GetResource<string>("BaseFont");
            ambulatorio.Children.Add(lblFisso);
            firstRow.Children.Add(ambulatorio);

            cellulare.HorizontalOptions = LayoutOptions.StartAndExpand;
            cellulare.Spacing = 2D;
            AutomationProperties.SetIsInAccessibleTree(cellulare, true);
            AutomationProperties.SetLabeledBy(cellulare, lblCellulare);
            AutomationProperties.SetName(cellulare, "Cellulare");

            cellulareIcon.Text = "b";
            cellulareIcon.SetValue(CustomLabel.ForceOneLineProperty, true);
            cellulareIcon.HorizontalOptions = LayoutOptions.Center;
            cellulareIcon.TextColor = GetResource<Color>("white");
            cellulareIcon.FontSize = GetResource<double>("fontIconXXL");
            cellulareIcon.FontFamily = GetResource<string>("Icon");
            cellulare.Children.Add(cellulareIcon);

            lblCellulare.Text = "Cellulare";
            lblCellulare.TextColor = GetResource<Color>("white");
            lblCellulare.FontSize = GetResource<double>("fontSM");
            lblCellulare.FontFamily = GetResource<string>("BaseFont");
            lblCellulare.HorizontalOptions = LayoutOptions.Center;
            cellulare.Children.Add(lblCellulare);
            firstRow.Children.Add(cellulare);

            email.HorizontalOptions = LayoutOptions.Start;
            email.Spacing = 2D;
            AutomationProperties.SetIsInAccessibleTree(email, true);
            AutomationProperties.SetName(email, "email");
            AutomationProperties.SetLabeledBy(email, lblEmail);

            emailIcon.Text = "c";
            emailIcon.SetValue(CustomLabel.ForceOneLineProperty, true);
            emailIcon.HorizontalOptions = LayoutOptions.Center;
            emailIcon.TextColor = GetResource<Color>("white");
            emailIcon.FontSize = GetResource<double>("fontIconXXL");
            emailIcon.FontFamily = GetResource<string>("Icon");
            email.Children.Add(emailIcon);

            lblEmail.Text = "e-mail";
            lblEmail.TextColor = GetResource<Color>("white");
            lblEmail.FontSize = GetResource<double>("fontSM");
            lblEmail.FontFamily = GetResource<string>("BaseFont");
            lblEmail.HorizontalOptions = LayoutOptions.Center;
            email.Children.Add(lblEmail);
            firstRow.Children.Add(email);
            sendOptions.Children.Add(firstRow);

            secondRow.Margin = new Thickness(0D, 0D, 0D, 15D);
            secondRow.Orientation = StackOrientation.Horizontal;
            secondRow.HorizontalOptions = LayoutOptions.StartAndExpand;
            secondRow.Spacing = 8D;

            sms.HorizontalOptions = LayoutOptions.Start;
            sms.Spacing = 2D;
            AutomationProperties.SetIsInAccessibleTree(sms, true);
            AutomationProperties.SetName(sms, "sms");
            AutomationProperties.SetLabeledBy(sms, lblSms);

            smsIcon.Text = "d";
            smsIcon.SetValue(CustomLabel.ForceOneLineProperty, true);
            smsIcon.HorizontalOptions = LayoutOptions.Center;
            smsIcon.TextColor = GetResource<Color>("white");
            smsIcon.FontSize = GetResource<double>("fontIconXXL");
            smsIcon.FontFamily = GetResource<string>("Icon");
            sms.Children.Add(smsIcon);

            lblSms.Text = "Sms";
            lblSms.TextColor = GetResource<Color>("white");
            lblSms.FontSize = GetResource<double>("fontSM");
            lblSms.FontFamily = GetResource<string>("BaseFont");
            lblSms.HorizontalOptions = LayoutOptions.Center;
            sms.Children.Add(lblSms);
            secondRow.Children.Add(sms);

            whatsapp.HorizontalOptions = LayoutOptions.Start;
            whatsapp.Spacing = 2D;
            AutomationProperties.SetIsInAccessibleTree(whatsapp, true);
            AutomationProperties.SetName(whatsapp, "Whatsapp");
            AutomationProperties.SetLabeledBy(whatsapp, lblWhatsapp);

            whatsappIcon.Text = "e";
            whatsappIcon.SetValue(CustomLabel.ForceOneLineProperty, true);
            whatsappIcon.HorizontalOptions = LayoutOptions.Center;
            whatsappIcon.TextColor = GetResource<Color>("white");
            whatsappIcon.FontSize = GetResource<double>("fontIconXXL");
            whatsappIcon.FontFamily = GetResource<string>("Icon");
            whatsapp.Children.Add(whatsappIcon);

            lblWhatsapp.Text = "Whatsapp";
            lblWhatsapp.TextColor = GetResource<Color>("white");
            lblWhatsapp.FontSize = GetResource<double>("fontSM");
            lblWhatsapp.FontFamily = GetResource<string>("BaseFont");
            lblWhatsapp.HorizontalOptions = LayoutOptions.Center;
            whatsapp.Children.Add(lblWhatsapp);
            secondRow.Children.Add(whatsapp);
            sendOptions.Children.Add(secondRow);
            sendGrid.Children.Add(sendOptions);
            selezionaInvio.Children.Add(sendGrid);
            rootLayout.Children.Add(selezionaInvio);
            Content = rootLayout;
        }

        private T GetResource<T>(string key) {
            if (Resources != null && Resources.TryGetValue(key, out object value)) {
                return (T)value;
            }
            return (T)Application.Current.Resources[key];
        }
    }
}
