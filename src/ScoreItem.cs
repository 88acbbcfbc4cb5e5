using System;

namespace VelbeNix
{
	/// <summary>
	/// One row of the local marathon table. Sorting a list of them puts the best score first and
	/// empty slots last, so the list order is the rank order UserDefault stores.
	/// </summary>
	public class ScoreItem : IComparable<ScoreItem>
	{
		public string UserName { get; set; }
		public int Score { get; set; }
		public int Level { get; set; }

		public ScoreItem ()
		{
			UserName = "";
		}

		/// <summary>
		/// Higher scores first; on equal scores a named entry comes before an empty slot.
		/// </summary>
		public int CompareTo (ScoreItem other)
		{
			if (other.Score != Score)
			{
				return other.Score.CompareTo (Score);
			}
			return (UserName == "").CompareTo (other.UserName == "");
		}
	}
}
