// Stands in for UNet's MessageBase: a message that writes and reads its own fields.
namespace UnityEngine.Networking
{
	public abstract class MessageBase
	{
		public virtual void Serialize(NetworkWriter writer) { }

		public virtual void Deserialize(NetworkReader reader) { }
	}
}
