using Xamarin.Essentials;
using Xamarin.Forms;
using EASYKASIR.Data;

[assembly: Dependency(typeof(NetworkConnection))]
namespace EASYKASIR.Data
{
    /// <summary>
    /// Counts Internet and Local access as connected, as LoginPage does.
    /// </summary>
    public class NetworkConnection : INetworkConnection
    {
        public bool IsConnected { get; set; }

        public void CheckNetworkConnection()
        {
            var access = Connectivity.NetworkAccess;
            IsConnected = access == NetworkAccess.Internet || access == NetworkAccess.Local;
        }
    }
}
