// Stand-in for the XNA effect compiler: an MGFX (version 10, OpenGL) effect declaring the parameters
// and techniques the game uses, whose GLSL passes through: a sprite effect draws the sprite texture
// as SpriteBatch gives it, any other effect passes the position through and draws nothing.
using System;
using System.IO;
using System.Text;

static class Mgfx
{
	const byte Vector = 1, Matrix = 2, Object = 3;
	const byte Single = 3, Texture2D = 7, TextureCube = 9;

	const string VertexShader = "attribute vec4 vs_v0;\nvoid main() { gl_Position = vs_v0; }\n";
	const string PixelShader = "void main() { discard; }\n";
	// Takes SpriteBatch's vertex shader outputs; its texture comes in on slot 0.
	const string SpritePixelShader = "uniform sampler2D ps_s0;\nvarying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\n" +
		"void main() { gl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor; }\n";

	/// <summary>
	/// Parameters by kind: "M" a 4x4 matrix, "T" a 2D texture, "C" a cube texture, "V" a float4
	/// (takes float, int and vectors), "V15" an array of 15 float4. A sprite effect has no vertex
	/// shader, so it runs after SpriteBatch's own, as XNA sprite effects do.
	/// </summary>
	public static byte[] Build(string[][] parameters, string[] techniques, bool sprite)
	{
		MemoryStream m = new MemoryStream();
		BinaryWriter w = new BinaryWriter(m);
		w.Write(0);
		if (sprite)
		{
			// One pixel shader whose sampler is fed from the first texture parameter.
			w.Write(1);
			Shader(w, false, SpritePixelShader, Array.FindIndex(parameters, p => p[1] == "T"));
		}
		else
		{
			w.Write(2);
			Shader(w, true, VertexShader);
			Shader(w, false, PixelShader);
		}

		w.Write(parameters.Length);
		foreach (string[] p in parameters)
		{
			string kind = p[1];
			if (kind == "M")
				Parameter(w, Matrix, Single, p[0], 4, 4, 0);
			else if (kind == "T")
				Parameter(w, Object, Texture2D, p[0], 0, 0, 0);
			else if (kind == "C")
				Parameter(w, Object, TextureCube, p[0], 0, 0, 0);
			else
				Parameter(w, Vector, Single, p[0], 1, 4, kind.Length > 1 ? int.Parse(kind.Substring(1)) : 0);
		}

		w.Write(techniques.Length);
		foreach (string t in techniques)
		{
			w.Write(t);
			w.Write(0);
			// The game draws models and characters with passes 0 and 1.
			int passes = sprite ? 1 : 2;
			w.Write(passes);
			for (int i = 0; i < passes; i++)
			{
				w.Write("P" + i);
				w.Write(0);
				w.Write(sprite ? -1 : 0);
				w.Write(sprite ? 0 : 1);
				w.Write(false);
				w.Write(false);
				w.Write(false);
			}
		}
		w.Write("MGFX"u8);
		byte[] body = m.ToArray();

		// The header's key identifies the effect in the device's effect cache.
		int key = 17;
		foreach (byte b in body)
			key = key * 31 + b;
		MemoryStream f = new MemoryStream();
		BinaryWriter h = new BinaryWriter(f);
		h.Write("MGFX"u8);
		h.Write((byte)10);
		h.Write((byte)0);
		h.Write(key);
		h.Write(body);
		return f.ToArray();
	}

	static void Shader(BinaryWriter w, bool vertex, string glsl, int samplerParameter = -1)
	{
		byte[] code = Encoding.ASCII.GetBytes(glsl);
		w.Write(vertex);
		w.Write(code.Length);
		w.Write(code);
		if (samplerParameter < 0)
			w.Write((byte)0);
		else
		{
			// A 2D sampler on texture and sampler slot 0, without its own state.
			w.Write((byte)1);
			w.Write((byte)0);
			w.Write((byte)0);
			w.Write((byte)0);
			w.Write(false);
			w.Write("ps_s0");
			w.Write((byte)samplerParameter);
		}
		w.Write((byte)0);
		if (vertex)
		{
			// The position attribute: usage Position, index 0, location 0.
			w.Write((byte)1);
			w.Write("vs_v0");
			w.Write((byte)0);
			w.Write((byte)0);
			w.Write((short)0);
		}
		else
			w.Write((byte)0);
	}

	static void Parameter(BinaryWriter w, byte parameterClass, byte type, string name, int rows, int columns, int elements)
	{
		w.Write(parameterClass);
		w.Write(type);
		w.Write(name);
		w.Write("");
		w.Write(0);
		w.Write((byte)rows);
		w.Write((byte)columns);
		w.Write(elements);
		for (int i = 0; i < elements; i++)
			Parameter(w, parameterClass, type, "", rows, columns, 0);
		w.Write(0);
		if (elements == 0 && type == Single)
			for (int i = 0; i < rows * columns; i++)
				w.Write(0f);
	}
}
