// Stand-in for the XNA content pipeline's font processor: bakes the printable ASCII glyphs of a
// TrueType font into a SpriteFont .xnb (glyph atlas, bounds, cropping, kerning).
using System;
using System.IO;
using StbTrueTypeSharp;

static class Font
{
	const string Content = "Microsoft.Xna.Framework.Content.";
	const char First = ' ', Last = '~';

	public static unsafe void Write(string path, string ttfPath, float pixelHeight)
	{
		byte[] ttf = File.ReadAllBytes(ttfPath);
		int count = Last - First + 1;
		StbTrueType.stbtt_bakedchar[] baked = new StbTrueType.stbtt_bakedchar[count];
		int size = 64;
		byte[] alpha;
		float ascent, descent, lineGap;
		fixed (byte* font = ttf)
		fixed (StbTrueType.stbtt_bakedchar* chars = baked)
		{
			// Grows the atlas until every glyph fits (a negative result means some did not).
			while (true)
			{
				alpha = new byte[size * size];
				fixed (byte* pixels = alpha)
				{
					if (StbTrueType.stbtt_BakeFontBitmap(font, 0, pixelHeight, pixels, size, size, First, count, chars) > 0)
						break;
				}
				size *= 2;
			}
			StbTrueType.stbtt_GetScaledFontVMetrics(font, 0, pixelHeight, &ascent, &descent, &lineGap);
		}

		Xnb x = new Xnb();
		BinaryWriter w = x.W;
		x.Obj(Content + "SpriteFontReader");

		// The atlas as premultiplied white glyphs.
		byte[] rgba = new byte[alpha.Length * 4];
		for (int i = 0; i < alpha.Length; i++)
			rgba[i * 4] = rgba[i * 4 + 1] = rgba[i * 4 + 2] = rgba[i * 4 + 3] = alpha[i];
		x.Obj(Xnb.Texture2D);
		Xnb.Texture(w, size, size, rgba);

		string rectangles = Content + "ListReader`1[[Microsoft.Xna.Framework.Rectangle, MonoGame.Framework]]";
		x.Reader(Content + "RectangleReader");
		x.Obj(rectangles);
		w.Write(count);
		foreach (StbTrueType.stbtt_bakedchar c in baked)
			Rectangle(w, c.x0, c.y0, c.x1 - c.x0, c.y1 - c.y0);

		// Cropping places each glyph below the line's top: the baseline sits at the ascent.
		x.Obj(rectangles);
		w.Write(count);
		foreach (StbTrueType.stbtt_bakedchar c in baked)
			Rectangle(w, 0, (int)Math.Round(ascent + c.yoff), c.x1 - c.x0, c.y1 - c.y0);

		x.Reader(Content + "CharReader");
		x.Obj(Content + "ListReader`1[[System.Char]]");
		w.Write(count);
		for (char c = First; c <= Last; c++)
			w.Write(c);

		w.Write((int)Math.Ceiling(ascent - descent + lineGap));
		w.Write(0f);

		// Kerning is (left bearing, width, right bearing); together they make the advance.
		x.Reader(Content + "Vector3Reader");
		x.Obj(Content + "ListReader`1[[Microsoft.Xna.Framework.Vector3, MonoGame.Framework]]");
		w.Write(count);
		foreach (StbTrueType.stbtt_bakedchar c in baked)
		{
			w.Write(c.xoff);
			w.Write((float)(c.x1 - c.x0));
			w.Write(c.xadvance - c.xoff - (c.x1 - c.x0));
		}

		// Characters outside the font draw as '?'.
		w.Write(true);
		w.Write('?');
		x.Save(path);
	}

	static void Rectangle(BinaryWriter w, int x, int y, int width, int height)
	{
		w.Write(x);
		w.Write(y);
		w.Write(width);
		w.Write(height);
	}
}
