/*
 * Default ISessionManager, registered by AuthenticationClient.InitializePlatformServices.
 * DeleteSession clears cookies through the platform ISessionCleaner from DependencyService.
 * ProceedWithAuthenticationFlow posts the code to /oidc/token with the client credentials and the
 * callback URL as redirect_uri. It then uses the returned access token as the bearer for the
 * /oidc/me request. Failures in either request propagate to the caller.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using JaltaRia.AuthenticationSdk.Model;
using JaltaRia.AuthenticationSdk.Networking;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Forms;

namespace JaltaRia.AuthenticationSdk.Session
{
	public class SessionManager : ISessionManager
	{
		public void DeleteSession()
		{
			var webKitCookiesCleaner = DependencyService.Get<ISessionCleaner>();
			webKitCookiesCleaner.ClearCookies();
		}

		public async Task<UserProfile> ProceedWithAuthenticationFlow(string code, string sessionState)
		{
			var idToken = await RequestHelper.PerformUrlFormEncodedPostRequest<IdToken>(new System.Uri(AuthenticationClient.AuthenticationEndpoint + "/oidc/token"),
			 new Dictionary<string, string>() {
				{ "grant_type", "authorization_code" },
				{ "code", code },
				{ "redirect_uri", AuthenticationClient.CallbackUrl }
			}, AuthenticationClient.ClientKey, AuthenticationClient.ClientSecret);
			var userProfile = await RequestHelper.PerformGetRequest<UserProfile>(new System.Uri(AuthenticationClient.AuthenticationEndpoint + "/oidc/me"), idToken.AccessToken); ;

			return userProfile;
		}
	}
}
