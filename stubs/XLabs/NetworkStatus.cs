// Stand-in for XLabs.Platform.Services.NetworkStatus (XLabs is not served here): the reachability
// states the app compares against.
namespace XLabs.Platform.Services
{
    public enum NetworkStatus
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaWiFiNetwork
    }
}
