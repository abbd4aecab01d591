// The device stand-in: it does Android's part in running the app and no more. It creates the
// application and the launcher activity, gives them the screen metrics and a data folder, runs
// the lifecycle as Android would, keeps a main-thread loop, prints the visible page as text and
// takes the user's commands from standard input (see Help below).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Runtime;
using JalriZa.Droid;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace AndroidHost
{
    public sealed class Device
    {
        const string Help = "commands: screen | tap <text or name> | type <name or placeholder> <text> (type rating <n>: a rating bar) | back | pull | link <text> | sleep | resume | push <title> <body> | token | intent <uri> | wait [ms] | quit";

        public readonly MainLoop Loop = new MainLoop();
        public MainActivity Activity { get; private set; }
        readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        readonly Dictionary<Element, string> loadedUrl = new Dictionary<Element, string>();

        public static int Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--data") Environment.SetEnvironmentVariable("JALRIZA_DATA_DIR", args[i + 1]);
            var device = new Device();
            device.Start();
            Console.Write(Screen.Print());
            var lines = new BlockingCollection<string>();
            new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
            while (!lines.IsCompleted)
            {
                device.Loop.RunUntilIdle(400);
                if (!lines.TryTake(out var line, 50)) continue;
                if (!device.Execute(line)) return 0;
            }
            device.Loop.RunUntilIdle(400);
            return 0;
        }

        /// <summary>Creates the application and the launcher activity and brings it to the front.</summary>
        public void Start()
        {
            // Android gives the app its own files folder as the documents folder (SpecialFolder.MyDocuments).
            var files = System.IO.Path.GetFullPath(System.IO.Path.Combine(PerpetualEngine.Storage.SimpleStorage.Folder, "files"));
            System.IO.Directory.CreateDirectory(files);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", files);
            // Its shared (external) storage belongs to this device too: a folder beside files/.
            Android.OS.Environment.ExternalStorageDirectory = new Java.IO.File(System.IO.Path.GetFullPath(System.IO.Path.Combine(PerpetualEngine.Storage.SimpleStorage.Folder, "sdcard")));
            SynchronizationContext.SetSynchronizationContext(Loop);
            // A new start of the app has no dialog open.
            Screen.Dialogs.Clear();
            ShowDialogs();
            Loop.Post(_ =>
            {
                new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
                Activity = new MainActivity { Intent = new Intent("android.intent.action.MAIN").AddCategory("android.intent.category.LAUNCHER") };
                Activity.PerformCreate(null);
                Activity.PerformStart();
                Activity.PerformResume();
            }, null);
            Loop.RunUntilIdle(500);
        }

        /// <summary>Runs one command line; false on quit.</summary>
        public bool Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return true;
            var cmd = line.Split(' ')[0].ToLowerInvariant();
            var arg = line.Length > cmd.Length ? line.Substring(cmd.Length).Trim() : "";
            Console.WriteLine("> " + line);
            try
            {
                Keyboard();
                switch (cmd)
                {
                    case "screen": LoadWebPages(); Console.Write(Screen.Print()); break;
                    case "tap": Tap(arg); break;
                    case "type": Type(arg); break;
                    case "back":
                        var top = Screen.Dialogs.LastOrDefault();
                        if (top == null) Activity.OnBackPressed();
                        else AnswerDialog((top as Xamarin.Forms.Internals.AlertArguments)?.Cancel ?? (top as Xamarin.Forms.Internals.ActionSheetArguments)?.Cancel ?? "");
                        break;
                    case "pull": Pull(); break;
                    case "link": LoadWebPages(); Link(arg); break;
                    case "sleep": Activity.PerformPause(); Activity.PerformStop(); break;
                    case "resume": Activity.PerformRestart(); Activity.PerformStart(); Activity.PerformResume(); break;
                    case "push": Push(arg); break;
                    // On Android the token refresh is started by Firebase itself. Here the id is
                    // dropped and the registration service is called at once, so the next read of
                    // Token builds a new id and token.
                    case "token": Firebase.Iid.FirebaseInstanceId.Instance.DeleteInstanceId(); new FirebaseRegistrationService().OnTokenRefresh(); break;
                    case "intent": Activity.PerformNewIntent(new Intent(Intent.ActionView, Android.Net.Uri.Parse(arg))); break;
                    case "wait": Loop.RunFor(int.TryParse(arg, out var ms) ? ms : 1000); break;
                    case "quit": return false;
                    default: Console.WriteLine(Help); break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("[device] " + cmd + " failed: " + e.Message);
            }
            Loop.RunUntilIdle(400);
            return true;
        }

        static bool dialogsShown;

        /// <summary>Alerts and action sheets the pages open are shown on the screen until answered.</summary>
        static void ShowDialogs()
        {
            if (dialogsShown) return;
            dialogsShown = true;
            MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(typeof(Device), Page.AlertSignalName, (page, a) => Screen.Dialogs.Add(a));
            MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.ActionSheetArguments>(typeof(Device), Page.ActionSheetSignalName, (page, a) => Screen.Dialogs.Add(a));
        }

        /// <summary>A tap on a button of the open dialog answers it.</summary>
        static bool AnswerDialog(string what)
        {
            var dialog = Screen.Dialogs.LastOrDefault();
            bool Is(string button) => button != null && string.Equals(button, what, StringComparison.OrdinalIgnoreCase);
            if (dialog is Xamarin.Forms.Internals.AlertArguments a && (Is(a.Accept) || Is(a.Cancel)))
                a.SetResult(Is(a.Accept));
            else if (dialog is Xamarin.Forms.Internals.ActionSheetArguments sheet && (sheet.Buttons.Any(Is) || Is(sheet.Cancel) || Is(sheet.Destruction)))
                sheet.SetResult(sheet.Buttons.FirstOrDefault(Is) ?? (Is(sheet.Destruction) ? sheet.Destruction : sheet.Cancel));
            else return false;
            Screen.Dialogs.Remove(dialog);
            return true;
        }

        void Tap(string what)
        {
            if (AnswerDialog(what)) return;
            var item = Screen.Find(what) ?? throw new Exception("nothing on screen matches \"" + what + "\"");
            var target = Screen.Tappable(item.Element);
            if (target == null && item.List != null)
            {
                if (item.Group >= 0) ((IListViewController)item.List).NotifyRowTapped(item.Group, item.Row, null);
                else ((IListViewController)item.List).NotifyRowTapped(item.Row, null);
                return;
            }
            switch (target)
            {
                case null: throw new Exception("\"" + what + "\" does not react to a tap");
                case Button b: ((IButtonController)b).SendClicked(); break;
                case Switch s: s.IsToggled = !s.IsToggled; break;
                case CheckBox c: c.IsChecked = !c.IsChecked; break;
                case View v when v.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) g.SendTapped(v);
                    break;
                default:
                    target.GetType().GetProperty("IsChecked")?.SetValue(target, !(bool)target.GetType().GetProperty("IsChecked").GetValue(target));
                    break;
            }
        }

        /// <summary>The pull-to-refresh layout on screen, or a list that refreshes by pulling, as Android's list does.</summary>
        static void Pull()
        {
            var element = Screen.Visible().SelectMany(i => new Element[] { i.Element, i.List }).FirstOrDefault(e => e is Refractored.XamForms.PullToRefresh.PullToRefreshLayout
                || e is ListView l && l.IsPullToRefreshEnabled && l.RefreshAllowed) ?? throw new Exception("nothing on screen to pull");
            if (element is ListView list) ((IListViewController)list).SendRefreshing();
            else ((Refractored.XamForms.PullToRefresh.PullToRefreshLayout)element).Pull();
        }

        void Type(string arg)
        {
            // A touch on a star of a rating bar sets its rating, as its renderer does.
            var bar = Screen.Visible().FirstOrDefault(i => i.Element.GetType().Name == "RatingBar")?.Element;
            if (bar != null && arg.StartsWith("rating ", StringComparison.OrdinalIgnoreCase))
            {
                bar.GetType().GetProperty("Rating").SetValue(bar, float.Parse(arg.Substring(7), System.Globalization.CultureInfo.InvariantCulture));
                return;
            }
            var items = Screen.Visible().Where(i => i.Element is InputView || i.Element.GetType().Name == "CustomAutoComplete").ToList();
            var item = items.Where(i => i.Name != null && arg.StartsWith(i.Name + " ", StringComparison.OrdinalIgnoreCase)).OrderByDescending(i => i.Name.Length).FirstOrDefault()
                ?? items.Where(i => i.Element is Entry en && !string.IsNullOrEmpty(en.Placeholder) && arg.StartsWith(en.Placeholder + " ", StringComparison.OrdinalIgnoreCase)).FirstOrDefault()
                ?? throw new Exception("no field matches \"" + arg + "\"");
            string key = item.Name != null && arg.StartsWith(item.Name + " ", StringComparison.OrdinalIgnoreCase) ? item.Name : ((Entry)item.Element).Placeholder;
            string text = arg.Substring(key.Length).Trim();
            var field = item.Element is InputView iv ? iv : (InputView)item.Element.GetType().GetField("_entText").GetValue(item.Element);
            Focus(field, true);
            field.Text = text;
            // Android raises an Entry's Completed only when the keyboard's action key is pressed.
            // Here every entry that is typed into gets Completed, and loses the focus, right after
            // its text is set.
            if (field is Entry e) { e.SendCompleted(); Focus(e, false); }
        }

        readonly HashSet<VisualElement> keyboardFields = new HashSet<VisualElement>();

        /// <summary>The keyboard takes the focus requests of the fields on screen (Focus(), Unfocus()), as their renderers do.</summary>
        void Keyboard()
        {
            foreach (var item in Screen.Visible())
                if (item.Element is InputView field && keyboardFields.Add(field))
                    ((IVisualElementController)field).FocusChangeRequested += (s, a) => { Focus((VisualElement)s, a.Focus); a.Result = true; };
        }

        /// <summary>A field gains or loses the focus: typing focuses it, and Done (the Completed of an entry) clears it.</summary>
        static void Focus(VisualElement field, bool focused) => ((IVisualElementController)field).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);

        void Push(string arg)
        {
            var parts = arg.Split(' ', 2);
            var data = new Dictionary<string, string> { { "title", parts[0] }, { "body", parts.Length > 1 ? parts[1] : "" } };
            // Firebase on Android hands a notification message to OnMessageReceived only while the
            // app is in the foreground. Here the message is delivered directly whatever the
            // activity's state, with the body as the notification text, or the title when no body
            // follows it.
            new FirebaseMessagingServiceSKZ().OnMessageReceived(new Firebase.Messaging.RemoteMessage("device", data, parts.Length > 1 ? parts[1] : parts[0]));
        }

        /// <summary>Fetches the page each visible web view shows from a URL, as its browser would.</summary>
        void LoadWebPages()
        {
            foreach (var item in Screen.Visible())
            {
                string url = item.Element is WebView w && w.Source is UrlWebViewSource u ? u.Url
                    : item.Element is FormsWebView f ? f.CurrentUrl : null;
                if (url == null || (loadedUrl.TryGetValue(item.Element, out var done) && done == url)) continue;
                loadedUrl[item.Element] = url;
                Screen.WebPages[item.Element] = Fetch(item.Element, url);
                // The first page of a WebView ends as every load does, with Navigated (Android's OnPageFinished).
                if (item.Element is WebView wv && loadedUrl[wv] == url)
                    ((IWebViewController)wv).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, wv.Source, url, WebNavigationResult.Success));
            }
        }

        /// <summary>GETs the page; a redirect is one more navigation of the view, as in a browser.</summary>
        string Fetch(Element view, string url)
        {
            if (!url.StartsWith("http")) return null;
            try
            {
                var response = http.GetAsync(url).GetAwaiter().GetResult();
                var location = response.Headers.Location;
                if ((int)response.StatusCode / 100 == 3 && location != null)
                {
                    Navigate(view, new Uri(new Uri(url), location).ToString());
                    return Screen.WebPages.GetValueOrDefault(view);
                }
                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                return "<p>" + e.Message + "</p>";
            }
        }

        void Link(string text)
        {
            foreach (var item in Screen.Visible())
            {
                string html = item.Element is WebView w && w.Source is HtmlWebViewSource h ? h.Html : Screen.WebPages.GetValueOrDefault(item.Element);
                var link = Screen.Links(html).FirstOrDefault(l => string.Equals(l.Text, text, StringComparison.OrdinalIgnoreCase));
                if (link.Href == null) link = Screen.Links(html).FirstOrDefault(l => l.Text.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
                if (link.Href == null) continue;
                string baseUrl = loadedUrl.GetValueOrDefault(item.Element) ?? "file:///android_asset/";
                Navigate(item.Element, link.Href.StartsWith("##") ? baseUrl + link.Href : new Uri(new Uri(baseUrl), link.Href).ToString());
                return;
            }
            throw new Exception("no link \"" + text + "\" on screen");
        }

        /// <summary>A navigation of the view to url: its events are raised and, unless cancelled, the page is loaded.</summary>
        void Navigate(Element view, string url)
        {
            Console.WriteLine("[device] navigate: " + url);
            if (view is FormsWebView f)
            {
                if (!f.Navigate(url)) return;
                loadedUrl[f] = url;
                Screen.WebPages[f] = Fetch(f, url);
                return;
            }
            var w = (WebView)view;
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, w.Source, url);
            ((IWebViewController)w).SendNavigating(args);
            if (args.Cancel) return;
            w.Source = new UrlWebViewSource { Url = url };
            loadedUrl[w] = url;
            Screen.WebPages[w] = Fetch(w, url);
            ((IWebViewController)w).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, w.Source, url, WebNavigationResult.Success));
        }
    }
}
