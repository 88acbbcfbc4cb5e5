using Sce.PlayStation.HighLevel.GameEngine2D;

namespace VelbeNix
{
	public class CITweetAndScore : Node
	{
		public bool IsSumbissionInProcess ()
		{
			return false;
		}

		public void PostOfflineScore (GameType type, int score, int level)
		{
		}

		public void SubmitTweet (GameType type, int level, int value)
		{
		}
	}
}
