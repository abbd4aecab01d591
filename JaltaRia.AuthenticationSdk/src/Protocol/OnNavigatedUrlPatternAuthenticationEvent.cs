/*
 * Matches when the URL contains the pattern as an ordinal, case-sensitive substring. For example,
 * pattern "login" matches "a/login?x".
 */
namespace JaltaRia.AuthenticationSdk.Protocol
{
    public class OnNavigatedUrlPatternAuthenticationEvent : AuthenticationEvent
    {
        private string urlPattern;

        public OnNavigatedUrlPatternAuthenticationEvent(string urlPattern)
        {
            this.urlPattern = urlPattern;
        }

        public bool IsApplicable(object argument)
        {
            return ((argument as string).Contains(urlPattern));
        }
    }
}
