/*
 * Base for actions that take the flow outside the web view and later hand it back. Subclasses call
 * RaiseActionFailedEvent on failure. ManageCallbackUrl passes a URL to the
 * ProceedWithAuthenticationFlow subscribers, and AuthenticationView then loads it. With no
 * subscribers, both calls do nothing.
 */
namespace JaltaRia.AuthenticationSdk.Protocol
{
    public abstract class DelegatedControlActionForAuthenticationEvent : ActionForAuthenticationEvent
    {
        public delegate void OnActionFailed();
        public event OnActionFailed ActionFailed;

        public delegate void OnProceedWithAuthenticationFlow(string callbackUrl);
        public event OnProceedWithAuthenticationFlow ProceedWithAuthenticationFlow;

        public void ManageCallbackUrl(string callbackUrl)
        {
            if(ProceedWithAuthenticationFlow == null)
            {
                return;
            }

            ProceedWithAuthenticationFlow(callbackUrl);
        }

        protected void RaiseActionFailedEvent()
        {
            if(ActionFailed == null)
            {
                return;
            }

            ActionFailed();
        }

        public abstract void Apply(object argument);
    }
}
