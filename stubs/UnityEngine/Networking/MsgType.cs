// Stands in for UNet's MsgType: the ids under which a connection reports that it opened or closed.
namespace UnityEngine.Networking
{
	public class MsgType
	{
		public const short Connect = 32;
		public const short Disconnect = 33;
	}
}
