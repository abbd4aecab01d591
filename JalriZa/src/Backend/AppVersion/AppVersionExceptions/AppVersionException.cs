/*
 * Exception that AppVersionClient.GetAppVersion throws in place of any failure while checking the
 * version.
 */
using System;

namespace JalriZa.Backend.AppVersion.AppVersionExceptions
{
    class AppVersionException : Exception
    {
        public AppVersionException()
        {

        }

        public AppVersionException(string message) : base(message)
        {

        }
    }
}
