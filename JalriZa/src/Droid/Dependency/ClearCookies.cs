/*
 * Removes every cookie from the Android WebView cookie store. The same method serves both the
 * app's IClearCookies and the sign-in SDK's ISessionCleaner.
 */
using Android.Content;
using Android.OS;
using Java.Lang;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using JalriZa.PCL.DependencyServices;
using JaltaRia.AuthenticationSdk.Session;

[assembly: Xamarin.Forms.Dependency(typeof(JalriZa.Droid.Dependency.ClearCookies))]
namespace JalriZa.Droid.Dependency
{
    /// <summary>
    /// Backs IClearCookies on Android, and the sign-in SDK's ISessionCleaner.
    /// </summary>
    public class ClearCookies : IClearCookies, ISessionCleaner
    {
        /// <summary>
        /// This is an explicit interface implementation, so the SDK's call reaches the same removal
        /// as ClearAllCookies.
        /// </summary>
        void ISessionCleaner.ClearCookies()
        {
            ClearAllCookies();
        }

        public void ClearAllCookies()
        {
            // This clears all cookies held by CookieManager for the app's WebViews, not only those
            // of one site.
            CookieManager.Instance.RemoveAllCookie();
        }
    }
}
