// Stand-in for the XACT tool: silent XACT files (settings, sound bank, wave banks) in the form
// MonoGame 3.8.3's AudioEngine, SoundBank and WaveBank read. Every cue is a complex sound with no
// clips, so playing one touches no sound device and stops at once; the wave banks hold no waves.
using System.IO;
using System.Text;

static class Xact
{
	/// <summary>Global settings with the given categories (the first is the global one).</summary>
	public static void Settings(string path, string[] categories)
	{
		BinaryWriter w = new BinaryWriter(new MemoryStream());
		w.Write("XGSF"u8);
		w.Write((ushort)46);
		w.Write((ushort)42);
		w.Write((ushort)0);
		w.Write(0L);
		w.Write((byte)3);
		w.Write((ushort)categories.Length);
		w.Write((ushort)0);
		w.Write(0);
		w.Write((ushort)0);
		w.Write((ushort)0);
		w.Write((ushort)0);
		// Offsets: categories right after this 77-byte header, then their names.
		int names = 77 + 10 * categories.Length;
		w.Write(77);
		foreach (int offset in new[] { names, 0, 0, 0, 0, names, names, 0, 0, 0 })
			w.Write(offset);
		foreach (string name in categories)
		{
			// No instance limit, no fades, 0 dB, public; "Music" is background music.
			w.Write((byte)0xFF);
			w.Write(0);
			w.Write((byte)0);
			w.Write((ushort)0);
			w.Write((byte)0xB4);
			w.Write((byte)(name == "Music" ? 3 : 2));
		}
		foreach (string name in categories)
			Name(w, name);
		Save(path, w);
	}

	/// <summary>A sound bank with one silent cue per name, in the category given for it.</summary>
	public static void SoundBank(string path, string[] cues, ushort[] categories)
	{
		byte[] names = Encoding.UTF8.GetBytes(string.Join("\0", cues) + "\0");
		int cuesAt = 74, namesAt = cuesAt + 5 * cues.Length, soundsAt = namesAt + names.Length;
		BinaryWriter w = new BinaryWriter(new MemoryStream());
		w.Write("SDBK"u8);
		w.Write((ushort)46);
		w.Write((ushort)43);
		w.Write((ushort)0);
		w.Write(0L);
		w.Write((byte)3);
		w.Write((ushort)cues.Length);
		w.Write((ushort)0);
		w.Write((ushort)0);
		w.Write((ushort)cues.Length);
		w.Write((byte)0);
		w.Write((ushort)cues.Length);
		w.Write((ushort)names.Length);
		w.Write((ushort)0);
		foreach (int offset in new[] { cuesAt, 0, namesAt, 0, 0, 0, 0, 0, 0, soundsAt })
			w.Write(offset);
		for (int i = 0; i < cues.Length; i++)
		{
			w.Write((byte)0);
			w.Write(soundsAt + 10 * i);
		}
		w.Write(names);
		foreach (ushort category in categories)
		{
			// Complex sound, 0 dB, no pitch, priority 0, no filter, no clips.
			w.Write((byte)1);
			w.Write(category);
			w.Write((byte)0xB4);
			w.Write((short)0);
			w.Write((byte)0);
			w.Write((ushort)0);
			w.Write((byte)0);
		}
		Save(path, w);
	}

	/// <summary>A wave bank registered under bankName, holding no waves.</summary>
	public static void WaveBank(string path, string bankName)
	{
		BinaryWriter w = new BinaryWriter(new MemoryStream());
		w.Write("WBND"u8);
		w.Write(44);
		w.Write(44);
		// Five segments: the bank data right after this 52-byte header, the rest empty.
		w.Write(52);
		w.Write(84);
		w.Write(new byte[32]);
		w.Write(0);
		w.Write(0);
		byte[] name = new byte[64];
		Encoding.UTF8.GetBytes(bankName).CopyTo(name, 0);
		w.Write(name);
		w.Write(24);
		w.Write(0);
		w.Write(0);
		Save(path, w);
	}

	static void Name(BinaryWriter w, string name)
	{
		w.Write(Encoding.ASCII.GetBytes(name));
		w.Write((byte)0);
	}

	static void Save(string path, BinaryWriter w)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, ((MemoryStream)w.BaseStream).ToArray());
	}
}
