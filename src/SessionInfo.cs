/*
 * Tracks one game session's score, cluster records and combo multiplier, with StatCache holding
 * shared score limits.
 */
namespace VelbeNix
{
	public class StatCache
	{	
		public StatCache()
		{
		
		}
		
		public static int MaxScore = 1000000000;
		
		public static int HighScore = 1000000000;
	}
	
	public class SessionInfo
	{
		public int CurrentScore = 0;
		private int CurrentMultiplier = 1;
		
		private int MaxMultiplier = 1;
		private int MaxCluster = 0;
		
		private int NumClusters = 0;
		
		private double GameTime = 0;
		private double StartTime = 0;
		
		public SessionInfo()
		{
			
		}
		
		public void OnGameStart()
		{
			
		}
		
		public void OnGamePause()
		{
		
		}
		
		public void OnGameEnd()
		{
		
		}
		
        // Called when a new cluster is added and records the maximum cluster size.
		public bool AddCluster(int length)
		{
			// Every cluster is counted, but only a strictly larger length is a record: lengths 3,
			// 5, 5 return true, true, false.
			NumClusters++;
			if(length > MaxCluster)
			{
				MaxCluster = length;
				// New Cluster Record
				return true;
			}
			return false;
		}

		public bool AddToScore(int points)
		{
			CurrentScore += points;
			
			// Returns true on every call while the score stays above the high score, not only when
			// it first passes it.
			if(CurrentScore > StatCache.HighScore)
				return true;
			
			return false;
		}

		public bool IncreaseMultiplier(){
			CurrentMultiplier++;
			if(CurrentMultiplier > MaxMultiplier){
				MaxMultiplier = CurrentMultiplier;
				return true;
			}
			return false;
		}
		
		public void ResetMultiplier()
		{
			// The peak is kept, so after a reset the climb reports a record only once it passes
			// the old peak.
			CurrentMultiplier = 1;
		}
		
		public int GetMultiplier()
		{
			return CurrentMultiplier;
		}
	}
}
