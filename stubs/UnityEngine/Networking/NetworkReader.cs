// Stands in for UNet's NetworkReader: reads back what NetworkWriter wrote.
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
	public class NetworkReader
	{
		readonly BinaryReader reader;

		internal NetworkReader(byte[] bytes)
		{
			reader = new BinaryReader(new MemoryStream(bytes));
		}

		public string ReadString()
		{
			ushort length = reader.ReadUInt16();
			return Encoding.UTF8.GetString(reader.ReadBytes(length));
		}

		public int ReadInt32()
		{
			return reader.ReadInt32();
		}

		public bool ReadBoolean()
		{
			return reader.ReadBoolean();
		}

		/// <summary>
		/// Seven-bit groups, low first; UNet packs values from 128 differently.
		/// </summary>
		internal uint ReadPackedUInt32()
		{
			uint value = 0;
			for (int shift = 0; ; shift += 7)
			{
				byte b = reader.ReadByte();
				value |= (uint)(b & 0x7F) << shift;
				if (b < 0x80)
				{
					return value;
				}
			}
		}
	}
}
