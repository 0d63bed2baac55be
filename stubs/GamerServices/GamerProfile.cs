// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices.GamerProfile: a gamer's profile,
// of which the game reads only the gamer picture. Every picture here is blank: a 64x64 white
// bitmap (BMP, which Texture2D.FromStream decodes), built once in code.
using System.IO;

namespace Microsoft.Xna.Framework.GamerServices
{
	public sealed class GamerProfile
	{
		const int PictureSize = 64;

		static readonly byte[] picture = BlankPicture();

		internal GamerProfile() { }

		/// <summary>A new stream over the picture on each call, since the reader consumes it.</summary>
		public Stream GetGamerPicture()
		{
			return new MemoryStream(picture, false);
		}

		static byte[] BlankPicture()
		{
			// 24 bits a pixel: a row of 64 pixels is 192 bytes, a multiple of 4, so rows need no padding.
			byte[] pixels = new byte[PictureSize * PictureSize * 3];
			System.Array.Fill(pixels, (byte)0xFF);
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			// File header: "BM", file size, reserved, offset of the pixels.
			writer.Write((byte)'B');
			writer.Write((byte)'M');
			writer.Write(54 + pixels.Length);
			writer.Write(0);
			writer.Write(54);
			// Info header: its size, width, height, planes, bits a pixel, no compression, then
			// image size, resolution and palette counts left at 0.
			writer.Write(40);
			writer.Write(PictureSize);
			writer.Write(PictureSize);
			writer.Write((short)1);
			writer.Write((short)24);
			writer.Write(0);
			writer.Write(0);
			writer.Write(0);
			writer.Write(0);
			writer.Write(0);
			writer.Write(0);
			writer.Write(pixels);
			return stream.ToArray();
		}
	}
}
