/*
 * Resolved through Splat by AuthenticationView: it clears the session before each sign-in and
 * turns a callback code into a profile.
 */
using System.Threading.Tasks;
using JaltaRia.AuthenticationSdk.Model;

namespace JaltaRia.AuthenticationSdk.Session
{
    public interface ISessionManager
    {
        void DeleteSession();
        Task<UserProfile> ProceedWithAuthenticationFlow(string code, string sessionState);
    }
}
