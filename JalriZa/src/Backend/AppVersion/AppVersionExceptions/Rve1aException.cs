/*
 * Exception that Rve1aClient.GetRve1aToken throws in place of every failure in its request.
 */
using System;

namespace JalriZa.Backend.AppVersion.AppVersionExceptions
{
    class Rve1aException : Exception
    {
        public Rve1aException()
        {

        }

        public Rve1aException(string message) : base(message)
        {

        }
    }
}
