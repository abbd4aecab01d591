/*
 * Action run when an event matches. AuthenticationView passes the intercepted URL as the argument.
 */
namespace JaltaRia.AuthenticationSdk.Protocol
{
    public interface ActionForAuthenticationEvent
    {
        void Apply(object argument);
    }
}
