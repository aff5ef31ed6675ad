// Stands in for UNet's NetworkTransport: the reset of every open link, the port settings, and the per-frame delivery.
using System;

namespace UnityEngine.Networking
{
	public class NetworkTransport
	{
		static NetworkPump pump;

		// Links open on demand; nothing to prepare.
		public static void Init() { }

		// Drops the server and every client without reports here; the far ends see a disconnect.
		public static void Shutdown()
		{
			NetworkServer.Shutdown();
			foreach (NetworkClient client in NetworkClient.clients.ToArray())
			{
				client.Shutdown();
			}
		}

		// Every link delivers from the frame loop: a hidden behaviour calls Update once a frame.
		internal static void EnsurePump()
		{
			if (pump == null)
			{
				pump = new GameObject("NetworkTransport").AddComponent<NetworkPump>();
			}
		}

		// On the main thread, once a frame: connects, messages and disconnects go to their handlers.
		internal static void Update()
		{
			NetworkServer.Update();
			NetworkClient.UpdateClients();
		}

		// A port from the environment (e.g. FN_NETWORK_PORT), else UNet's default.
		internal static int Port(string variable, int fallback)
		{
			int port;
			return int.TryParse(Environment.GetEnvironmentVariable(variable), out port) ? port : fallback;
		}
	}
}
