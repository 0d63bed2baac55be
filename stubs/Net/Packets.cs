// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net.PacketWriter and PacketReader: binary
// writing and reading of one packet (BinaryWriter/BinaryReader over a memory buffer, plus
// Vector2 and Vector3 as their float components).
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
	public class PacketWriter : BinaryWriter
	{
		public PacketWriter() : base(new MemoryStream()) { }

		public int Length { get { return (int)BaseStream.Length; } }

		public void Write(Vector2 value)
		{
			Write(value.X);
			Write(value.Y);
		}

		public void Write(Vector3 value)
		{
			Write(value.X);
			Write(value.Y);
			Write(value.Z);
		}

		// SendData takes the packet and leaves the writer empty for the next one.
		internal byte[] TakeData()
		{
			Flush();
			MemoryStream stream = (MemoryStream)BaseStream;
			byte[] data = stream.ToArray();
			stream.SetLength(0);
			return data;
		}
	}

	public class PacketReader : BinaryReader
	{
		public PacketReader() : base(new MemoryStream()) { }

		public int Length { get { return (int)BaseStream.Length; } }

		public int Position
		{
			get { return (int)BaseStream.Position; }
			set { BaseStream.Position = value; }
		}

		public Vector2 ReadVector2() { return new Vector2(ReadSingle(), ReadSingle()); }

		public Vector3 ReadVector3() { return new Vector3(ReadSingle(), ReadSingle(), ReadSingle()); }

		// ReceiveData replaces the contents and reads from the start.
		internal void SetData(byte[] data)
		{
			MemoryStream stream = (MemoryStream)BaseStream;
			stream.SetLength(0);
			stream.Write(data, 0, data.Length);
			stream.Position = 0;
		}
	}
}
