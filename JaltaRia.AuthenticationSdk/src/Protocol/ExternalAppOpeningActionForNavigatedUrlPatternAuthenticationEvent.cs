/*
 * Asks the platform IExternalApplicationOpener from DependencyService to open an external app with
 * the app domain, the intercepted URL and the URL scheme. A false result in the callback raises
 * ActionFailed. A non-string argument is passed on as null.
 */
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Forms;

namespace JaltaRia.AuthenticationSdk.Protocol
{
    public class ExternalAppOpeningActionForNavigatedUrlPatternAuthenticationEvent : DelegatedControlActionForAuthenticationEvent
    {
        private string appDomain;
        private string urlScheme;

        public ExternalAppOpeningActionForNavigatedUrlPatternAuthenticationEvent(string appDomain, string urlScheme)
        {
            this.appDomain = appDomain;
            this.urlScheme = urlScheme;
        }

        public override void Apply(object argument)
        {
            DependencyService.Get<IExternalApplicationOpener>().Open(appDomain, argument as string, urlScheme, (bool result) =>
            {
                if (!result)
                {
                    RaiseActionFailedEvent();
                }
            });
        }
    }
}
