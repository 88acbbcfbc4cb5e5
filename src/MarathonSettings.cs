using Sce.PlayStation.Core;
namespace VelbeNix
{
	/*!
	* @class		MarathonSettings
	* @discussion	Static Values for Marathon Settings. Used in Marathon and Puzzle to make
	* the gameplay of the two modes consistent with one another.
	*/
	public static class MarathonSettings
	{
		/// <summary>
		/// Going from 2.0 s down to the 0.5 s floor in 0.1 s steps takes 15 steps.
		/// </summary>
		public static readonly float DROP_INTERVAL_START = 2.0f; // 2 seconds between drops
		public static readonly float DROP_INTERVAL_INCREMENT = 0.1f; // 0.1 seconds
		public static readonly float DROP_INTERVAL_MINIMUM = 0.5f; // 0.5 seconds
		public static readonly float MARATHON_MULTIPLIER_INTERVAL = 2.0f;
		public static readonly int BLOCKS_TO_NEXT_START = 50;
		public static readonly int BLOCKS_TO_NEXT_INCREMENT = 25;
		public static readonly int POWERUP_MIN_CLUSTER = 5;
		public static readonly int POWERUP_DROP_LEVEL = 3;
		public static readonly int BLOCK_VALUE = 100;
	}
}
