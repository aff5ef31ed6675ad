/*
 * Contract for server code: start and stop hooks, connect, disconnect, ready and error callbacks
 * for each connection, and paired methods to add and remove listeners.
 */
using UnityEngine.Networking;

namespace DORDANOR.Networking.Core.Interfaces
{
    public interface IServer
    {
        void OnStartServer();
        void OnStopServer();
        void OnServerConnect(NetworkConnection conn);
        void OnServerDisconnect(NetworkConnection conn);
        void OnServerError(NetworkConnection conn, int errorCode);
        void OnServerReady(NetworkConnection conn);
        void AddListeners();
        void RemoveListeners();
    }
}
