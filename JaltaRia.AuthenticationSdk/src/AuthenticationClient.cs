/*
 * Holds process-wide settings read by the view and session code, and registers the default session
 * manager with Splat. Call InitializePlatformServices before any sign-in starts, because both need
 * that registration.
 */
using JaltaRia.AuthenticationSdk.Session;
using Splat;
using Xamarin.Forms;

namespace JaltaRia.AuthenticationSdk
{
    public class AuthenticationClient
    {
        public static string AuthenticationEndpoint { get; set; }
        public static string CallbackUrl { get; set; }
        public static string ClientKey { get; set; }
        public static string ClientSecret { get; set; }

        public static void InitializePlatformServices()
        {
            Locator.CurrentMutable.Register<ISessionManager>(() => new SessionManager());
        }
    }
}
