// Stands in for UNet's NetworkWriter: little-endian values, strings as a ushort UTF-8 length and the bytes.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
	public class NetworkWriter
	{
		readonly MemoryStream stream = new MemoryStream();
		readonly BinaryWriter writer;

		public NetworkWriter()
		{
			writer = new BinaryWriter(stream);
		}

		public void Write(string value)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(value ?? "");
			if (bytes.Length >= 32768)
			{
				throw new IndexOutOfRangeException("Serialize(string) too long: " + bytes.Length);
			}
			writer.Write((ushort)bytes.Length);
			writer.Write(bytes);
		}

		public void Write(int value)
		{
			writer.Write(value);
		}

		public void Write(bool value)
		{
			writer.Write(value);
		}

		// Seven bits a byte, the high bit telling that more follow.
		internal void WritePackedUInt32(uint value)
		{
			while (value >= 0x80)
			{
				writer.Write((byte)(value | 0x80));
				value >>= 7;
			}
			writer.Write((byte)value);
		}

		internal byte[] ToArray()
		{
			return stream.ToArray();
		}
	}
}
