// Stand-in for Mono.Android: Android.Webkit (the cookie store, WebView, WebSettings,
// WebViewClient). The device keeps no web cookies, so clearing them does nothing; a WebView keeps
// its settings and loads nothing.
namespace Android.Webkit
{
    public interface IValueCallback { }

    public sealed class CookieManager : Java.Lang.Object
    {
        CookieManager() { }

        public static CookieManager Instance { get; } = new CookieManager();

        public void RemoveAllCookie() { }

        /// <summary>
        /// The callback is never invoked here, while Android calls a non-null callback with the
        /// result, so code waiting on it waits for ever.
        /// </summary>
        public void RemoveAllCookies(IValueCallback callback) { }

        public void RemoveSessionCookies(IValueCallback callback) { }

        public void Flush() { }
    }

    public sealed class CookieSyncManager : Java.Lang.Object
    {
        CookieSyncManager() { }

        public static CookieSyncManager Instance { get; private set; }

        public static CookieSyncManager CreateInstance(Android.Content.Context context) => Instance ??= new CookieSyncManager();

        public void StartSync() { }

        public void StopSync() { }

        public void Sync() { }
    }

    public sealed class WebSettings : Java.Lang.Object
    {
        internal WebSettings() { }

        public bool JavaScriptEnabled { get; set; }
        public bool AllowContentAccess { get; set; } = true;
        public bool AllowFileAccess { get; set; } = true;
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
    }

    public class WebView : Android.Views.ViewGroup
    {
        public WebView(Android.Content.Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();

        /// <summary>
        /// Loads nothing and never calls the WebViewClient, which SetWebViewClient does not keep,
        /// while Android loads the URL and reports through the client.
        /// </summary>
        public void LoadUrl(string url) { }

        public void SetWebViewClient(WebViewClient client) { }
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    public sealed class WebResourceError : Java.Lang.Object
    {
        WebResourceError() { }

        public int ErrorCode { get; }
        public string Description { get; }
    }

    public sealed class SslErrorHandler : Java.Lang.Object
    {
        SslErrorHandler() { }

        public void Cancel() { }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error) { }

        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;

        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;

        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
    }
}
