/*
 * Shows a FAQ page: the list of FAQ entries is fetched from the backend, merged into an embedded
 * HTML template and shown in a WebView, and links the user taps are routed to the mail client, the
 * browser or an in-app page. A modal popup, built in code and placed over the XAML layout, serves
 * as the alert dialog. ShowAlert makes the popup visible and then waits on a semaphore, which the
 * popup's button or its close area releases. The loading overlay is shared by the load path and
 * the popup, so it stays up from the fetch until the list renders or the alert is dismissed.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;
using JalriZa.BusinessObjects;
using System.Reflection;
using System.IO;
using System.Net.Http.Formatting;
using JalriZa.PCL;
using JalriZa.Masterdetail;
using Device = Xamarin.Forms.Device;
using Application = Xamarin.Forms.Application;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaqPage : ContentPage
    {
        /// <summary>
        /// Holds the task of the asynchronous load started in the constructor, so callers can await
        /// it.
        /// </summary>
        public Task Initialization { get; private set; }
        public ContentView PopUp;
        public CustomLabel PopUpTitle;
        public CustomLabel PopUpText;
        public CustomButton PopUpButton;
        public StackLayout popUpClose; 
        private List<Faq> listaFaq = new List<Faq>();
        /// <summary>
        /// Starts at zero, so every WaitAsync in ShowAlert blocks until a popup button or close tap
        /// calls Release; each Release lets one waiter continue.
        /// </summary>
        private SemaphoreSlim semaphore = new SemaphoreSlim(0);

        public FaqPage()
        {
            InitializeComponent();

            // Cookies are cleared every time this page is constructed, before any content is
            // loaded.
            DependencyService.Get<JalriZa.PCL.DependencyServices.IClearCookies>().ClearAllCookies();

            // popup inizio
            PopUpTitle = new CustomLabel()
            {              
                VerticalOptions = LayoutOptions.Center,
                TextColor = StaticVariables.BLACK,
                FontAttributes = FontAttributes.Bold,
                ForceOneLine = true,
                FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                FontSize = (double)Application.Current.Resources["fontXL"],
                HorizontalOptions = LayoutOptions.StartAndExpand,

            };

            AutomationProperties.SetIsInAccessibleTree(PopUpTitle, true);

            // close popup
            var labelText = new CustomLabel()
            {
                Text = "CHIUDI",
                ForceOneLine = true,
                TextColor = StaticVariables.PRIMARY,
                FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform]
            };

            labelText.VerticalOptions = LayoutOptions.Center;
            labelText.HorizontalTextAlignment = TextAlignment.Center;
            labelText.HorizontalOptions = LayoutOptions.Center;
            labelText.FontSize = (double)Application.Current.Resources["fontS"];


            var labelIcon = new CustomLabel()
            {
                Text = "i",
                ForceOneLine = true,
                TextColor = StaticVariables.PRIMARY,
                FontFamily = HelpManager.FONT_ICON[Device.RuntimePlatform]
            };

            labelIcon.VerticalOptions = LayoutOptions.Center;
            labelIcon.HorizontalTextAlignment = TextAlignment.Center;
            labelIcon.HorizontalOptions = LayoutOptions.Center;
            labelIcon.FontSize = (double)Application.Current.Resources["fontIcon"];

            // The icon and the "CHIUDI" text are grouped in one layout so that a single tap
            // gesture and a single accessibility name cover both.
            popUpClose = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    labelIcon, labelText
                }
            };
            AutomationProperties.SetIsInAccessibleTree(popUpClose, true);
            AutomationProperties.SetName(popUpClose, "Chiudi");

            PopUpText = new CustomLabel()
            {
                Text = string.Empty,
                TextColor = StaticVariables.BLACK,
                FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 10, 10, 20),
                FontSize = (double)Application.Current.Resources["fontM"],
                VerticalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.Center


            };
            AutomationProperties.SetIsInAccessibleTree(PopUpText, true);
            PopUpButton = new CustomButton()
            {
                Margin = new Thickness(10, 0, 10, 10),
                FontSize = (double)Application.Current.Resources["fontL"],
                TextColor = StaticVariables.WHITE,
                FontAttributes = FontAttributes.Bold,
                FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                BackgroundColor = StaticVariables.PRIMARY,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderRadius = 0,
            };
            AutomationProperties.SetIsInAccessibleTree(PopUpButton, true);

            // The outer black view with a 3-unit inner margin around a white view draws a black
            // frame around the popup; it starts hidden until ShowAlert runs.
            PopUp = new ContentView()
            {
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = StaticVariables.BLACK,
                IsVisible = false,
                Content = new ContentView()
                {
                    Margin = new Thickness(3, 3, 3, 3),
                    BackgroundColor = StaticVariables.WHITE,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = new StackLayout()
                    {
                        Children =
                        {
                            new StackLayout()
                            {
                                Margin = new Thickness(10, 10, 10, 10),
                                Orientation = StackOrientation.Horizontal,
                                Children =
                                {
                                    PopUpTitle,
                                    popUpClose
                                }
                            },
                            new CustomSeparator()
                            {
                                HeightRequest = 10,
                                StrokeColor = StaticVariables.BLACK
                            },
                            PopUpText,
                            PopUpButton
                        }
                    }
                }
            };
            // popup  fine

            PopUpButton.Clicked += async (object sender, EventArgs e) =>
            {
                // The button plays the effect with true while the close tap uses false, so the two
                // ways of dismissing give different feedback.
                await HelpManager.playEffect(true);
                CloseAlert();
                // Release must follow CloseAlert so the awaiting ShowAlert resumes only after the
                // popup and overlay are already hidden.
                semaphore.Release();
            };

            var closeGesture = new TapGestureRecognizer();
            closeGesture.Tapped += async (s, e) =>
                {
                    // Closing through the header makes the button and close area visible again, so
                    // the next alert shows both.
                    PopUpButton.IsVisible = true;
                    popUpClose.IsVisible = true;
                    await HelpManager.playEffect(false);
                    CloseAlert();
                    semaphore.Release();
                };
            GestureManager.AddGesture(popUpClose, closeGesture);

            // The popup spans the parent's full height, with a 10-unit inset on each side; on a
            // 400-wide layout it sits at x=10 with width 380.
            MainRelativeLayout.Children.Add(
            //overlay contenitore popup
                PopUp,
                    Constraint.RelativeToParent((RelativeLayout p) =>
                    {
                        return 10;
                    }),
                    Constraint.RelativeToParent((RelativeLayout p) =>
                    {
                        return 0;
                    }),
                                    Constraint.RelativeToParent((RelativeLayout p) =>
                    {
                        return p.Width - 20;
                    }),
                    Constraint.RelativeToParent((RelativeLayout p) =>
                    {
                        return p.Height;
                    })
               );
            // The load starts here without being awaited; the constructor returns at once and the
            // task is kept in Initialization.
            Initialization = InitializeAsync();
            AttachEvents();
        }

        /// <summary>
        /// Hides the overlay too, since ShowAlert shows it together with the popup.
        /// </summary>
        public void CloseAlert()
        {
            PopUp.IsVisible = false;
            LoadingOverlay.IsVisible = false;
        }

        /// <summary>
        /// Finishes only after the user dismisses the popup, because it waits on the semaphore that
        /// the popup's button or close tap releases.
        /// </summary>
        public async Task ShowAlert(string title, string text, string buttonText = "ok")
        {
            this.PopUpTitle.Text = HelpManager.CapitalizeFirst(title);
            this.PopUpText.Text = text;
            this.PopUpButton.Text = HelpManager.CapitalizeFirst(buttonText);
            this.PopUp.IsVisible = true;
            this.LoadingOverlay.IsVisible = true;
            PopUp.VerticalOptions = LayoutOptions.Center;
            // The scroll content is taken out of the accessibility tree while the popup is up, so
            // screen readers focus on the dialog, and it is put back once the wait ends.
            MyAccessibilityManager.SetAccessibility(mainScroll, false);

            await semaphore.WaitAsync();
            MyAccessibilityManager.SetAccessibility(mainScroll, true);
        }

        private async Task InitializeAsync()
        {
            // The overlay stays up during the fetch; getFaqListText hides it when entries exist,
            // or leaves it up under the error alert when none arrive.
            LoadingOverlay.IsVisible = true;
            listaFaq = await BackendManager.GetFaq();
            // The FAQ list must be loaded before this call, because the template's placeholder is
            // filled from listaFaq while the HTML is built.
            this.loadHtml("JalriZa.PCL.Files.FaqPage.html", this.faqWebView);
        }

        private void loadHtml(string fileName, WebView view)
        {
            // A missing resource name or view makes the method do nothing.
            if (string.IsNullOrEmpty(fileName) || view == null)
            {
                return;
            }
            // The HTML is read as an embedded resource from the assembly that contains
            // CustomLabel, so the name must match that assembly's resource name exactly.
            Stream stream = typeof(CustomLabel).GetTypeInfo().Assembly.GetManifestResourceStream(fileName);
            string text = "";
            using (StreamReader reader = new StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            // replace
            text = text.Replace("@faqList", getFaqListText())
                                    .Replace("#RESETPW", StaticVariables.RESET_PASSWORD);

            HtmlWebViewSource htmlSource = new HtmlWebViewSource();
            htmlSource.Html = text;
            view.Source = htmlSource;
        }

        /// <summary>
        /// Builds one HTML block per entry and joins them with newlines; the page's own script can
        /// pair each header with its paragraph through the shared data-key.
        /// </summary>
        private string getFaqListText()
        {
            string output = "";
            if (listaFaq.Count>0)
            {
                foreach (Faq faq in listaFaq)
                {
                    // Placeholders: {0} is the entry id, used as data-key on the header, the arrow
                    // icon and the paragraph; {1} is the title; {2} is the body text. The
                    // paragraph starts with the "hided" class, and the second polyline of the
                    // arrow starts with display:none.
                    string faqTemplate = @"
<div class=""container"">
        <div class=""header"" data-key=""{0}"">
            <div class=""noEvents left"">
               {1}
            </div>
            <svg class=""noEvents right"" style=""min-width:30px;"" data-key=""{0}"" xmlns=""http://www.w3.org/2000/svg"" width=""30"" height=""30"" viewBox=""0 0 24 24""
                fill=""none"" stroke=""currentColor"" stroke-width=""2"">
                <polyline points=""6 9 12 15 18 9""></polyline>
                <polyline style=""display:none"" points=""18 15 12 9 6 15""></polyline>
            </svg>
        </div>

        <p class=""paragraph hided"" data-key=""{0}"" style=""color:#333333;"">
           {2}
        </p>
    </div>
";
                    // The title and body are placed into the markup as they are, so any HTML in
                    // them is rendered by the WebView.
                    faqTemplate = string.Format(faqTemplate, faq.id, faq.Titolo, faq.Testo);
                    output += "\n" + faqTemplate + "\n";
                    LoadingOverlay.IsVisible = false;
                }
            }
            else
            {
                // An empty list gives an empty section. The overlay stays up and the error alert
                // is shown without awaiting, so the page finishes loading while the popup waits
                // for the user.
                output = "";
                LoadingOverlay.IsVisible = true;

                ShowAlert("Attenzione!", "Ops! Sembra esserci qualche problema nella visualizzazione di questa pagina. Ti invitiamo a verificare la tua connessione internet o a riprovare più tardi.", "ok");
            }
            return output;
        }

        private void AttachEvents()
        {
            var gestureStkBack = new TapGestureRecognizer();
            gestureStkBack.Tapped += back;
            GestureManager.AddGesture(stkBack, gestureStkBack);
        }

        /// <summary>
        /// The tap animation is awaited first, then the whole main page is replaced by the login
        /// page, not popped.
        /// </summary>
        private async void back(object sender, EventArgs e)
        {
            await HelpManager.animateView(btnBack);
            Application.Current.MainPage = new Login();
        }

        /// <summary>
        /// Returning true consumes the hardware back press after switching to the login page, so
        /// the default navigation does not also run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Application.Current.MainPage = new Login();
            return true;
        }

        private void faqWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Encoded "%23" is turned back into '#' so that links using the "##" marker are
            // recognized below.
            string url = e.Url.Replace("%23", "#");
            // Mail links are cancelled in the WebView and handed to the system; an error while
            // opening is ignored, and navigation stays cancelled because Cancel is set first.
            if (url.StartsWith("mailto:"))
            {
                try
                {
                    e.Cancel = true;
                    Device.OpenUri(new Uri(url));
                }
                catch (Exception)
                {

                }
            }
            else if (url.Contains("##"))
            {
                try
                {
                    e.Cancel = true;
                    Application.Current.MainPage = new WebViewDinamica(url,"faq");
                }
                catch (Exception)
                {
                }
            }
            else if (!url.Contains("file://"))
            {
               
                try
                {
                    e.Cancel = true;
                    Device.OpenUri(new Uri(url));
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
