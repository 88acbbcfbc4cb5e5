// Stand-in for Sce.PlayStation.Core.Input: the touch panel. The device stand-in (StandIn.Device) puts the current
// touch in with SetData; X and Y are normalized screen positions from -0.5 (left, top) to 0.5 (right, bottom).
using System.Collections.Generic;

namespace Sce.PlayStation.Core.Input
{
	public enum TouchStatus
	{
		None,
		Down,
		Up,
		Move,
	}

	public struct TouchData
	{
		public int ID;
		public TouchStatus Status;
		public float X;
		public float Y;
	}

	public static class Touch
	{
		static List<TouchData> current = new List<TouchData> ();

		public static List<TouchData> GetData (int deviceIndex)
		{
			return new List<TouchData> (current);
		}

		/// <summary>Stand-in only: the touches of the current frame.</summary>
		public static void SetData (List<TouchData> touches)
		{
			current = new List<TouchData> (touches);
		}
	}
}
