/*
 * Acts as the application object. It turns the static screen height into font and button size
 * resources, and picks the first page at start. On resume it checks the stored session to do
 * nothing, reload ricette and visite data, or force a new login. GetUpdate compares the installed
 * version with the backend minimum and turns optional update prompts into mandatory ones after
 * repeated warnings. Resumes and incoming notifications both fetch data and then redraw whichever
 * ricette view is showing. A rating flow shows a star popup, reads the value back by walking the
 * popup tree, and then offers the store or a comment box.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using JaltaRia.AuthenticationSdk;
using Newtonsoft.Json;
using JalriZa.Backend.AppVersion;
using JalriZa.Backend.AppVersion.AppVersionExceptions;
using JalriZa.BusinessObjects;
using JalriZa.PCL;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa
{
    public partial class App : Application
    {
        /// <summary>
        /// Static sizes read by RatioCalcultaion and printInfo; screenHeight must already hold its
        /// value when the App constructor runs, or every derived size resource comes out as 0.
        /// </summary>
        public static double screenHeight, screenWidth, nativeHeight, nativeWidth;
        public static float scale;

        /// <summary>
        /// Host for popups and the body area; most methods reach it through Application.Current, so
        /// they rely on this field being set on the running App.
        /// </summary>
        public Masterdetail.MenuView menuView;
        public Stack<HistoryItem> NavigationHistory;
        public string deviceType;
        /// <summary>
        /// Read and reset by OnResume: when true, the next resume clears history and shows the
        /// Ricette page, and isRatingReqest then decides whether the rating popup may appear.
        /// </summary>
        public bool isFromRequest = false;
        public bool isRatingReqest = false;

        bool ratingShowed = false;

        /// <summary>
        /// Captured by the constructor and only read in OnStart to grant the canRate flag for
        /// launches that come from a notification.
        /// </summary>
        bool _fromNotification = false;
        float ratingValue;

        /// <summary>
        /// Text lookup loaded once per App instance; the keys used here are SessioneScadutaBody,
        /// SessioneScadutaTitle, StoreRating and Commento.
        /// </summary>
        Dictionary<string, string> helps = Masterdetail.HelpManager.GetHelpDict();

        /// <summary>
        /// Set while NotificationReceived is running so that a second notification arriving during
        /// its awaits is ignored rather than fetching data twice.
        /// </summary>
        public bool notificationSemaphore = false;

        /// <summary>
        /// Returns null when no prompt is needed, when the backend gives no response or when an
        /// AppVersionException occurs. Otherwise it returns an Aggiornamento whose obbligatorio
        /// flag is either the backend type or the local warning count.
        /// </summary>
        public async Task<Aggiornamento> GetUpdate()
        {
            try
            {
                var appVersionClient = new AppVersionClient();
                var response = await appVersionClient.GetAppVersion();

                var updateWarningNumber = 0;
                // The counter lives in the shared "allusers" scope, so it counts warnings across
                // users and survives restarts.
                if (Store.ContainsKey("updateWarningNumber", "allusers"))
                    updateWarningNumber = Store.Get<int>("updateWarningNumber", "allusers");

                if (response != null)
                {
                    var versioncheck = response.Versione;

                    var eval = isMinimumVersionReached(StaticVariables.VERSIONE, versioncheck);

                    if (eval)
                    {
                        // Reaching the minimum version resets the counter, so a later outdated
                        // version starts over with optional warnings.
                        Store.Set<int>("updateWarningNumber", 0, "allusers");
                        return null;
                    }
                    else
                    {
                        var upd = new Aggiornamento();

                        if ("obbligatorio".Equals(response.TipoAggiornamento))
                        {
                            upd.obbligatorio = true;
                        }
                        else
                        {
                            // With the counter starting at 0, the first three outdated checks are
                            // optional and raise it to 1, 2 and 3. The fourth check sees 3 > 2 and
                            // becomes mandatory without incrementing.
                            if (updateWarningNumber > 2)
                            {
                                upd.obbligatorio = true;
                            }
                            else
                            {
                                upd.obbligatorio = false;
                            }
                        }

                        // Title and text always come from the entry typed "obbligatorio", even
                        // when the returned update is optional.
                        var testo = response.Testi.FirstOrDefault(x => "obbligatorio".Equals(x.Tipo));

                        upd.titolo = testo.Titolo;
                        upd.testo = testo.Testo;

                        // Only optional prompts are counted; a mandatory one leaves the counter
                        // where it is.
                        if (!upd.obbligatorio)
                        {
                            updateWarningNumber++;
                            Store.Set<int>("updateWarningNumber", updateWarningNumber, "allusers");
                        }

                        return upd;
                    }
                }
            }
            catch (AppVersionException ex)
            {
                //se non riesco a verificare la versione lascio avviare l'app
            }
            return null;
        }

        /// <summary>
        /// Packs the first three dot-separated parts into one integer with weights 10000000, 100000
        /// and 1000, then compares them. Example: current "2.3.10" gives 20000000 + 300000 + 10000
        /// = 20310000 and minimum "2.4.0" gives 20400000, so the result is false. Both strings need
        /// at least three numeric parts, or Split/Parse throws.
        /// </summary>
        private bool isMinimumVersionReached(string cVersion, string mVersion)
        {
            string[] cStrings = cVersion.Split('.');
            string[] mStrings = mVersion.Split('.');
            int intmV = Int32.Parse(mStrings[0]) * 10000000 + Int32.Parse(mStrings[1]) * 100000 + Int32.Parse(mStrings[2]) * 1000;
            int intcV = Int32.Parse(cStrings[0]) * 10000000 + Int32.Parse(cStrings[1]) * 100000 + Int32.Parse(cStrings[2]) * 1000;
            if (intcV >= intmV)
            {
                //L'app è stata installata con una versione adeguata
                return true;
            }
            else
            {
                //L'app è stata installata con una versione non adeguata
                return false;
            }
        }

        /// <summary>
        /// Registers each size as a fixed percentage of screenHeight in the application resources,
        /// which other code reads by key. For example, with screenHeight 800, fontM = 800 / 100 *
        /// 2.7 = 21.6 and buttonHeightL = 79.2. The only call is from the constructor, once per App
        /// instance, because Add creates new keys.
        /// </summary>
        private void RatioCalcultaion()
        {
            var fontXS = screenHeight / 100 * 1.55;
            Resources.Add("fontXS", fontXS);

            var fontS = screenHeight / 100 * 1.95;
            Resources.Add("fontS", fontS);

            var fontSM = screenHeight / 100 * 2.2;
            Resources.Add("fontSM", fontSM);

            var fontMS = screenHeight / 100 * 2.4;
            Resources.Add("fontMS", fontMS);

            var fontM = screenHeight / 100 * 2.7;
            Resources.Add("fontM", fontM);

            var fontL = screenHeight / 100 * 2.98;
            Resources.Add("fontL", fontL);

            var fontXL = screenHeight / 100 * 3.4;
            Resources.Add("fontXL", fontXL);

            var fontIconXS = screenHeight / 100 * 2.2;
            Resources.Add("fontIconXS", fontIconXS);

            var fontIcon = screenHeight / 100 * 3.54;
            Resources.Add("fontIcon", fontIcon);

            var fontIconS = screenHeight / 100 * 4.6;
            Resources.Add("fontIconS", fontIconS);

            var fontIconM = screenHeight / 100 * 6.1;
            Resources.Add("fontIconM", fontIconM);

            var fontIconL = screenHeight / 100 * 8.3;
            Resources.Add("fontIconL", fontIconL);

            var fontIconXL = screenHeight / 100 * 10.4;
            Resources.Add("fontIconXL", fontIconXL);

            var fontIconXXL = screenHeight / 100 * 12.3;
            Resources.Add("fontIconXXL", fontIconXXL);

            var buttonHeightM = screenHeight / 100 * 7.2;
            Resources.Add("buttonHeightM", buttonHeightM);

            var buttonHeightL = screenHeight / 100 * 9.9;
            Resources.Add("buttonHeightL", buttonHeightL);
        }

        public App(bool fromNotification = false)
        {
            // InitializeComponent must run first so that the XAML resources exist before
            // RatioCalcultaion adds the computed sizes to them.
            InitializeComponent();

            _fromNotification = fromNotification;

            RatioCalcultaion();
        }

        /// <summary>
        /// Reads fontM from the running App's resources, so it works only after an App has been
        /// constructed.
        /// </summary>
        public static string printInfo()
        {
            return "{\n" +
                   "\tAltezza schermo: " + App.nativeHeight.ToString() + ",\n" +
                   "\tLarghezza schermo: " + App.nativeWidth.ToString() + ",\n" +
                   "\tAltezza calcolata: " + App.screenHeight.ToString() + ",\n" +
                   "\tLarghezza calcolata: " + App.screenWidth.ToString() + ",\n" +
                   "\tFontM: " + ((App)App.Current).Resources["fontM"] + ",\n" +
                   "\tFattore di scala: " + App.scale + ",\n" +
                   "}";
        }

        protected async override void OnStart()
        {
            // Handle when your app starts

            if (_fromNotification && !Store.ContainsKey("canRate", "allusers"))
            {
                Store.Set<bool>("canRate", true, "allusers");
            }

            // Until the terms flag is stored as true, the terms page is the whole entry point and
            // no logout or pre-login happens.
            if (!Store.ContainsKey("AccettazioneTermini_08", "allusers") || !Store.Get<bool>("AccettazioneTermini_08", "allusers"))
            {
                MainPage = new AllView.AccettazioneTermini();
            }
            else
            {
                // Falls back to the encrypted previousCF when no user is in memory, so a leftover
                // session of the last user is logged out before PreLogin is shown.
                var cf = JalriZa.State.AppState.CurrentCF;
                if (string.IsNullOrEmpty(cf))
                {
                    if (Store.ContainsKey("previousCF", "allusers"))
                    {
                        cf = Store.GetEncrypted("previousCF", "allusers");
                    }
                }
                BackendManager.Logout(cf);

                var preLogin = new AllView.PreLogin();
                // The page is made MainPage before its Initialization task is awaited, so it is
                // visible while it finishes loading.
                MainPage = preLogin;
                await preLogin.Initialization;
            }
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps

            string cf = State.AppState.CurrentCF;

            // Stamps the moment the app goes to background in the current user's scope, as
            // DateTime.Now text.
            Store.Set<string>("TokenTime", DateTime.Now.ToString(), cf);
        }


        protected async override void OnResume()
        {

            // Session checks and the work that follows apply only when the main MasterPage is
            // showing; login, terms and pre-login pages are left untouched.
            if (MainPage != null && MainPage.GetType() == typeof(MasterPage))
            {
                byte verifyResult = VerifyToken();

                switch (verifyResult)
                {
                    case 0: //nessuna sessione valida
                        return;
                    case 1: //da aggiornare totalmente
                        // A full refresh returns at once, so the notification and request handling
                        // below runs only when VerifyToken returns 2.
                        await RefreshData();
                        return;
                    case 2: //nessun refresh
                        break;
                    default:
                        return;
                }

                // After a resume triggered by a notification, the flag is cleared first, pending
                // Android notifications are cancelled, and the data is then reloaded.
                if (Singleton.GetIsFromNotification())
                {
                    Singleton.SetIsFromNotification(false);

                    try
                    {
                        var manager = Forms.Context.GetSystemService(Android.Content.Context.NotificationService) as Android.App.NotificationManager;
                        manager.CancelAll();
                    }
                    catch (Exception ex) { }

                    await RefreshData();
                }


                if (isFromRequest)
                {
                    isFromRequest = false;

                    // History is cleared before the body is replaced, so back navigation cannot
                    // return to the page that was showing before the request.
                    HistoryManager.Clear();
                    ((App)App.Current).menuView.BodyAreaContentView.Content = new AllView.Ricette();

                    if (isRatingReqest)
                    {
                        // ratingShowed is kept in the shared store and set before the popup opens,
                        // so this popup appears at most once per install, whatever the user
                        // answers.
                        if (Store.ContainsKey("ratingShowed", "allusers"))
                        {
                            ratingShowed = Store.Get<bool>("ratingShowed", "allusers");
                        }

                        if (!ratingShowed)
                        {
                            Store.Set<bool>("ratingShowed", true, "allusers");
                            ((App)Application.Current).menuView.PopUpDouble("Valuta l'app", GetRatingBar(), "conferma valutazione", "ricordamelo più avanti", () =>
                            {
                                CheckRating();
                                return false;
                            }, () =>
                            {
                                Store.Set<bool>("canRate", true, "allusers");
                                return false;

                            }, () =>
                            {
                                Store.Set<bool>("canRate", false, "allusers");
                                return false;
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing without a token. Otherwise it marks the showing ricette view as refreshing,
        /// downloads ricette by the resolved username and visite by CurrentCF, clears the mark,
        /// records LastUpdate, and then reloads the view.
        /// </summary>
        private async Task RefreshData()
        {
            var username = JalriZa.State.AppState.CurrentCF;
            if (string.IsNullOrEmpty(username))
            {
                if (Store.ContainsKey("previousCF", "allusers"))
                {
                    username = Store.GetEncrypted("previousCF", "allusers");
                }
            }

            if (!string.IsNullOrEmpty(JalriZa.State.AppState.Token))
            {

                //Colora i simboli di aggiornamento nelle ricette
                try
                {
                    // The refresh mark goes to the inner content of a RicetteHome if it implements
                    // IConfigurationSerializer, or else to a Ricette page. UI errors are swallowed
                    // so the download still runs.
                    var ricette = ((App)Application.Current).menuView.BodyAreaContentView.Content as AllView.RicetteHome;
                    var ricetteContent = ricette?.RicetteView.Content as IConfigurationSerializer;
                    if (ricetteContent != null) ricetteContent.SetRefreshStatuTo(true);
                    else
                    {
                        var ricette2 = ((App)Application.Current).menuView.BodyAreaContentView.Content as AllView.Ricette;
                        if (ricette2 != null) ricette2.SetRefreshStatuTo(true);
                    }
                }
                catch (Exception) { }

                await BackendManager.RetriveRicetteData(username);
                await BackendManager.RetrieveVisiteData(JalriZa.State.AppState.CurrentCF);

                //Toglie i simboli di aggiornamento nelle ricette
                try
                {
                    var ricette = ((App)Application.Current).menuView.BodyAreaContentView.Content as AllView.RicetteHome;
                    var ricetteContent = ricette?.RicetteView.Content as IConfigurationSerializer;
                    if (ricetteContent != null) ricetteContent.SetRefreshStatuTo(false);
                    else
                    {
                        var ricette2 = ((App)Application.Current).menuView.BodyAreaContentView.Content as AllView.Ricette;
                        if (ricette2 != null) ricette2.SetRefreshStatuTo(false);
                    }
                }
                catch (Exception) { }

                // LastUpdate is written only after both downloads have completed, in the user's
                // scope.
                Store.Set<string>("LastUpdate", DateTime.Now.ToString(), username);

                //aggiorna la pagina di visualizzazione delle ricette
                try
                {
                    AllView.RicetteHome ricette = ((App)Application.Current).menuView.BodyAreaContentView.Content as AllView.RicetteHome;
                    if (ricette != null)
                    {
                        var ricetteContent = ricette.RicetteView.Content as IConfigurationSerializer;
                        if (ricetteContent != null) await ricetteContent.Refresh();
                    }
                    else
                    {
                        var ricette2 = ((App)Application.Current).menuView.BodyAreaContentView.Content as AllView.Ricette;
                        if (ricette2 != null) await ricette2.Refresh();
                    }
                }
                catch (Exception) { }
            }
        }

        /// <returns>
        /// 0: nessuna sessione valida o sessione scaduta
        /// 1: dobbiamo fare il refresh forzato delle ricette
        /// 2: tutto ok, nessun refresh necessario
        /// </returns>
        private byte VerifyToken()
        {
            if (string.IsNullOrEmpty(JalriZa.State.AppState.CurrentCF))
            {
                if (Store.ContainsKey("previousCF", "allusers"))
                {
                    JalriZa.State.AppState.CurrentCF = Store.GetEncrypted("previousCF", "allusers");
                }
            }

            // A missing user, a missing token or a missing token time all end at the final return
            // 0.
            if (!string.IsNullOrEmpty(JalriZa.State.AppState.CurrentCF) && !string.IsNullOrEmpty(JalriZa.State.AppState.Token))
            {
                DateTime timeCheck;
                if ((timeCheck = BackendManager.GetTokenTime(JalriZa.State.AppState.CurrentCF)) != DateTime.MinValue)
                {
                    // Within the login timeout, the result depends on the last update age. It is 1
                    // when more than ForceRefreshInMinutes have passed, and 2 when the age is
                    // within that limit or no LastUpdate exists.
                    if ((DateTime.Now - timeCheck).TotalMinutes < StaticVariables.LoginTimeoutInMinutes)
                    {
                        DateTime lastUpdate;
                        if ((lastUpdate = BackendManager.GetLastUpdate(JalriZa.State.AppState.CurrentCF)) != DateTime.MinValue)
                        {
                            if ((DateTime.Now - lastUpdate).TotalMinutes > StaticVariables.ForceRefreshInMinutes)
                            {
                                return 1;
                            }
                            else
                            {
                                return 2;
                            }
                        }

                        return 2;
                    }
                    else
                    {
                        //chiudi il pannello se aperto
                        try
                        {
                            // Closes an open side panel first so the session-expired popup is not
                            // shown under it.
                            if (((App)Application.Current).menuView.PanelShowing)
                                ((App)Application.Current).menuView.AnimatePanel();
                        }
                        catch { }


                        ((App)Application.Current).menuView.PopUpSingle(Masterdetail.HelpManager.GetContentViewFromKey(helps["SessioneScadutaBody"]), () =>
                        {
                            BackendManager.Logout(JalriZa.State.AppState.CurrentCF);
                            JalriZa.State.AppState.CurrentCF = null;
                            
                            if (NavigationHistory != null)
                            {
                                HistoryManager.Clear();
                            }
                            
                            SwitchMainPage.Switch(new JalriZa.AllView.Login());

                            return false;
                        }, () =>
                        {
                            BackendManager.Logout(JalriZa.State.AppState.CurrentCF);
                            JalriZa.State.AppState.CurrentCF = null;

                            if (NavigationHistory != null)
                            {
                                HistoryManager.Clear();
                            }

                            SwitchMainPage.Switch(new JalriZa.AllView.Login());

                            return false;
                        }, helps["SessioneScadutaTitle"], "Ok", false, true, false, null, false, false, true);
                    }
                }
            }

            return 0;
        }


        /// <summary>
        /// Runs only when no other call is in progress. It needs a token, downloads ricette and
        /// visite like RefreshData, shows the notification text as a popup and then asks the
        /// showing ricette view to reload.
        /// </summary>
        public async void NotificationReceived(string title, string message)
        {
            if (!notificationSemaphore)
            {
                notificationSemaphore = true;

                var username = JalriZa.State.AppState.CurrentCF;
                if (string.IsNullOrEmpty(username))
                {
                    if (Store.ContainsKey("previousCF", "allusers"))
                    {
                        username = Store.GetEncrypted("previousCF", "allusers");
                    }
                }

                if (!string.IsNullOrEmpty(JalriZa.State.AppState.Token))
                {
                    await BackendManager.RetriveRicetteData(username);
                    await BackendManager.RetrieveVisiteData(JalriZa.State.AppState.CurrentCF);


                    try
                    {
                        ((App)Application.Current).menuView.PopUpSingle(Masterdetail.HelpManager.GetContentViewFromKey(message),null,null, title);
                    }
                    catch (Exception ex) { }
                    try
                    {
                        AllView.RicetteHome ricette = ((App)Application.Current).menuView.BodyAreaContentView.Content as AllView.RicetteHome ;
                        if (ricette != null)
                        {
                            var ricetteContent = ricette.RicetteView.Content as IConfigurationSerializer;
                            if (ricetteContent != null)
                            {
                                // The Refresh task is started without awaiting it, so the
                                // semaphore is released before the view finishes reloading.
                                var richiamoAggiornamentiFatto = ricetteContent.Refresh();
                            }
                        }
                        else
                        {
                            var ricette2 = ((App)Application.Current).menuView.BodyAreaContentView.Content as AllView.Ricette;
                            if (ricette2 != null) ricette2.Refresh();
                        }
                    }
                    catch (Exception ex) { }
                }

                // The flag is cleared on every path that got past the check, including when no
                // token was found.
                notificationSemaphore = false;
            }
        }

        //valutazione popup rating bar
        public ContentView GetRatingBar()
        {
            var gen = new ContentView();

            RatingBar stars = new RatingBar()
            {
                HeightRequest = 50.0,
                MinimumValue = 1,
                StrokeColor = Color.FromHex("9D5E09"),
                SelectedColor = Color.FromHex("F5D109"),
                UnselectedColor = StaticVariables.WHITE,
                NumberOfSteps = 5,
                Precision = 2,
                Rating = 3,
                Radius = 10
            };

            gen.Content = stars;

            return gen;
        }


        //valutazione popup rating bar
        public void CheckRating()
        {
            // Walks PopUpBody.Content, an inner ContentView, its StackLayout and child 0, which is
            // the ContentView built by GetRatingBar. A popup with a different layout makes these
            // casts throw.
            var star = ((ContentView)((StackLayout)((ContentView)((App)Application.Current).menuView.PopUpBody.Content).Content).Children[0]).Content as RatingBar;

            ratingValue = star.Rating;
            // canRate is switched off as soon as a value is read, whatever the score, so the user
            // is not asked again.
            Store.Set<bool>("canRate", false, "allusers");
            // A score of 3 or more offers the store page; 1 or 2 opens a comment box limited to
            // 500 characters.
            if (ratingValue >= 3)
            {

                ((App)Application.Current).menuView
                    .PopUpSingle(GetContentView(helps["StoreRating"]), () =>
                {
                    GoToStore();
                    return false;
                }, null, "Valuta l'app", "vai allo store");
            }
            else
            {
                ((App)Application.Current).menuView
                    .PopUpSingle(GetCommentSection(), () =>
                    {
                        return false;
                    }, () =>
                    {
                        Store.Set<bool>("canRate", false, "allusers");
                        return false;
                    }, "Valuta l'app", "invia il tuo commento");
            }
        }

        //valutazione popup rating bar
        public void CheckRatingSPEC()
        {
            var star = ((ContentView)((StackLayout)((ContentView)((App)Application.Current).menuView.PopUpBody.Content).Content).Children[0]).Content as RatingBar;

            ratingValue = star.Rating;
            Store.Set<bool>("canRateSPEC", false, "allusers");
            if (ratingValue >= 3)
            {
                ((App)Application.Current).menuView.PopUpSingle(GetContentView(helps["StoreRating"]),
                () =>
                {
                    GoToStore();
                    return false;
                }, null, "Valuta l'app", "vai allo store");
            }
            else
            {
                ((App)Application.Current).menuView.PopUpSingle(GetCommentSection(125), () =>
                {
                    return false;
                }, () =>
                {
                    Store.Set<bool>("canRateSPEC", false, "allusers");
                    return false;
                }, "Valuta l'app", "invia il tuo commento");
            }
        }

        /// <summary>
        /// Builds a label and a bordered editor a third of screenHeight tall, sized from the fontM
        /// resource, so RatioCalcultaion must have run first.
        /// </summary>
        private ContentView GetCommentSection(int maxLength = 500)
        {
            var cont = new ContentView();

            var stackLayout = new StackLayout();

            stackLayout.Margin = new Thickness(10, 10, 10, 20);

            var label = new CustomLabel()
            {
                Text = helps["Commento"],
                TextColor = StaticVariables.BLACK,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = Masterdetail.HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                FontSize = (double)Current.Resources["fontM"]
            };

            stackLayout.Children.Add(label);

            var commentbox = new CustomEditor
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = StaticVariables.BLACK,
                BorderColor = StaticVariables.PRIMARY,
                BorderSize = new Thickness(3),
                Padding = new Thickness(10),
                HeightRequest = screenHeight / 3,
                FontFamily = Masterdetail.HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                FontSize = (double)Current.Resources["fontM"],
                MaxLength = maxLength
            };

            stackLayout.Children.Add(commentbox);

            cont.Content = stackLayout;

            return cont;

        }
        /// <summary>
        /// Opens the store app for this package and, if no activity handles that scheme, the web
        /// store page instead; any other failure is swallowed.
        /// </summary>
        public void GoToStore()
        {
            try
            {
                var uri = Android.App.Application.Context.PackageName;

                var storeIntent = new Android.Content.Intent(Android.Content.Intent.ActionView);

                storeIntent.SetData(Android.Net.Uri.Parse("market://details?id=" + uri));

                // NewTask is needed because the activity is started from the application context
                // rather than from an activity.
                storeIntent.AddFlags(Android.Content.ActivityFlags.NewTask);

                try
                {
                    Android.App.Application.Context.StartActivity(storeIntent);
                }
                catch (Android.Content.ActivityNotFoundException e)
                {
                    storeIntent.SetData(Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + uri));
                    Android.App.Application.Context.StartActivity(storeIntent);
                }
            }
            catch { }
        }

        /// <summary>
        /// Wraps the text in a scrollable label so long store messages fit inside the popup.
        /// </summary>
        private ContentView GetContentView(string txt)
        {
            var cont = new ContentView();

            ScrollView scroller = new ScrollView();

            StackLayout stackLayout = new StackLayout() { Orientation = StackOrientation.Vertical };

            CustomLabel desc = new CustomLabel()
            {
                Text = txt,
                TextColor = StaticVariables.BLACK,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 10, 10, 20),
                FontFamily = Masterdetail.HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                FontSize = (double)Current.Resources["fontM"]
            };

            stackLayout.Children.Add(desc);

            scroller.Content = stackLayout;

            cont.Content = scroller;

            return cont;
        }
    }
}
