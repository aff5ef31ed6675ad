// Stands in for UNet's NetworkManager: starts the server, the host's own client or a client of networkAddress:networkPort, and raises the hooks a subclass overrides.
namespace UnityEngine.Networking
{
	/// <summary>
	/// Nothing here sets singleton or applies dontDestroyOnLoad and logLevel, which UNet's
	/// NetworkManager does when it wakes.
	/// </summary>
	public class NetworkManager : MonoBehaviour
	{
		public static NetworkManager singleton;

		public string networkAddress = "localhost";
		public int networkPort = NetworkTransport.Port("FN_NETWORK_PORT", 7777);
		public bool dontDestroyOnLoad = true;
		public LogFilter.FilterLevel logLevel = LogFilter.FilterLevel.Info;
		NetworkClient client;

		// The hooks run before the connection is made, so handlers registered in OnStartClient are in time.
		public NetworkClient StartClient()
		{
			client = new NetworkClient();
			RegisterClientMessages(client);
			client.Connect(networkAddress, networkPort);
			OnStartClient(client);
			return client;
		}

		public NetworkClient StartHost()
		{
			if (!NetworkServer.Listen(networkPort))
			{
				return null;
			}
			NetworkServer.RegisterHandler(MsgType.Connect, netMsg => OnServerConnect(netMsg.conn));
			NetworkServer.RegisterHandler(MsgType.Disconnect, netMsg => OnServerDisconnect(netMsg.conn));
			OnStartServer();
			client = new NetworkClient();
			RegisterClientMessages(client);
			client.ConnectLocalServer();
			OnStartClient(client);
			return client;
		}

		void RegisterClientMessages(NetworkClient networkClient)
		{
			networkClient.RegisterHandler(MsgType.Connect, netMsg => OnClientConnect(netMsg.conn));
			networkClient.RegisterHandler(MsgType.Disconnect, netMsg => OnClientDisconnect(netMsg.conn));
		}

		public void StopClient()
		{
			OnStopClient();
			if (client != null)
			{
				client.Shutdown();
				client = null;
			}
		}

		public void StopServer()
		{
			if (!NetworkServer.active)
			{
				return;
			}
			OnStopServer();
			NetworkServer.Shutdown();
		}

		public virtual void OnStartServer() { }

		public virtual void OnStopServer() { }

		public virtual void OnServerConnect(NetworkConnection conn) { }

		/// <summary>
		/// These hooks have empty bodies, whereas some of UNet's base versions act: OnServerReady
		/// readies the client, OnServerDisconnect destroys the connection's players,
		/// OnClientConnect readies the client, and OnClientDisconnect calls StopClient.
		/// </summary>
		public virtual void OnServerDisconnect(NetworkConnection conn) { }

		public virtual void OnServerError(NetworkConnection conn, int errorCode) { }

		public virtual void OnServerReady(NetworkConnection conn) { }

		public virtual void OnStartClient(NetworkClient client) { }

		public virtual void OnStopClient() { }

		public virtual void OnClientConnect(NetworkConnection conn) { }

		public virtual void OnClientDisconnect(NetworkConnection conn) { }

		public virtual void OnClientError(NetworkConnection conn, int errorCode) { }

		public virtual void OnClientNotReady(NetworkConnection conn) { }
	}
}
