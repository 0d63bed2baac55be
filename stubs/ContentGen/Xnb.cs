// Stand-in for the XNA content pipeline: writes .xnb files in the form MonoGame 3.8.3's content
// readers take (container, Texture2D, TextureCube, SpriteFont, Model, Effect).
using System;
using System.Collections.Generic;
using System.IO;

class Xnb
{
	const string Content = "Microsoft.Xna.Framework.Content.";
	public const string String = Content + "StringReader";
	public const string Texture2D = Content + "Texture2DReader";
	public const string EffectReader = Content + "EffectReader";

	readonly List<string> readers = new List<string>();
	readonly List<byte[]> shared = new List<byte[]>();
	readonly MemoryStream body = new MemoryStream();
	public readonly BinaryWriter W;

	public Xnb()
	{
		W = new BinaryWriter(body);
	}

	/// <summary>The 1-based index of a reader in the file's reader list, added on first use.</summary>
	public int Reader(string name)
	{
		if (!readers.Contains(name))
			readers.Add(name);
		return readers.IndexOf(name) + 1;
	}

	/// <summary>Starts an object: the index of the reader that reads what follows.</summary>
	public void Obj(string reader)
	{
		W.Write7BitEncodedInt(Reader(reader));
	}

	/// <summary>Adds a shared resource (reader index and payload) and returns its 1-based reference.</summary>
	public int Shared(string reader, Action<BinaryWriter> payload)
	{
		MemoryStream m = new MemoryStream();
		BinaryWriter w = new BinaryWriter(m);
		w.Write7BitEncodedInt(Reader(reader));
		payload(w);
		shared.Add(m.ToArray());
		return shared.Count;
	}

	public void Save(string path)
	{
		MemoryStream m = new MemoryStream();
		BinaryWriter w = new BinaryWriter(m);
		w.Write7BitEncodedInt(readers.Count);
		foreach (string r in readers)
		{
			w.Write(r);
			w.Write(0);
		}
		w.Write7BitEncodedInt(shared.Count);
		w.Write(body.ToArray());
		foreach (byte[] s in shared)
			w.Write(s);
		byte[] data = m.ToArray();

		Directory.CreateDirectory(Path.GetDirectoryName(path));
		using (BinaryWriter f = new BinaryWriter(File.Create(path)))
		{
			f.Write("XNBd"u8);
			f.Write((byte)5);
			f.Write((byte)0);
			f.Write(10 + data.Length);
			f.Write(data);
		}
	}

	/// <summary>Texture2D payload: Color format, one level of RGBA bytes.</summary>
	public static void Texture(BinaryWriter w, int width, int height, byte[] rgba)
	{
		w.Write(0);
		w.Write(width);
		w.Write(height);
		w.Write(1);
		w.Write(rgba.Length);
		w.Write(rgba);
	}

	/// <summary>A blank (transparent) texture, 1x1 unless a layout needs its size.</summary>
	public static void BlankTexture(string path, int width = 1, int height = 1)
	{
		Xnb x = new Xnb();
		x.Obj(Texture2D);
		Texture(x.W, width, height, new byte[width * height * 4]);
		x.Save(path);
	}

	/// <summary>A blank 1x1 cube texture: six faces of one black pixel.</summary>
	public static void BlankCube(string path)
	{
		Xnb x = new Xnb();
		x.Obj(Content + "TextureCubeReader");
		x.W.Write(0);
		x.W.Write(1);
		x.W.Write(1);
		for (int face = 0; face < 6; face++)
		{
			x.W.Write(4);
			x.W.Write(new byte[] { 0, 0, 0, 255 });
		}
		x.Save(path);
	}

	/// <summary>Effect payload: the size and the MGFX bytes.</summary>
	public static void EffectFile(string path, byte[] mgfx)
	{
		Xnb x = new Xnb();
		x.Obj(EffectReader);
		x.W.Write(mgfx.Length);
		x.W.Write(mgfx);
		x.Save(path);
	}

	/// <summary>
	/// BraveFen.ParticleSettings (format in /work/notes/particle-settings.md): a plain puff of
	/// white particles rising for a second, growing from 10-20 to 30-60 units.
	/// </summary>
	public static void ParticleSettings(string path, string textureName, bool additive)
	{
		Xnb x = new Xnb();
		x.Obj("BraveFen.ParticleSettingsReader, BraveFen");
		x.W.Write(textureName);
		x.W.Write(200);
		// Duration, DurationRandomness, EmitterVelocitySensitivity, horizontal and vertical speeds,
		// Gravity (x, y, z) and EndVelocity.
		foreach (float f in new[] { 1f, 0.5f, 1f, 0f, 40f, 20f, 60f, 0f, -50f, 0f, 0.5f })
			x.W.Write(f);
		x.W.Write(uint.MaxValue);
		x.W.Write(uint.MaxValue);
		// Rotation speeds, start sizes and end sizes.
		foreach (float f in new[] { -1f, 1f, 10f, 20f, 30f, 60f })
			x.W.Write(f);
		x.W.Write(additive);
		x.Save(path);
	}
}
