// Stands in for the engine's per-frame networking update of UNet: a hidden behaviour that delivers what arrived, and closes every link when the engine tears down.
namespace UnityEngine.Networking
{
	internal class NetworkPump : MonoBehaviour
	{
		void Update()
		{
			NetworkTransport.Update();
		}

		void OnDestroy()
		{
			NetworkTransport.Shutdown();
		}
	}
}
