// Stand-in for Xamarin.Essentials' Connectivity on the phone: the network state read off this
// machine's interfaces, with a switch through which the host stand-in takes the device offline.
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        None,
        Local,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>
        /// Set by the host stand-in to take the device off the network.
        /// </summary>
        public static bool DeviceOffline { get; set; }

        public static NetworkAccess NetworkAccess
        {
            get
            {
                if (DeviceOffline) return NetworkAccess.None;
                var up = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    .ToList();
                if (up.Any(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)) return NetworkAccess.Internet;
                if (up.Any()) return NetworkAccess.Local;
                return NetworkAccess.None;
            }
        }
    }
}
