// Stand-in for the small types of Sce.PlayStation.HighLevel.UI: the enums, UIColor, UIFont, TextShadowSettings,
// TouchEventArgs and ImageAsset. They only hold what they are given; a UIFont made from a file needs the file.
using System;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;

namespace Sce.PlayStation.HighLevel.UI
{
	[Flags]
	public enum Anchors
	{
		None = 0,
		Top = 1,
		Bottom = 2,
		Height = 4,
		Left = 8,
		Right = 16,
		Width = 32,
		All = Top | Bottom | Height | Left | Right | Width,
	}

	/// <summary>Where a widget's (X, Y) lies on it: TopLeft is its top-left corner, MiddleCenter its centre.</summary>
	public enum PivotType
	{
		TopLeft,
		MiddleCenter,
	}

	/// <summary>Landscape is the 960x544 screen; Portrait is the same screen turned a quarter turn (544x960).</summary>
	public enum ScreenOrientation
	{
		Landscape,
		Portrait,
	}

	public enum HorizontalAlignment
	{
		Left,
		Center,
		Right,
	}

	public enum VerticalAlignment
	{
		Top,
		Center,
	}

	public enum LineBreak
	{
		Character,
	}

	public enum TextTrimming
	{
		None,
	}

	public enum ScrollBarVisibility
	{
		ScrollableVisible,
	}

	public struct UIColor
	{
		public float R;
		public float G;
		public float B;
		public float A;

		public UIColor (float r, float g, float b, float a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}
	}

	/// <summary>A font for widgets: the imaging font it stands for (a font file must exist).</summary>
	public class UIFont
	{
		internal readonly Font font;

		public UIFont (string filename, int size, FontStyle style)
		{
			font = new Font (filename, size, style);
		}

		public UIFont (FontAlias alias, int size, FontStyle style)
		{
			font = new Font (alias, size, style);
		}

		/// <summary>Nothing is cached, so there is nothing to clear.</summary>
		public static void ClearCache ()
		{
		}
	}

	public class TextShadowSettings
	{
		public UIColor Color { get; set; }
		public float HorizontalOffset { get; set; }
		public float VerticalOffset { get; set; }
	}

	public class TouchEventArgs : EventArgs
	{
		internal TouchEventArgs ()
		{
		}
	}

	/// <summary>An image for an ImageBox: the texture it shows.</summary>
	public class ImageAsset : IDisposable
	{
		internal readonly Texture2D Texture;
		readonly bool ownsTexture;

		public ImageAsset (Texture2D texture, bool ownsTexture)
		{
			Texture = texture;
			this.ownsTexture = ownsTexture;
		}

		/// <summary>Nothing is cached, so there is nothing to unload.</summary>
		public void UnloadFromCache ()
		{
		}

		public void Dispose ()
		{
			if (ownsTexture && Texture != null)
				Texture.Dispose ();
		}
	}
}
