/*
 * Fluent builder that pairs an identity provider key, a navigation event and an action. Each
 * builder method sets one property and returns the same instance, so calls chain after Create.
 * AuthenticationView intercepts only when the event is an
 * OnNavigatedUrlPatternAuthenticationEvent, and requires the action to be a
 * DelegatedControlActionForAuthenticationEvent.
 */
namespace JaltaRia.AuthenticationSdk.Protocol
{
    public class AuthenticationProtocol  
    {
        public string IdentityProviderKey { get; internal set; }
        public AuthenticationEvent AuthenticationEvent { get; internal set; }
        public ActionForAuthenticationEvent ActionForAuthenticationEvent { get; internal set; }

        public static AuthenticationProtocol Create()
        {
            return new AuthenticationProtocol();
        }

        public AuthenticationProtocol WithIdentityProviderKey(string key)
        {
            IdentityProviderKey = key;
            return this;
        }

        public AuthenticationProtocol ListeningForEvent(AuthenticationEvent authenticationEvent)
        {
            AuthenticationEvent = authenticationEvent;
            return this;
        }

        public AuthenticationProtocol PerformingAction(ActionForAuthenticationEvent actionForAuthenticationEvent)
        {
            ActionForAuthenticationEvent = actionForAuthenticationEvent;
            return this;
        }

    }
}
