/*
 * Shows a HybridWebView as an Android WebView that starts without cookies, runs JavaScript but
 * cannot reach files or content providers, and loads the element's Uri. A CustomWebViewClient
 * built with the element's CallBackUrl reports a successful authentication to
 * OnAuthenticationSucceeded, which hands the URL back to the element. Dispose lets the element run
 * its own Cleanup.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Webkit;
using JalriZa.PCL;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Android.Webkit.WebView;

namespace JalriZa.Droid.CustomRenderer
{
    public class HybridWebViewRenderer : WebViewRenderer
    {
        const string JavascriptFunction = "function invokeCSharpAction(data){jsBridge.invokeAction(data);}";
        Context currentContext;

        [Obsolete]
        public HybridWebViewRenderer(Context context) : base(context)
        {
            currentContext = context;
            // On SDK 21 and later, cookies are cleared on CookieManager directly and Flush writes
            // the change to storage. Older versions need a CookieSyncManager created before the
            // clear and synced after it.
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 21)
            {
                CookieManager.Instance.RemoveAllCookie();
				CookieManager.Instance.RemoveSessionCookies(null);
                CookieManager.Instance.Flush();
            }
            else
            {
                CookieSyncManager.CreateInstance(Android.App.Application.Context);
                CookieManager cookieManager = CookieManager.Instance;
                cookieManager?.RemoveAllCookie();
                CookieSyncManager.Instance.Sync();
            }
        }
        

        [Obsolete]
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            // A new WebView is built on every element change, so the page loads again and
            // SetNativeControl replaces any earlier control.
            WebView nativeWebView = new WebView(Context);
            CustomWebViewClient webViewClient;

            // Cookies are cleared again here, so each new WebView starts without earlier session
            // state even when the renderer is reused.
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 21)
            {
                CookieManager.Instance.RemoveAllCookie();
				CookieManager.Instance.RemoveSessionCookies(null);
                CookieManager.Instance.Flush();
            }
            else
            {
                CookieSyncManager.CreateInstance(Android.App.Application.Context);
                CookieManager cookieManager = CookieManager.Instance;
                cookieManager?.RemoveAllCookie();
                CookieSyncManager.Instance.Sync();
            }

            nativeWebView.Settings.JavaScriptEnabled = true;
            nativeWebView.Settings.AllowContentAccess = false;
            nativeWebView.Settings.AllowFileAccess = false;
            nativeWebView.Settings.AllowFileAccessFromFileURLs = false;
            nativeWebView.Settings.AllowUniversalAccessFromFileURLs = false;

            // Element must be a HybridWebView here, or the cast throws.
            nativeWebView.LoadUrl(((HybridWebView)Element).Uri);
            webViewClient = new CustomWebViewClient(currentContext, ((HybridWebView)Element).CallBackUrl);
            webViewClient.OnAuthenticationSucceeded += new CustomWebViewClient.OnAuthenticationSucceededDelegate(OnAuthenticationSucceeded);

            nativeWebView.SetWebViewClient(webViewClient);
            SetNativeControl(nativeWebView);
        }

        /// <summary>
        /// The web view client calls this when authentication succeeds, and the URL is passed on to
        /// the element.
        /// </summary>
        public void OnAuthenticationSucceeded(string url)
        {
            (Element as HybridWebView).AuthenticationSuccededCall(url);
        }


        protected override void Dispose(bool disposing)
        {
            // Cleanup runs only on explicit disposal and before the base renderer releases its
            // views.
            if (disposing)
            {
                ((HybridWebView)Element).Cleanup();
            }
            base.Dispose(disposing);
        }


    }
}
