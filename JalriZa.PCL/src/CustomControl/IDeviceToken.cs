/*
 * Contract for reading a token as a string and for an awaitable Disable operation.
 */
using System;
using System.Threading.Tasks;

namespace JalriZa.PCL.CustomControl
{
    public interface IDeviceToken
    {

        String GetToken();

        Task Disable();
    }
}
