// Stand-in for Sce.PlayStation.Core.Imaging: fonts are sizes (a font file must exist), and ImageRect
// is a plain pixel rectangle.
using System;
using System.IO;

namespace Sce.PlayStation.Core.Imaging
{
	public enum FontAlias
	{
		System,
	}

	public enum FontStyle
	{
		Regular,
		Bold,
	}

	public struct ImageRect
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public ImageRect (int x, int y, int w, int h)
		{
			X = x;
			Y = y;
			Width = w;
			Height = h;
		}
	}

	public class Font : IDisposable
	{
		public int Size { get; private set; }

		public Font (FontAlias alias, int size, FontStyle style)
		{
			Size = size;
		}

		public Font (string filename, int size, FontStyle style)
		{
			if (!File.Exists (filename))
				throw new FileNotFoundException ("font not found", filename);
			Size = size;
		}

		/// <summary>Width of a text in pixels: the stand-in gives every character 0.6 of the size.</summary>
		public int GetTextWidth (string text)
		{
			return (int)Math.Ceiling ((text ?? "").Length * Size * 0.6f);
		}

		public void Dispose ()
		{
		}
	}
}
