/*
 * WebView client for a login flow. It cancels loads that hit an SSL error and hands any URL
 * containing "OpenApp" to a separate app through an explicit intent. If that app is not installed,
 * it opens the app's store page instead. URLs that start with the callback URL raise
 * OnAuthenticationSucceeded and then load as usual. The Context given to the constructor must be
 * the MainActivity, because it is cast to that type to start activities.
 */
using Android.Content;
using Android.Net.Http;
using Android.Webkit;
using JalriZa.Droid;
using System;

namespace JalriZa.Droid.CustomRenderer
{
    /// <summary>
    /// Login WebView client: hands "OpenApp" links to the electronic-ID app and reports URLs
    /// starting with the callback.
    /// </summary>
    class CustomWebViewClient : WebViewClient
    {
        private Context _context;
        private string callBackUrl;
        /// <summary>
        /// Package and activity names used as the target of the explicit intent built for "OpenApp"
        /// URLs.
        /// </summary>
        private string appPackageName = "it.ipzs.cieid";
        private string className = "it.ipzs.cieid.BaseActivity";
        private string URL = "URL";
        private string ERROR = "ERROR";

        public delegate void OnAuthenticationSucceededDelegate(string url);
        public event OnAuthenticationSucceededDelegate OnAuthenticationSucceeded;

        public CustomWebViewClient(Context context, string callBackUrl)
        {
            _context = context;
            this.callBackUrl = callBackUrl;
        }

        /// <summary>
        /// Cancelling the handler stops the load instead of continuing past a certificate error.
        /// </summary>
        public override void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error)
        {
            handler.Cancel();
        }

        /// <summary>
        /// Request-based overload; the string overload below has the same logic.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
        {
            string url = request.Url.ToString();
            Console.WriteLine(url);
            if (url.Contains("OpenApp"))
            {
                MainActivity main = (MainActivity)_context;
                try
                {
                    Intent intent = new Intent();
                    intent.SetClassName(appPackageName, className);
                    intent.SetData(Android.Net.Uri.Parse(url));
                    intent.SetAction(Intent.ActionView);
                    // The URL is passed to the app as the intent's data, and the app is started
                    // for a result with request code 0. If no activity matches, the store page for
                    // the package opens instead.
                    main.StartActivityForResult(intent, 0);
                }
                catch (ActivityNotFoundException e)
                {
                    main.StartActivity(new Intent(Intent.ActionView,
                        Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id="
                            + appPackageName)));
                }
                // Returning true stops the WebView from loading the "OpenApp" URL itself.
                return true;
            }

            // Only a URL that starts with the callback URL fires the event. Loading
            // then continues normally.
            if (url.StartsWith(callBackUrl))
            {
                OnAuthenticationSucceeded?.Invoke(url);
            }
            
            return base.ShouldOverrideUrlLoading(view, request);
        }

        /// <summary>
        /// String-based overload, used where the request-based one is not called. Its steps and
        /// return values are the same as above.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            Console.WriteLine(url);
            if (url.Contains("OpenApp"))
            {
                MainActivity main = (MainActivity)_context;
                try
                {
                    Intent intent = new Intent();
                    intent.SetClassName(appPackageName, className);
                    intent.SetData(Android.Net.Uri.Parse(url));
                    intent.SetAction(Intent.ActionView);
                    main.StartActivityForResult(intent, 0);
                }
                catch (ActivityNotFoundException e)
                {
                    main.StartActivity(new Intent(Intent.ActionView,
                        Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id="
                            + appPackageName)));
                }
                return true;
            }

            if (url.StartsWith(callBackUrl))
            {
                OnAuthenticationSucceeded?.Invoke(url);
            }

            return base.ShouldOverrideUrlLoading(view, url);
        }

        /// <summary>
        /// Logs the error code and description after the base handling. It does not stop or retry
        /// the load.
        /// </summary>
        public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
            base.OnReceivedError(view, request, error);

            Console.WriteLine("\nIn AppName.Droid.FormsWebViewRenderer - Error\nError Code: {0}\nDescription: {1}\n",
            error.ErrorCode, error.Description);

        }


    }
}
