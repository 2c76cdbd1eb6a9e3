/*
 * Contract with a settable IsConnected flag and a CheckNetworkConnection method for implementers
 * to supply.
 */
namespace EASYKASIR.Data
{
    public interface INetworkConnection
    {
        bool IsConnected { get; set; }
        void CheckNetworkConnection();
    }
}
