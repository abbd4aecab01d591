/*
 * Runs an OpenID Connect authorization-code sign-in inside a web view. An Authenticate call builds
 * the authorize URL with a fresh random state and loads it, and the navigation handlers then watch
 * for a URL starting with the configured callback URL. When that URL arrives, ManageCallback
 * checks the state, passes the code to the registered ISessionManager, and reports the profile or
 * any exception through the events. Android shows the page in webView and other platforms in
 * nativeWebView. An optional AuthenticationProtocol can cancel navigations that match a URL
 * pattern and hand control to an action, which later resumes the flow at a URL it supplies.
 */
using System;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Threading.Tasks;
using JaltaRia.AuthenticationSdk.Model;
using JaltaRia.AuthenticationSdk.Model.Extensions;
using JaltaRia.AuthenticationSdk.Protocol;
using JaltaRia.AuthenticationSdk.Session;
using Splat;
using Xam.Plugin.WebView.Abstractions.Delegates;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JaltaRia.AuthenticationSdk.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AuthenticationView : ContentView
    {
        /// <summary>
        /// Optional. When set, the coordinates are sent in invariant-culture format, so 4.5 is
        /// written as "4.5" and never as "4,5".
        /// </summary>
        public Model.Location Location { get; set; }
        
        /// <summary>
        /// Optional. When set, its Description text (android or ios) is sent as platformName.
        /// </summary>
        public Model.Platform? Platform { get; set; }

        /// <summary>
        /// Sent as modelName only when it is not null.
        /// </summary>
        public string ModelName { get; set; }

        public delegate void OnAuthenticationSucceededDelegate(UserProfile profile);
        /// <summary>
        /// Raised only after both the token exchange and the profile request complete.
        /// </summary>
        public event OnAuthenticationSucceededDelegate OnAuthenticationSucceeded;

        public delegate void OnAuthenticationErrorDelegate(Exception exception);
        /// <summary>
        /// Raised for a state mismatch or for any failure in the token exchange or the profile
        /// request.
        /// </summary>
        public event OnAuthenticationErrorDelegate OnAuthenticationError;

        /// <summary>
        /// Set only by AuthenticateWithProtocol and cleared by the other overloads, so navigation
        /// interception applies only to sign-ins started with a protocol.
        /// </summary>
        private AuthenticationProtocol authenticationProtocol;

        /// <summary>
        /// Random value sent as the state parameter. ManageCallback accepts only a callback that
        /// carries exactly this value, then clears it, so each generated state can match at most
        /// once.
        /// </summary>
        private string authenticationState;

        public AuthenticationView()
        {
            InitializeComponent();
        }

        public void AuthenticateWithProtocol(AuthenticationProtocol protocol)
        {
            authenticationProtocol = protocol;
            // The protocol's identity provider key, which may be null, becomes the
            // identityProviderKey query parameter.
            PerformAuthentication(protocol.IdentityProviderKey);
        }

        public void Authenticate()
        {
            authenticationProtocol = null;
            PerformAuthentication(null);
        }

        public void Authenticate(string identityProviderKey)
        {
            authenticationProtocol = null;
            PerformAuthentication(identityProviderKey);
        }

        public async Task ManageCallback(string callbackUrl)
        {
            // new Uri throws on a malformed URL before the try block, so that error reaches the
            // awaiting caller rather than OnAuthenticationError.
            var uri = new Uri(callbackUrl);
            NameValueCollection queryParameters = System.Web.HttpUtility.ParseQueryString(uri.Query);
            try
            {
                var expectedState = authenticationState;
                // The comparison is ordinal. A callback that arrives with no state pending, such
                // as a second callback after a success, is rejected.
                if (expectedState == null || !string.Equals(expectedState, queryParameters["state"], StringComparison.Ordinal))
                {
                    throw new Exception("Invalid state parameter in callback");
                }

                // The state is cleared before the network exchange, so a repeated callback with
                // the same state fails the check instead of redeeming the code again.
                authenticationState = null;

                // Exchanges the code for tokens and fetches the profile. Any exception thrown here
                // is passed to OnAuthenticationError by the catch below.
                var userProfile = await Locator.Current.GetService<ISessionManager>().ProceedWithAuthenticationFlow(queryParameters["code"], queryParameters["session_state"]);
                OnAuthenticationSucceeded?.Invoke(userProfile);
            }
            catch (Exception e)
            {
                OnAuthenticationError?.Invoke(e);
            }
        }

        private void PerformAuthentication(string identityProviderKey)
        {
            string authenticationUrl = BuildAuthenticationUrl(identityProviderKey);

			if ("Android".Equals(Device.RuntimePlatform))
			{
				webView.Source = null;
                webView.Source = authenticationUrl;
            }
			else
			{
				nativeWebView.Source = null;
				nativeWebView.Source = (WebViewSource)authenticationUrl;
			}
            
        }

        private async void WebView_OnNavigationCompleted(object sender, string e)
        {
            // Only URLs that start with AuthenticationClient.CallbackUrl are treated as callbacks.
            // Provider pages and all other navigations are ignored.
            if (!e.StartsWith(AuthenticationClient.CallbackUrl))
            {
                return;
            }

            await ManageCallback(e);
        }

        private async void NativeWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            if (!e.Url.StartsWith(AuthenticationClient.CallbackUrl))
            {
                return;
            }

            await ManageCallback(e.Url);
        }

        private void WebView_OnNavigationStarted(object sender, DecisionHandlerDelegate e)
        {
            // Cancels the navigation when the protocol's action has taken it over.
            e.Cancel = CheckForProtocolInteraction(e.Uri);
        }

        private void NativeWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            e.Cancel = CheckForProtocolInteraction(e.Url);
        }

        /// <summary>
        /// Returns true only when a protocol with a URL-pattern event is set and the URL contains
        /// the pattern. In that case it subscribes to the action's resume event and applies the
        /// action to the URL, and it throws if the action is not a
        /// DelegatedControlActionForAuthenticationEvent. For example, with pattern "open-app", any
        /// URL containing "open-app" is cancelled and handed to the action.
        /// </summary>
        private bool CheckForProtocolInteraction(string url)
        {
            if (authenticationProtocol?.AuthenticationEvent is OnNavigatedUrlPatternAuthenticationEvent)
            {
                if ((authenticationProtocol?.AuthenticationEvent as OnNavigatedUrlPatternAuthenticationEvent).IsApplicable(url))
                {
                    if (!(authenticationProtocol.ActionForAuthenticationEvent is DelegatedControlActionForAuthenticationEvent))
                    {
                        throw new Exception("Cannot apply the specified action for the event");
                    }

                    (authenticationProtocol.ActionForAuthenticationEvent as DelegatedControlActionForAuthenticationEvent).ProceedWithAuthenticationFlow += AuthenticationView_ProtocolActionProceedWithAuthenticationFlow;

                    // The handler is subscribed before Apply runs, so a resume raised during Apply
                    // is not missed.
                    authenticationProtocol.ActionForAuthenticationEvent.Apply(url);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resumes at the URL handed back through ManageCallbackUrl. It first unsubscribes itself
        /// so one interception yields one resume, then loads that URL in the platform's web view,
        /// where the callback check can catch it.
        /// </summary>
        private void AuthenticationView_ProtocolActionProceedWithAuthenticationFlow(string uri)
        {
            (authenticationProtocol.ActionForAuthenticationEvent as DelegatedControlActionForAuthenticationEvent).ProceedWithAuthenticationFlow -= AuthenticationView_ProtocolActionProceedWithAuthenticationFlow;

			if ("Android".Equals(Device.RuntimePlatform))
			{
				webView.Source = null;
				webView.Source = uri;
			}
			else
			{
				nativeWebView.Source = null;
				nativeWebView.Source = (WebViewSource)uri;
			}
        }

        private string BuildAuthenticationUrl(string identityProviderKey)
        {
            // Clears the previous session first, so none of its cookies are carried into this
            // sign-in.
            Locator.Current.GetService<ISessionManager>().DeleteSession();

            var uriBuilder = new UriBuilder(AuthenticationClient.AuthenticationEndpoint + "/oidc/auth");
            // The collection returned here is URL-encoded by its ToString when the query is
            // written back.
            NameValueCollection queryParameters = System.Web.HttpUtility.ParseQueryString(uriBuilder.Query);
            queryParameters.Add("response_type", "code");
            queryParameters.Add("scope", "openid");
            queryParameters.Add("client_id", AuthenticationClient.ClientKey);

            // A new state replaces any pending one, so a callback from an earlier, abandoned
            // attempt is rejected.
            authenticationState = GenerateState();
            queryParameters.Add("state", authenticationState);

            if (Platform != null)
            {
                queryParameters.Add("platformName", Platform.Value.ToDescription());
            }

            if (ModelName != null)
            {
                queryParameters.Add("modelName", ModelName);
            }

            if(identityProviderKey != null)
            {
                queryParameters.Add("identityProviderKey", identityProviderKey);
            }

            if (Location != null)
            {
                queryParameters.Add("longitude", Location.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
                queryParameters.Add("latitude", Location.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            uriBuilder.Query = queryParameters.ToString();
            return uriBuilder.ToString();
        }

        /// <summary>
        /// Draws 32 bytes from the cryptographic generator and writes them as 64 uppercase hex
        /// digits with BitConverter's dashes removed. For example, bytes 0A FF become "0AFF".
        /// </summary>
        private static string GenerateState()
        {
            var bytes = new byte[32];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }
    }
}
