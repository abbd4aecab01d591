namespace JaltaRia.AuthenticationSdk.Session
{
    /// <summary>
    /// Platform service that wipes the web view's cookies, so a new sign-in starts without the
    /// previous provider session.
    /// </summary>
    public interface ISessionCleaner
    {
        void ClearCookies();
    }
}
