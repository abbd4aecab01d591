using System;

namespace JaltaRia.AuthenticationSdk.Protocol
{
    /// <summary>
    /// Platform service that starts the named component with the intercepted URL and reports
    /// whether it could.
    /// </summary>
    public interface IIntentOpener
    {
        void Open(string packageName, string className, string url, Action<bool> result);
    }
}
