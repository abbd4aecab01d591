// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init and ExportRendererAttribute (namespace
// Xamarin.Forms, but not in the core assembly) and the platform services Init installs: a main
// thread that is the SynchronizationContext current at Init, timers and an animation ticker that
// post to it, the loaded assemblies (so [assembly: Dependency] and [ExportRenderer] are found),
// plain font sizes and text measures, the screen metrics as Device.Info, and an empty
// ISystemResourcesProvider so that `new Application()` works.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using AContext = Android.Content.Context;
using ADisplayMetrics = Android.Util.DisplayMetrics;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        static bool registered;

        /// <summary>The activity given to Init.</summary>
        public static AContext Context { get; private set; }

        /// <summary>
        /// Makes Xamarin.Forms usable: call it on the main thread, whose SynchronizationContext (if any)
        /// becomes the main thread of Device.BeginInvokeOnMainThread, timers and animations.
        /// </summary>
        public static void Init(AContext activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices(activity, SynchronizationContext.Current);
            // A new main thread (another start in the same process) gets its own animation ticker.
            Xamarin.Forms.Internals.Ticker.SetDefault(null);
            Device.Info = new Platform.Android.AndroidDeviceInfo(activity.Resources.DisplayMetrics);
            Device.SetIdiom(TargetIdiom.Phone);
            if (registered) return;
            registered = true;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new Platform.Android.ResourcesProvider());
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    sealed class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly AContext activity;
        readonly SynchronizationContext main;

        public AndroidPlatformServices(AContext activity, SynchronizationContext main)
        {
            this.activity = activity;
            this.main = main;
        }

        /// <summary>Posts to the main thread's context; with none, to the caller's; with neither, runs now.</summary>
        internal void Post(Action action)
        {
            var context = main ?? SynchronizationContext.Current;
            if (context != null) context.Post(_ => action(), null);
            else action();
        }

        public bool IsInvokeRequired => false;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Post(action);

        public Ticker CreateTicker() => new AndroidTicker(this);

        public Assembly[] GetAssemblies() =>
            AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .Append(activity.GetType().Assembly).Distinct().ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        /// <summary>Android's sizes in dp.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            throw new NotSupportedException("The device stand-in has no isolated storage.");

        public void OpenUriAction(Uri uri) => Console.WriteLine($"[device] open uri: {uri}");

        public void QuitApplication() => Console.WriteLine("[device] quit application");

        /// <summary>
        /// Starts a timer whose ticks run on the main thread; it stops when the callback returns false.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else timer.Dispose();
            }), null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// A plain measure: text is as wide as half its font size per character and wraps to the width
        /// given, one line being 1.2 font sizes high; a view without text is 40 x 40.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var type = view.GetType();
            var textProperty = type.GetProperty("Text", typeof(string));
            if (textProperty == null) return new SizeRequest(new Size(40, 40));

            var text = (string)textProperty.GetValue(view) ?? "";
            var fontSize = type.GetProperty("FontSize", typeof(double))?.GetValue(view) is double f && f > 0 ? f : 14;
            double charWidth = fontSize * 0.5, lineHeight = fontSize * 1.2;
            double full = text.Length * charWidth;
            double width = double.IsPositiveInfinity(widthConstraint) ? full : Math.Min(full, widthConstraint);
            int lines = width > 0 ? Math.Max(1, (int)Math.Ceiling(full / width)) : 1;
            return new SizeRequest(new Size(width, lines * lineHeight), new Size(Math.Min(width, charWidth), lineHeight));
        }
    }

    /// <summary>Animation ticks every 16 ms, run on the main thread.</summary>
    sealed class AndroidTicker : Ticker
    {
        readonly AndroidPlatformServices services;
        Timer timer;
        int pending;

        public AndroidTicker(AndroidPlatformServices services) { this.services = services; }

        protected override void EnableTimer() => timer ??= new Timer(_ => Tick(), null, 0, 16);

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }

        void Tick()
        {
            if (Interlocked.Exchange(ref pending, 1) == 1) return;
            services.Post(() =>
            {
                Volatile.Write(ref pending, 0);
                if (timer != null) SendSignals(-1);
            });
        }
    }

    sealed class AndroidDeviceInfo : DeviceInfo
    {
        public AndroidDeviceInfo(ADisplayMetrics metrics)
        {
            PixelScreenSize = new Size(metrics.WidthPixels, metrics.HeightPixels);
            ScalingFactor = metrics.Density;
            ScaledScreenSize = new Size(metrics.WidthPixels / ScalingFactor, metrics.HeightPixels / ScalingFactor);
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize { get; }
        public override Size ScaledScreenSize { get; }
        public override double ScalingFactor { get; }
    }

    sealed class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
