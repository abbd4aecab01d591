using System;

namespace JaltaRia.AuthenticationSdk.Protocol
{
    /// <summary>
    /// Platform service that hands the intercepted URL to another installed app and reports
    /// whether it could.
    /// </summary>
    public interface IExternalApplicationOpener
    {
        void Open(string appDomain, string url, string urlScheme, Action<bool> result);
    }
}
