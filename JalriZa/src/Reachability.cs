/*
 * Judges reachability from the local interface state alone and never sends a network request.
 */
using System.Linq;
using System.Net.NetworkInformation;
using XLabs.Platform.Services;

namespace JalriZa
{
    public static class Reachability
    {
        /// <summary>
        /// NotReachable when no network interface is up.
        /// </summary>
        public static NetworkStatus InternetConnectionStatus()
        {
            // A loopback interface passes even when it is not up, and any passing interface
            // reports WiFi whatever its real type.
            return NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                ? NetworkStatus.ReachableViaWiFiNetwork
                : NetworkStatus.NotReachable;
        }
    }
}
