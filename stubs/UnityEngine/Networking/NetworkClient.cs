// Stands in for UNet's NetworkClient: a connection to a server over TCP, made in the background, or the host's own client in memory.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class NetworkClient
	{
		internal static readonly List<NetworkClient> clients = new List<NetworkClient>();

		readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
		NetworkConnection connection;
		Task connecting;
		bool connected;

		public bool isConnected { get { return connected && !connection.closed; } }

		public void RegisterHandler(short msgType, NetworkMessageDelegate handler)
		{
			handlers[msgType] = handler;
		}

		public bool Send(short msgType, MessageBase msg)
		{
			if (!isConnected)
			{
				Debug.LogError("NetworkClient Send when not connected to a server");
				return false;
			}
			return connection.Send(msgType, msg);
		}

		/// <summary>
		/// Internal here, like Shutdown, but public in UNet, where code outside the manager can
		/// connect and shut down a client.
		/// </summary>
		internal void Connect(string address, int port)
		{
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.NoDelay = true;
			connection = new NetworkConnection(0, socket, handlers);
			connecting = Task.Run(() =>
			{
				socket.Connect(Dns.GetHostAddresses(address).First(a => a.AddressFamily == AddressFamily.InterNetwork), port);
				socket.Blocking = false;
			});
			Track();
		}

		internal void ConnectLocalServer()
		{
			connection = NetworkServer.ConnectLocalClient(handlers);
			connected = true;
			Track();
		}

		void Track()
		{
			clients.Add(this);
			NetworkTransport.EnsurePump();
		}

		internal static void UpdateClients()
		{
			foreach (NetworkClient client in clients.ToArray())
			{
				client.Update();
			}
		}

		void Update()
		{
			if (connecting != null)
			{
				if (!connecting.IsCompleted)
				{
					return;
				}
				connected = !connecting.IsFaulted;
				connecting = null;
				if (!connected)
				{
					connection.Close();
					connection.Dispatch(MsgType.Disconnect, new byte[0]);
					return;
				}
				connection.Dispatch(MsgType.Connect, new byte[0]);
			}
			connection.Pump();
		}

		// Disconnects for good: this client reports isConnected false from now on.
		internal void Shutdown()
		{
			clients.Remove(this);
			connecting = null;
			connected = false;
			connection.Close();
		}
	}
}
