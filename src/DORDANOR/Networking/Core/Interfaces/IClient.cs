/*
 * Contract for client code: start it with a NetworkClient, then add and remove network listeners.
 */
using UnityEngine.Networking;

namespace DORDANOR.Networking.Core.Interfaces
{
    public interface IClient
    {
        void OnStartClient(NetworkClient client);
        void AddNetworkListeners();
        void RemoveNetworkListeners();
    }
}
