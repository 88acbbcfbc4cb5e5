// Stand-in for Sce.PlayStation.Core.Graphics: nothing is drawn. A Texture2D holds only its file name and the
// width and height read from the PNG header; the graphics context reports the device's 960x544 viewport.
using System;
using System.IO;
using Sce.PlayStation.Core.Imaging;

namespace Sce.PlayStation.Core.Graphics
{
	public enum PixelFormat
	{
		Rgba,
		Rgba4444,
	}

	public enum TextureFilterMode
	{
		Linear,
	}

	public enum BlendFuncMode
	{
		Add,
	}

	public enum BlendFuncFactor
	{
		Zero,
		One,
		SrcAlpha,
		OneMinusSrcAlpha,
		DstColor,
	}

	public struct BlendFunc
	{
		public BlendFuncMode Mode;
		public BlendFuncFactor SrcFactor;
		public BlendFuncFactor DstFactor;

		public BlendFunc (BlendFuncMode mode, BlendFuncFactor srcFactor, BlendFuncFactor dstFactor)
		{
			Mode = mode;
			SrcFactor = srcFactor;
			DstFactor = dstFactor;
		}
	}

	public class GraphicsContext : IDisposable
	{
		public const int ScreenWidth = 960;
		public const int ScreenHeight = 544;

		public ImageRect GetViewport ()
		{
			return new ImageRect (0, 0, ScreenWidth, ScreenHeight);
		}

		public void Dispose ()
		{
		}
	}

	public class Texture2D : IDisposable
	{
		public string FileName { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }

		public Texture2D (string fileName, bool mipmap) : this (fileName, mipmap, PixelFormat.Rgba)
		{
		}

		public Texture2D (string fileName, bool mipmap, PixelFormat format)
		{
			FileName = fileName;
			// A PNG starts with an 8-byte signature and the IHDR chunk: length, "IHDR", width, height (big-endian).
			byte[] head = new byte[24];
			using (FileStream f = File.OpenRead (fileName)) {
				if (f.Read (head, 0, 24) < 24 || head[1] != 'P' || head[2] != 'N' || head[3] != 'G')
					throw new ArgumentException ("not a PNG file: " + fileName);
			}
			Width = (head[16] << 24) | (head[17] << 16) | (head[18] << 8) | head[19];
			Height = (head[20] << 24) | (head[21] << 16) | (head[22] << 8) | head[23];
		}

		public void Dispose ()
		{
		}
	}
}
