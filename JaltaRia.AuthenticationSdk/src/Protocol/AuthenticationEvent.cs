/*
 * Condition AuthenticationView tests against navigation URLs before running a protocol action.
 */
namespace JaltaRia.AuthenticationSdk.Protocol
{
    public interface AuthenticationEvent
    {
        bool IsApplicable(object argument);
    }
}
