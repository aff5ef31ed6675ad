// Stands in for UNet's NetworkSystem messages: IntegerMessage, StringMessage, EmptyMessage.
namespace UnityEngine.Networking.NetworkSystem
{
	public class IntegerMessage : MessageBase
	{
		public int value;

		public IntegerMessage() { }

		public IntegerMessage(int v)
		{
			value = v;
		}

		public override void Serialize(NetworkWriter writer)
		{
			// Packed as this stub packs: from 128 up, the bytes differ from UNet's.
			writer.WritePackedUInt32((uint)value);
		}

		public override void Deserialize(NetworkReader reader)
		{
			value = (int)reader.ReadPackedUInt32();
		}
	}

	public class StringMessage : MessageBase
	{
		public string value;

		public StringMessage() { }

		public StringMessage(string v)
		{
			value = v;
		}

		public override void Serialize(NetworkWriter writer)
		{
			writer.Write(value);
		}

		public override void Deserialize(NetworkReader reader)
		{
			value = reader.ReadString();
		}
	}

	public class EmptyMessage : MessageBase
	{
	}
}
