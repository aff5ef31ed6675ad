// Stands in for UNet's NetworkDiscovery: broadcasts are UDP datagrams to the loopback's broadcast address, heard by every listener on this machine.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace UnityEngine.Networking
{
	public class NetworkDiscovery : MonoBehaviour
	{
		static readonly IPAddress loopbackBroadcast = IPAddress.Parse("127.255.255.255");

		public int broadcastPort = NetworkTransport.Port("FN_DISCOVERY_PORT", 47777);
		const int broadcastInterval = 1000;
		const string broadcastData = "HELLO";

		Socket socket;
		byte[] payload;
		int nextBroadcast;

		public bool running { get; private set; }

		public bool isServer { get; private set; }

		public bool Initialize()
		{
			payload = Encoding.UTF8.GetBytes(broadcastData);
			return true;
		}

		public bool StartAsClient()
		{
			return Open(false);
		}

		public bool StartAsServer()
		{
			return Open(true);
		}

		// A listener binds the broadcast port with ReuseAddress, so every listener on this machine hears each broadcast.
		bool Open(bool asServer)
		{
			if (running)
			{
				if (LogFilter.logWarn) { Debug.LogWarning("NetworkDiscovery already started"); }
				return false;
			}
			socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			if (asServer)
			{
				socket.EnableBroadcast = true;
				nextBroadcast = Environment.TickCount + broadcastInterval;
			}
			else
			{
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				socket.Bind(new IPEndPoint(loopbackBroadcast, broadcastPort));
			}
			running = true;
			isServer = asServer;
			return true;
		}

		public void StopBroadcast()
		{
			socket.Close();
			socket = null;
			running = false;
			isServer = false;
		}

		public virtual void OnReceivedBroadcast(string fromAddress, string data) { }

		// The broadcaster sends once per broadcastInterval, the first an interval after its start; a listener reports each broadcast heard.
		void Update()
		{
			if (running && isServer && Environment.TickCount - nextBroadcast >= 0)
			{
				socket.SendTo(payload, new IPEndPoint(loopbackBroadcast, broadcastPort));
				nextBroadcast = Environment.TickCount + broadcastInterval;
			}
			while (running && !isServer && socket.Available > 0)
			{
				byte[] buffer = new byte[socket.Available];
				EndPoint from = new IPEndPoint(IPAddress.Any, 0);
				int length = socket.ReceiveFrom(buffer, ref from);
				OnReceivedBroadcast(((IPEndPoint)from).Address.ToString(), Encoding.UTF8.GetString(buffer, 0, length));
			}
		}
	}
}
