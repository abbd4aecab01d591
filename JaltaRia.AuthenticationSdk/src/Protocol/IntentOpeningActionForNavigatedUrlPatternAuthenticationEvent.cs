/*
 * Asks the platform IIntentOpener from DependencyService to open the given package and class with
 * the intercepted URL. A false result raises ActionFailed, and a non-string argument is passed on
 * as null.
 */
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Forms;

namespace JaltaRia.AuthenticationSdk.Protocol
{
    public class IntentOpeningActionForNavigatedUrlPatternAuthenticationEvent : DelegatedControlActionForAuthenticationEvent
    {
        private string packageName;
        private string className;

        public IntentOpeningActionForNavigatedUrlPatternAuthenticationEvent(string packageName, string className)
        {
            this.className = className;
            this.packageName = packageName;
        }

        public override void Apply(object argument)
        {
            DependencyService.Get<IIntentOpener>().Open(packageName, className, argument as string, (bool result) =>
            {
                if (!result)
                {
                    RaiseActionFailedEvent();
                }
            });
        }
    }
}
