using JalriZa.AllView;
using JalriZa.State;
using Xamarin.Forms;

namespace JalriZa.Services
{
    /// <summary>
    /// Starts the sign-in with an identity provider (SPID or CIE) on the OpenID Connect page.
    /// </summary>
    public class AuthService
    {
        public enum ProviderType
        {
            Spid,
            Cie
        }

        public ProviderType Provider { get; private set; }

        public void SetProvider(ProviderType provider)
        {
            Provider = provider;
        }

        /// <summary>
        /// Opens the sign-in page; FromCie tells it which provider to ask for.
        /// </summary>
        public void BeginAuth()
        {
            AppState.FromCie = Provider == ProviderType.Cie;
            Application.Current.MainPage = new SpidLogin();
        }
    }
}
