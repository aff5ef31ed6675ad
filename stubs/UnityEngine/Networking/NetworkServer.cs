// Stands in for UNet's NetworkServer: listens on 127.0.0.1, numbers the connections (the host's own client is 0) and hands their messages to the registered handlers.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace UnityEngine.Networking
{
	public class NetworkServer
	{
		static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
		static readonly List<NetworkConnection> connections = new List<NetworkConnection>();
		static TcpListener listener;
		static int lastConnectionId;

		// Mono's ReuseAddress also sets SO_REUSEPORT, which lets a second host listen on the same port. SO_REUSEADDR
		// alone only lets a new host take the port over from one that quit (its links still in TIME_WAIT).
		const int SOL_SOCKET = 1, SO_REUSEADDR = 2;

		[DllImport("libc", SetLastError = true)]
		static extern int setsockopt(IntPtr socket, int level, int name, ref int value, int length);

		internal static bool active { get { return listener != null; } }

		public static void RegisterHandler(short msgType, NetworkMessageDelegate handler)
		{
			handlers[msgType] = handler;
		}

		public static void SendToClient(int connectionId, short msgType, MessageBase msg)
		{
			NetworkConnection conn = connections.Find(c => c.connectionId == connectionId);
			if (conn == null)
			{
				Debug.LogError("Failed to send message to connection ID '" + connectionId + "', not found in connection list");
				return;
			}
			conn.Send(msgType, msg);
		}

		public static void Reset()
		{
			Shutdown();
			handlers.Clear();
		}

		internal static bool Listen(int port)
		{
			try
			{
				listener = new TcpListener(IPAddress.Loopback, port);
				int on = 1;
				setsockopt(listener.Server.Handle, SOL_SOCKET, SO_REUSEADDR, ref on, sizeof(int));
				listener.Start();
			}
			catch (SocketException e)
			{
				Debug.LogError("StartServer listen failed on port " + port + ": " + e.Message);
				listener = null;
				return false;
			}
			lastConnectionId = 0;
			NetworkTransport.EnsurePump();
			return true;
		}

		// The host's own client: the server sees it connect at once, the client on the next frame.
		internal static NetworkConnection ConnectLocalClient(Dictionary<short, NetworkMessageDelegate> clientHandlers)
		{
			NetworkConnection serverSide = new NetworkConnection(0, null, handlers);
			NetworkConnection clientSide = new NetworkConnection(0, null, clientHandlers);
			NetworkConnection.Link(serverSide, clientSide);
			clientSide.QueueConnect();
			connections.Add(serverSide);
			serverSide.Dispatch(MsgType.Connect, new byte[0]);
			return clientSide;
		}

		internal static void Update()
		{
			while (listener != null && listener.Pending())
			{
				Socket socket = listener.AcceptSocket();
				socket.Blocking = false;
				socket.NoDelay = true;
				NetworkConnection conn = new NetworkConnection(++lastConnectionId, socket, handlers);
				connections.Add(conn);
				conn.Dispatch(MsgType.Connect, new byte[0]);
			}
			foreach (NetworkConnection conn in connections.ToArray())
			{
				conn.Pump();
			}
			connections.RemoveAll(c => c.closed);
		}

		internal static void Shutdown()
		{
			if (listener != null)
			{
				listener.Stop();
				listener = null;
			}
			foreach (NetworkConnection conn in connections)
			{
				conn.Close();
			}
			connections.Clear();
		}
	}
}
