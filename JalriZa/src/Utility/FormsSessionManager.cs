#if __ANDROID__
using Android.Webkit;
#endif

namespace JalriZa.Utility
{
    public class FormsSessionManager
    {

        //**
        // This method deletes session stored in android webview
        // for FormsWebView
        // **//
        public void DeleteSession()
        {
            #if __ANDROID__
            Android.Webkit.CookieManager cookieManager = Android.Webkit.CookieManager.Instance;
            cookieManager.RemoveAllCookie();
            #endif
        }

    }
}
