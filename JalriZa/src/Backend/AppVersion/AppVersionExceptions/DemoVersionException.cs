/*
 * Exception that DemoVersionClient.GetDemoVersion throws in place of any failure in its request.
 */
using System;

namespace JalriZa.Backend.AppVersion.AppVersionExceptions
{
    class DemoVersionException : Exception
    {
        public DemoVersionException()
        {

        }

        public DemoVersionException(string message) : base(message)
        {

        }
    }
}
