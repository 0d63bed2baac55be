// Stand-in for the XNA content pipeline's model processors: placeholder Model .xnb files.
using System.IO;

static class ModelXnb
{
	const string Content = "Microsoft.Xna.Framework.Content.";
	const float Half = 320;

	/// <summary>
	/// Bones #Root > Frame > Block0 and one mesh "Block0InstanceObjectType00" on the last bone (Map
	/// draws a floor's mesh through the instance model its name holds), whose one part (Tag =
	/// tag) is a flat square at y = 0 facing up, wide enough for a racer to stand on anywhere
	/// around the tower. Vertices are Position, Normal, TextureCoordinate; indices are 16-bit.
	/// The part's effect is the given MGFX effect, or a BasicEffect when mgfx is null.
	/// </summary>
	public static void Square(string path, string tag, byte[] mgfx)
	{
		Xnb x = new Xnb();
		BinaryWriter w = x.W;
		x.Obj(Content + "ModelReader");
		string[] bones = { "#Root", "Frame", "Block0" };
		w.Write((uint)bones.Length);
		foreach (string name in bones)
		{
			x.Obj(Xnb.String);
			w.Write(name);
			Identity(w);
		}
		// Each bone's parent and its one child (references are index + 1, 0 for none).
		for (int i = 0; i < bones.Length; i++)
		{
			w.Write((byte)i);
			if (i + 1 < bones.Length)
			{
				w.Write(1u);
				w.Write((byte)(i + 2));
			}
			else
				w.Write(0u);
		}

		w.Write(1);
		x.Obj(Xnb.String);
		w.Write("Block0InstanceObjectType00");
		w.Write((byte)bones.Length);
		w.Write(0f);
		w.Write(0f);
		w.Write(0f);
		w.Write(Half * 1.415f);
		w.Write((byte)0);
		w.Write(1);

		w.Write(0);
		w.Write(4);
		w.Write(0);
		w.Write(2);
		x.Obj(Xnb.String);
		w.Write(tag);
		x.Reader(Content + "VertexDeclarationReader");
		w.Write7BitEncodedInt(x.Shared(Content + "VertexBufferReader", v =>
		{
			// Stride 32: Position (Vector3, usage 0) at 0, Normal (Vector3, usage 3) at 12,
			// TextureCoordinate (Vector2, usage 2) at 24.
			v.Write(32);
			v.Write(3);
			foreach (int[] e in new[] { new[] { 0, 2, 0 }, new[] { 12, 2, 3 }, new[] { 24, 1, 2 } })
			{
				v.Write(e[0]);
				v.Write(e[1]);
				v.Write(e[2]);
				v.Write(0);
			}
			v.Write(4u);
			foreach (float[] p in new[] { new[] { -Half, -Half, 0f, 0f }, new[] { Half, -Half, 1f, 0f }, new[] { Half, Half, 1f, 1f }, new[] { -Half, Half, 0f, 1f } })
			{
				v.Write(p[0]);
				v.Write(0f);
				v.Write(p[1]);
				v.Write(0f);
				v.Write(1f);
				v.Write(0f);
				v.Write(p[2]);
				v.Write(p[3]);
			}
		}));
		w.Write7BitEncodedInt(x.Shared(Content + "IndexBufferReader", v =>
		{
			v.Write(true);
			v.Write(12);
			foreach (short i in new short[] { 0, 1, 2, 0, 2, 3 })
				v.Write(i);
		}));
		if (mgfx != null)
			w.Write7BitEncodedInt(x.Shared(Xnb.EffectReader, v =>
			{
				v.Write(mgfx.Length);
				v.Write(mgfx);
			}));
		else
			w.Write7BitEncodedInt(x.Shared(Content + "BasicEffectReader", v =>
			{
				// No texture; white diffuse, no emissive or specular, power 16, opaque.
				v.Write("");
				foreach (float f in new[] { 1f, 1f, 1f, 0f, 0f, 0f, 0f, 0f, 0f, 16f, 1f })
					v.Write(f);
				v.Write(false);
			}));

		w.Write((byte)1);
		w.Write((byte)0);
		x.Save(path);
	}

	/// <summary>
	/// The motion model: no meshes, and a SkinningData tag (format in /work/notes/skinning-data.md)
	/// with a small skeleton and one short clip, resting, for each name.
	/// </summary>
	public static void Motion(string path, string[] clips)
	{
		Xnb x = new Xnb();
		BinaryWriter w = x.W;
		x.Obj(Content + "ModelReader");
		w.Write(1u);
		x.Obj(Xnb.String);
		w.Write("#Root");
		Identity(w);
		w.Write((byte)0);
		w.Write(0u);
		w.Write(0);
		w.Write((byte)1);

		x.Obj("SkinnedModel.SkinningDataReader, SkinnedModel");
		// Name, parent and rest offset from the parent; Left bones mirror Right bones in x.
		object[][] skeleton =
		{
			new object[] { "Root", -1, 0f, 0f },
			new object[] { "Spine", 0, 0f, 50f },
			new object[] { "Head", 1, 0f, 50f },
			new object[] { "LeftArm", 1, 20f, 40f },
			new object[] { "LeftHand", 3, 20f, 0f },
			new object[] { "RightArm", 1, -20f, 40f },
			new object[] { "RightHand", 5, -20f, 0f },
			new object[] { "LeftLeg", 0, 10f, 45f },
			new object[] { "LeftFoot", 7, 0f, -45f },
			new object[] { "RightLeg", 0, -10f, 45f },
			new object[] { "RightFoot", 9, 0f, -45f },
		};
		w.Write(skeleton.Length);
		foreach (object[] bone in skeleton)
		{
			w.Write((string)bone[0]);
			w.Write((int)bone[1]);
			Translation(w, (float)bone[2], (float)bone[3]);
		}
		w.Write(clips.Length);
		foreach (string clip in clips)
		{
			// Half a second, with the root at rest from time 0.
			w.Write(clip);
			w.Write(5000000L);
			w.Write(1);
			w.Write(0);
			w.Write(0L);
			Identity(w);
		}
		x.Save(path);
	}

	static void Identity(BinaryWriter w)
	{
		Translation(w, 0, 0);
	}

	/// <summary>A matrix (M11 to M44) moving by x and y.</summary>
	static void Translation(BinaryWriter w, float x, float y)
	{
		foreach (float f in new[] { 1f, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, 0, 1 })
			w.Write(f);
	}
}
