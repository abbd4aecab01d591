using Android.Content;
using Android.OS;
using Java.Lang;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using JalriZa.PCL.DependencyServices;

namespace JalriZa.Droid.Dependency
{
    /// <summary>
    /// Backs IClearCookies on Android.
    /// </summary>
    public class ClearCookies : IClearCookies
    {
        public void ClearAllCookies()
        {
            // Clears the shared web cookie store, which holds cookies for every site.
            CookieManager.Instance.RemoveAllCookie();
        }
    }
}
