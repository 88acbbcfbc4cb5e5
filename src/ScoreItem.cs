using System;

namespace VelbeNix
{
	/// <summary>
	/// One row of the local marathon table. Sorting a list of them puts the best score first, so
	/// the list order is the rank order UserDefault stores.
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

		public int CompareTo (ScoreItem other)
		{
			return other.Score.CompareTo (Score);
		}
	}
}
