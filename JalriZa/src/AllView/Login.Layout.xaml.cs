/*
 * Builds the login page in code and wires up its behaviour. The constructor lays out the controls
 * first: the logo, the SPID and CIE buttons, the vaccine booking banner, the footer links, and a
 * centred popup over a dimmed layer. It then starts a background count of new notices, whose
 * result updates the footer row on the main thread, and finally attaches the tap handlers. The
 * SPID and CIE taps give their provider to the shared AuthService singleton and start
 * authentication, while the other taps replace the application's main page. The popup's controls
 * share one close handler that releases a semaphore, which is how a caller waiting on the popup
 * resumes.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using System.Linq;

using JalriZa.PCL;

namespace JalriZa.AllView
{
    public partial class Login : ContentPage
    {
        /// <summary>
        /// The SPID and CIE login buttons built by CreateLoginButton; tapping either one starts
        /// authentication with that provider.
        /// </summary>
        private StackLayout stkSpid;
        private StackLayout stkCie;
        private StackLayout stkCovid;
        /// <summary>
        /// Footer row for new notices; its text and visibility are set once the background count
        /// returns.
        /// </summary>
        private StackLayout stkSegnalazioni;
        /// <summary>
        /// Text label inside stkSegnalazioni, handed out by CreateLinkRow so the count can rewrite
        /// it later.
        /// </summary>
        private CustomLabel lblSegnalazioni;
        private CustomSeparator sepSegnalazioni;
        private StackLayout stkScopri;
        private StackLayout stkCredenziali;
        private StackLayout stkVers;
        private CustomLabel versione;
        /// <summary>
        /// Full-page black layer at 0.6 opacity that starts hidden; it is added after the page
        /// content, so it draws above it.
        /// </summary>
        private StackLayout PupUpBackground;
        /// <summary>
        /// Holds the popup: it is positioned at the proportional centre (0.5, 0.5) with size -1 so
        /// it sizes to its content, and it is added last so it sits on top of everything.
        /// </summary>
        private StackLayout MainRelativeLayout;
        private ContentView PopUp;
        private ContentView LoadingOverlay;
        private CustomLabel PopUpTitle;
        private CustomLabel PopUpText;
        private CustomButton PopUpButton;
        /// <summary>
        /// The store button and GoToStoreClose start hidden and are the update variants of
        /// PopUpButton and popUpClose; unlike those two, they also open the store.
        /// </summary>
        private CustomButton GotoStoreButton;
        private StackLayout popUpClose;
        private StackLayout GoToStoreClose;
        private ActivityIndicatorView act = new ActivityIndicatorView { IsVisible = false };
        private JalriZa.BusinessObjects.Aggiornamento agg;
        private System.Collections.Generic.Dictionary<string, string> helps = Masterdetail.HelpManager.GetHelpDict();
        /// <summary>
        /// Starts at 0, so a wait blocks until the popup is dismissed.
        /// </summary>
        private System.Threading.SemaphoreSlim semaphore = new System.Threading.SemaphoreSlim(0);

        /// <summary>
        /// Costruttore classe Login
        /// </summary>
        public Login()
        {
            // This must run before the task and AttachEvents below, because both use fields it
            // assigns, such as stkSegnalazioni and lblSegnalazioni.
            InitializeComponent();
            // Keeps the layout inside the iOS safe area, clear of the notch and the home
            // indicator.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            // CONTEGGIO SEGNALAZIONI
            Task.Run(async () =>
            {
                // The count runs on a thread-pool thread so the page finishes building without
                // waiting for it; it uses the same AuthService singleton as the login taps.
                int numSegnalazioni = await new SegnalaManager(IocContainer.GetSingleton<Services.AuthService>()).GetNumPratiche();

                // Controls may only be changed on the main thread, so the result is marshalled
                // back before the footer row is touched.
                Device.InvokeOnMainThreadAsync(() =>
                {
                    try
                    {
                        // For example, a count of 1 gives the singular text, 4 gives "Hai 4 nuove
                        // segnalazioni", and 0 or less hides the row.
                        if (numSegnalazioni > 0)
                        {
                            if (numSegnalazioni == 1)
                            {
                                lblSegnalazioni.Text = "Hai una nuova segnalazione";
                                AutomationProperties.SetName(stkSegnalazioni, "Hai una nuova segnalazione pulsante");
                            }

                            if (numSegnalazioni > 1)
                            {
                                lblSegnalazioni.Text = $"Hai {numSegnalazioni} nuove segnalazioni";
                                AutomationProperties.SetName(stkSegnalazioni, $"Hai {numSegnalazioni} nuove segnalazioni");
                            }
                        }
                        else
                        {
                            // Setting the height to 0 as well as hiding the row removes its space,
                            // so the footer links below move up.
                            stkSegnalazioni.IsVisible = false;
                            stkSegnalazioni.HeightRequest = 0;
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            }
            );

            setAccessibilityGruppi();
            setAccessibilityPage();
            AttachEvents();
        }

        /// <summary>
        /// Gives each interactive row its own TapGestureRecognizer; the handlers read fields, so
        /// this runs last in the constructor.
        /// </summary>
        private void AttachEvents()
        {
            AddTap(stkSpid, stkSpid_Tap);
            AddTap(stkCie, stkCie_Tap);
            AddTap(stkCovid, crmCovidVaccinazione_Tap);
            AddTap(stkSegnalazioni, stkSegnalazioni_Tap);
            AddTap(stkScopri, openFaq);
            // The credentials row replaces the whole main page with ScegliLogin rather than
            // pushing it, so there is no navigation back to this instance.
            AddTap(stkCredenziali, (s, e) => Xamarin.Forms.Application.Current.MainPage = new ScegliLogin());
            AddTap(stkVers, versione_Tap);
        }

        /// <summary>
        /// Subscribes the handler before attaching the recognizer, so the first tap already reaches
        /// it; CreatePopUp also uses this for its close links.
        /// </summary>
        private static void AddTap(View view, EventHandler handler)
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += handler;
            GestureManager.AddGesture(view, tap);
        }

        /// <summary>
        /// The popup of ShowAlert and ShowUpdateAlert, shown at the centre over PupUpBackground:
        /// its button or close link hides it and releases the waiting caller; the store button
        /// and the update's close link open the store first.
        /// </summary>
        private void CreatePopUp()
        {
            // Must run after MainRelativeLayout exists, because the popup is added to it at the
            // end; InitializeComponent calls it right after adding that layout.
            LoadingOverlay = new ContentView { IsVisible = false };
            PopUpTitle = CreateLabel("", LayoutOptions.Center, LayoutOptions.StartAndExpand, "BaseFont", "fontXL", "black");
            PopUpTitle.FontAttributes = FontAttributes.Bold;
            PopUpText = CreateLabel("", LayoutOptions.Start, LayoutOptions.Center, "BaseFont", "fontM", "black");
            PopUpText.Margin = new Thickness(10, 10, 10, 20);
            // Plain close link; GoToStoreClose on the next line has the same look but starts
            // hidden and sends the user to the store.
            popUpClose = new StackLayout { HorizontalOptions = LayoutOptions.EndAndExpand, Children = { CreateLabel("CHIUDI", LayoutOptions.Center, LayoutOptions.Center, "BaseFont", "fontS", "primary") } };
            GoToStoreClose = new StackLayout { HorizontalOptions = LayoutOptions.EndAndExpand, IsVisible = false, Children = { CreateLabel("CHIUDI", LayoutOptions.Center, LayoutOptions.Center, "BaseFont", "fontS", "primary") } };
            PopUpButton = new CustomButton { BackgroundColor = StaticVariables.PRIMARY, TextColor = StaticVariables.WHITE, Margin = new Thickness(10, 0, 10, 10) };
            GotoStoreButton = new CustomButton { Text = "Aggiorna ora", IsVisible = false, BackgroundColor = StaticVariables.PRIMARY, TextColor = StaticVariables.WHITE, Margin = new Thickness(10, 0, 10, 10) };
            PopUp = new ContentView
            {
                IsVisible = false,
                BackgroundColor = StaticVariables.WHITE,
                Content = new StackLayout
                {
                    Children =
                    {
                        new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(10), Children = { PopUpTitle, popUpClose, GoToStoreClose } },
                        PopUpText, PopUpButton, GotoStoreButton, LoadingOverlay
                    }
                }
            };
            // One handler serves all four popup controls, and the sender decides whether the store
            // is opened afterwards.
            EventHandler close = async (s, e) =>
            {
                // Tapping GotoStoreButton or GoToStoreClose gives true; PopUpButton or popUpClose
                // gives false.
                bool toStore = s == GotoStoreButton || s == GoToStoreClose;
                // Restores the plain button and close link, so the next popup starts from the
                // default layout whichever variant was just shown.
                PopUpButton.IsVisible = true;
                popUpClose.IsVisible = true;
                GotoStoreButton.IsVisible = false;
                GoToStoreClose.IsVisible = false;
                await Masterdetail.HelpManager.playEffect(false);
                CloseAlert();
                if (toStore)
                {
                    ((App)Xamarin.Forms.Application.Current).GoToStore();
                }
                // The release comes last, so the waiting caller resumes only after the popup has
                // closed and any store call has been made.
                semaphore.Release();
            };
            PopUpButton.Clicked += close;
            GotoStoreButton.Clicked += close;
            AddTap(popUpClose, close);
            AddTap(GoToStoreClose, close);
            // The popup lives in the centred MainRelativeLayout, above the dimming layer.
            MainRelativeLayout.Children.Add(PopUp);
        }

        /// <summary>
        /// Costruzione dei controlli grafici della pagina
        /// </summary>
        private void InitializeComponent()
        {
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            var mainLayout = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var pageLayout = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 0),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            SetStaticResource(pageLayout, VisualElement.BackgroundColorProperty, "white");
            AbsoluteLayout.SetLayoutBounds(pageLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(pageLayout, AbsoluteLayoutFlags.All);

            // Logo
            var logoImage = new Image
            {
                Source = "logo_inline.png",
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 200,
                Margin = new Thickness(0, 20, 0, 20)
            };
            AutomationProperties.SetName(logoImage, "Logo Sanità chilometro zero");
            var logoLayout = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            logoLayout.Children.Add(logoImage);
            pageLayout.Children.Add(logoLayout);

            // Pulsanti di accesso
            var loginGrid = new Grid();
            loginGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            loginGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            loginGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            loginGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            loginGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            stkSpid = CreateLoginButton("logoSpid.png", "Entra con SPID", "Entra con SPÌD Pulsante", LayoutOptions.StartAndExpand);
            Grid.SetColumn(stkSpid, 0);
            Grid.SetRow(stkSpid, 1);
            loginGrid.Children.Add(stkSpid);

            stkCie = CreateLoginButton("logoCie.png", "Entra con CIE", "Entra con CÌE pulsante", LayoutOptions.Start);
            Grid.SetColumn(stkCie, 0);
            Grid.SetRow(stkCie, 2);
            loginGrid.Children.Add(stkCie);

            var loginLayout = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            loginLayout.Children.Add(loginGrid);
            pageLayout.Children.Add(loginLayout);

            // Prenotazione vaccino
            stkCovid = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 0, 10, 0),
                Margin = new Thickness(0, 5, 0, 5)
            };
            AutomationProperties.SetName(stkCovid, "Prenota in vaccino anti covid 19 pulsante");
            AutomationProperties.SetIsInAccessibleTree(stkCovid, true);
            SetStaticResource(stkCovid, VisualElement.BackgroundColorProperty, "covid");
            stkCovid.Children.Add(new Image
            {
                Source = "logoCovid.png",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 60,
                WidthRequest = 60
            });

            var covidTextLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            AutomationProperties.SetIsInAccessibleTree(covidTextLayout, false);

            var covidTitle = CreateLabel("Prenota il vaccino", LayoutOptions.End, LayoutOptions.CenterAndExpand, "BaseFont", "fontXL", "white");
            covidTitle.FontAttributes = FontAttributes.Bold;
            covidTitle.SetValue(CustomLabel.PaddingProperty, new Thickness(0));
            covidTitle.Margin = new Thickness(0, 5, 0, -5);
            covidTextLayout.Children.Add(covidTitle);

            var covidSubtitle = CreateLabel("anti Covid-19", LayoutOptions.Start, LayoutOptions.CenterAndExpand, "BaseFont", "fontXL", "white");
            covidSubtitle.FontAttributes = FontAttributes.Bold;
            covidSubtitle.SetValue(CustomLabel.PaddingProperty, new Thickness(0));
            covidSubtitle.Margin = new Thickness(0, -5, 0, 5);
            covidTextLayout.Children.Add(covidSubtitle);

            stkCovid.Children.Add(covidTextLayout);
            pageLayout.Children.Add(stkCovid);

            // Segnalazioni, domande frequenti e versione
            var footerLayout = new StackLayout { VerticalOptions = LayoutOptions.End };

            var topSeparator = new CustomSeparator
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End
            };
            topSeparator.SetValue(CustomSeparator.SeparatorStyleProperty, "dotted");
            footerLayout.Children.Add(topSeparator);

            stkSegnalazioni = CreateLinkRow("L", "Hai N nuove segnalazioni", "Hai N nuove segnalazioni pulsante", out lblSegnalazioni);
            footerLayout.Children.Add(stkSegnalazioni);

            sepSegnalazioni = new CustomSeparator
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End
            };
            sepSegnalazioni.SetValue(CustomSeparator.SeparatorStyleProperty, "dotted");
            footerLayout.Children.Add(sepSegnalazioni);

            CustomLabel lblCredenziali;
            stkCredenziali = CreateLinkRow("K", "Accedi con le credenziali", "Accedi con le credenziali pulsante", out lblCredenziali);
            footerLayout.Children.Add(stkCredenziali);

            CustomLabel lblScopri;
            stkScopri = CreateLinkRow("K", "Domande frequenti", "Domande frequenti pulsante", out lblScopri);
            footerLayout.Children.Add(stkScopri);

            stkVers = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            versione = CreateLabel("vers.", LayoutOptions.End, LayoutOptions.CenterAndExpand, "BaseFont", "fontS", "default");
            versione.FontAttributes = FontAttributes.Bold;
            stkVers.Children.Add(versione);
            footerLayout.Children.Add(stkVers);

            pageLayout.Children.Add(footerLayout);
            mainLayout.Children.Add(pageLayout);

            // Sfondo dei popup
            PupUpBackground = new StackLayout
            {
                BackgroundColor = Color.Black,
                Opacity = 0.6,
                IsVisible = false
            };
            AbsoluteLayout.SetLayoutBounds(PupUpBackground, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(PupUpBackground, AbsoluteLayoutFlags.All);
            mainLayout.Children.Add(PupUpBackground);

            MainRelativeLayout = new StackLayout { Padding = new Thickness(10, 0, 10, 0) };
            AbsoluteLayout.SetLayoutBounds(MainRelativeLayout, new Rectangle(0.5, 0.5, -1, -1));
            AbsoluteLayout.SetLayoutFlags(MainRelativeLayout, AbsoluteLayoutFlags.PositionProportional);
            mainLayout.Children.Add(MainRelativeLayout);
            CreatePopUp();

            Content = mainLayout;
        }

        /// <summary>
        /// Crea un pulsante di accesso con logo, separatore e testo
        /// </summary>
        private static StackLayout CreateLoginButton(string imageFile, string text, string automationName, LayoutOptions verticalOptions)
        {
            // Horizontal row holding a 40x40 logo, a 1-pixel white vertical bar and a bold white
            // label; both login buttons take their background from the "spid" resource.
            var button = new StackLayout
            {
                IsVisible = true,
                VerticalOptions = verticalOptions,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10),
                Margin = new Thickness(0, 5, 0, 5)
            };
            // The name goes on the whole row, and the row is kept in the accessible tree, so a
            // screen reader announces it as one control.
            AutomationProperties.SetName(button, automationName);
            AutomationProperties.SetIsInAccessibleTree(button, true);
            SetStaticResource(button, VisualElement.BackgroundColorProperty, "spid");

            button.Children.Add(new Image
            {
                Source = imageFile,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 40,
                WidthRequest = 40
            });

            var separator = new BoxView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 1,
                Margin = new Thickness(5, 0, 30, 0)
            };
            SetStaticResource(separator, BoxView.ColorProperty, "white");
            button.Children.Add(separator);

            var label = CreateLabel(text, LayoutOptions.Center, LayoutOptions.StartAndExpand, "BaseFont", "fontXL", "white");
            label.FontAttributes = FontAttributes.Bold;
            button.Children.Add(label);

            return button;
        }

        /// <summary>
        /// Crea una riga con icona, testo sottolineato e indicazione "LEGGI"
        /// </summary>
        private static StackLayout CreateLinkRow(string icon, string text, string automationName, out CustomLabel textLabel)
        {
            // Row with an icon glyph, an underlined bold text and a "LEGGI" marker at the end; the
            // text label is also returned through the out parameter so the caller can change it.
            var row = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 7
            };
            AutomationProperties.SetName(row, automationName);
            AutomationProperties.SetIsInAccessibleTree(row, true);

            // The icon text is drawn with the "Icon" font resource, so its characters show as
            // glyphs rather than letters.
            row.Children.Add(CreateLabel(icon, LayoutOptions.Center, LayoutOptions.Start, "Icon", "fontIconM", "primary"));

            textLabel = CreateLabel(text, LayoutOptions.Center, LayoutOptions.StartAndExpand, "BaseFont", "fontM", "black");
            textLabel.SetValue(CustomLabel.IsUnderlineProperty, true);
            textLabel.FontAttributes = FontAttributes.Bold;
            row.Children.Add(textLabel);

            var readLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.End
            };
            readLayout.Children.Add(CreateLabel("I", LayoutOptions.Center, LayoutOptions.CenterAndExpand, "Icon", "fontIcon", "primary"));
            readLayout.Children.Add(CreateLabel("LEGGI", LayoutOptions.Center, LayoutOptions.Center, "BaseFont", "fontS", "primary"));
            row.Children.Add(readLayout);

            return row;
        }

        /// <summary>
        /// Crea una label con font, dimensione e colore presi dalle risorse
        /// </summary>
        private static CustomLabel CreateLabel(string text, LayoutOptions verticalOptions, LayoutOptions horizontalOptions, string fontFamilyKey, string fontSizeKey, string textColorKey)
        {
            // Font family, size and colour come from application resources by key, so every label
            // follows the shared theme values.
            var label = new CustomLabel
            {
                Text = text,
                VerticalOptions = verticalOptions,
                HorizontalOptions = horizontalOptions
            };
            SetStaticResource(label, Label.FontFamilyProperty, fontFamilyKey);
            SetStaticResource(label, Label.FontSizeProperty, fontSizeKey);
            SetStaticResource(label, Label.TextColorProperty, textColorKey);
            return label;
        }

        /// <summary>
        /// Imposta una proprietà con il valore della risorsa dell'applicazione
        /// </summary>
        private static void SetStaticResource(BindableObject target, BindableProperty property, string key)
        {
            // The resource is read once and its value is set directly, so later changes to the
            // resource do not reach the control; the key must exist in the application resources.
            target.SetValue(property, Xamarin.Forms.Application.Current.Resources[key]);
        }

        /// <summary>
        /// Settings dei gruppi di controlli grafici a livello di accessibilità
        /// </summary>
        public void setAccessibilityGruppi()
        {
        }

        /// <summary>
        /// Settings a livello di accessibilità di tutti i controlli grafici
        /// </summary>
        public void setAccessibilityPage()
        {
        }

        /// <summary>
        /// Launch Covid Vaccination Scheduler
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="regId"></param>
        void navigateToBooking(string appId, string regId)
        {
            try
            {
                // The booking page takes the place of this one; its back returns to a new Login.
                Xamarin.Forms.Application.Current.MainPage = new AllView.VaccinationDetails(appId, regId);
            }
            catch (Exception)
            { }
        }

        //-----------------------------//
        /// Codice di gestione eventi //
        //-----------------------------//

        /// <summary>
        /// Evento click sulla label del pulsante CovidVaccinazione
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void crmCovidVaccinazione_Tap(Object sender, EventArgs e)
        {
            // Passes two fixed identifiers unchanged to the booking page.
            this.navigateToBooking("IT_ER", "sanita-covid");
        }


        // EVENTO CIE

        /// <summary>
        /// Pulsante di accesso professionisti con token CIE
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void stkCie_Tap(Object sender, EventArgs e)
        {
            // The CieID app needs Android 6.0 (API 23): older devices get the page that explains it.
            if ((int)Android.OS.Build.VERSION.SdkInt < 23)
            {
                // Returns straight away so no authentication attempt starts on an unsupported
                // device.
                Xamarin.Forms.Application.Current.MainPage = new CieNonCompatibile();
                return;
            }
            try
            {
                // SetProvider runs before BeginAuth so the CIE provider is in place when
                // authentication starts; any exception is shown as an alert with its message.
                Services.AuthService authService = IocContainer.GetSingleton<Services.AuthService>();
                authService.SetProvider(Services.AuthService.ProviderType.Cie);
                authService.BeginAuth();
            }
            catch (Exception ex)
            {
                DisplayAlert("Errore", ex.Message, "Ok");
            }
        }


        // EVENTO SPID
        /// <summary>
        /// Pulsante di accesso professionisti con token SPID
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void stkSpid_Tap(Object sender, EventArgs e)
        {
            try
            {
                // Same sequence as the CIE path, but selecting the SPID provider on the shared
                // AuthService instance.
                Services.AuthService authService = IocContainer.GetSingleton<Services.AuthService>();
                authService.SetProvider(Services.AuthService.ProviderType.Spid);
                authService.BeginAuth();
            }
            catch (Exception ex)
            {
                // The SPID path shows its alert through the main thread and adds an "errore:"
                // prefix, unlike the CIE path.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert("Errore", "errore: " + ex.Message, "Ok");
                });
            }
        }


        /// <summary>
        /// Tocco sulla label Segnalazioni (apertura pagina segnalazione)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void stkSegnalazioni_Tap(Object sender, EventArgs e)
        {
            // Opens the notices page in place of this one; its back returns to a new Login.
            Xamarin.Forms.Application.Current.MainPage = new ListaSegnalazioniPage();
        }


        /// <summary>
        /// Tocco su versione corrente
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void versione_Tap(Object sender, EventArgs e)
        {
        }
    }
}
