namespace VelbeNix
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Xml;
	using Sce.PlayStation.Core.Environment;
	
	/*!
	* @discussion	Fundamental enum for UserDefault.
	*
	*/
	public static class UserDefault
	{
		/*
		 * File Access Settings
		 * */
		
		public enum ADDR_OFFSET
		{
			//Marathon Mode
			MARATHON_SCORE = 1,
			/// <summary>
			/// Older save layout, which TransitionData reads.
			/// </summary>
			MARATHON_CLUSTER = 5,
			MARATHON_SESSION = 9,
			MARATHON_LEVEL = 13,
			
			//Puzzles Mode
			PUZZLE_LVL1_MOVES = 17,
			PUZZLE_LVL2_MOVES = 21,
			PUZZLE_LVL3_MOVES = 25,
			PUZZLE_LVL4_MOVES = 29,
			PUZZLE_LVL5_MOVES = 33,
			PUZZLE_LVL6_MOVES = 37,
			PUZZLE_LVL7_MOVES = 41,
			PUZZLE_LVL8_MOVES = 45,
			PUZZLE_LVL9_MOVES = 49,
			PUZZLE_LVL10_MOVES = 53,
			PUZZLE_LVL11_MOVES = 57,
			
			//Challenge Mode
			CHALLENGE_SCORE_LVL1 = 61,
			CHALLENGE_SCORE_LVL2 = 65,
			CHALLENGE_SCORE_LVL3 = 69,
			CHALLENGE_SCORE_LVL4 = 73,
			CHALLENGE_SCORE_LVL5 = 77,
			CHALLENGE_SCORE_LVL6 = 81,
			CHALLENGE_SCORE_LVL7 = 85,
			CHALLENGE_SCORE_LVL8 = 89,
			CHALLENGE_SCORE_LVL9 = 93,
			CHALLENGE_SCORE_LVL10 = 97,
			CHALLENGE_SCORE_LVL11 = 101,
			CHALLENGE_SCORE_LVL12 = 105,
			
			//Globals
			EFFECT_GLOBAL = 109,
			BGM_GLOBAL = 113,
			OTHER = 117,
			
			//NEW PUZZLE ENTRIES
			PUZZLE_LVL1_BLOCKSLEFT = 121,
			PUZZLE_LVL2_BLOCKSLEFT = 125,
			PUZZLE_LVL3_BLOCKSLEFT = 129,
			PUZZLE_LVL4_BLOCKSLEFT = 133,
			PUZZLE_LVL5_BLOCKSLEFT = 137,
			PUZZLE_LVL6_BLOCKSLEFT = 141,
			PUZZLE_LVL7_BLOCKSLEFT = 145,
			PUZZLE_LVL8_BLOCKSLEFT = 149,
			PUZZLE_LVL9_BLOCKSLEFT = 153,
			PUZZLE_LVL1_COMPLETE = 157,
			PUZZLE_LVL2_COMPLETE = 159,
			PUZZLE_LVL3_COMPLETE = 161,
			PUZZLE_LVL4_COMPLETE = 163,
			PUZZLE_LVL5_COMPLETE = 165,
			PUZZLE_LVL6_COMPLETE = 167,
			PUZZLE_LVL7_COMPLETE = 169,
			PUZZLE_LVL8_COMPLETE = 171,
			PUZZLE_LVL9_COMPLETE = 173,
			PUZZLE_LVL10_COMPLETE = 175,
			PUZZLE_LVL11_COMPLETE = 177,
			
			CURRENT_BGM = 181,
		}
		
		/// <summary>
		/// Whole save image of 4096 bytes, indexed by the byte offsets below. Every getter and
		/// setter works on this array, and only Flush writes it out.
		/// </summary>
		static byte[] persistentMemoryData = null;
		public static string FILELOCATION = "/Documents/ScoreStore.xml";
		/// <summary>
		/// TransitionData writes this as a float at offset VERSION, which fills bytes 1 to 4.
		/// </summary>
		static float UDVersion = 1.0f;
		
		public static List<ScoreItem> MarathonLocalScores = new List<ScoreItem>();
			
		public static int VERSION = 1;
		public static int MARATHON_HIGH_SCORE = 5;
		public static int MARATHON_HIGH_CLUSTER = 9;
		public static int MARATHON_HIGH_TIME = 13;
		public static int MARATHON_HIGH_LEVEL = 17;
		
		/// <summary>
		/// Ten 4-byte scores. Rank r sits at 21 + 4r - 4, so the ranks fill bytes 21 to 60.
		/// </summary>
		public static int MARATHON_LOCAL_SCORES = 21;
		
		/// <summary>
		/// Per-level blocks of 4 bytes, with level n at base + 4n - 4. This gives moves at 65,
		/// blocks at 465, time at 865, complete at 1265 (2 bytes per level), attempts at 1465 and
		/// stars at 1865.
		/// </summary>
		public static int PUZZLE_MOVES = 65;
		public static int PUZZLE_BLOCKS = PUZZLE_MOVES + (400);
		public static int PUZZLE_TIME = PUZZLE_BLOCKS + (400);
		public static int PUZZLE_COMPLETE = PUZZLE_TIME + (400);
		public static int PUZZLE_ATTEMPTS = PUZZLE_COMPLETE + (200);
		
		public static int CHALLENGE_STARS = PUZZLE_ATTEMPTS + (400);
		
		public static int SFX_VOLUME = CHALLENGE_STARS + (400);
		/// <summary>
		/// From SFX_VOLUME at 2265, each key is 4 bytes on:
		/// BGM_VOLUME 2269, BGM_TRACK 2273, and so on up to FIRST_PLAY at 2309.
		/// </summary>
		public static int BGM_VOLUME = SFX_VOLUME + 4;
		public static int BGM_TRACK = BGM_VOLUME + 4;
		public static int PUZZLES_COMPLETE = BGM_TRACK + 4;
		public static int PUZZLES_TIME = PUZZLES_COMPLETE + 4;
		
		public static int MARATHON_PSN_SCORE = PUZZLES_TIME + 4;
		public static int MARATHON_PSN_META = MARATHON_PSN_SCORE + 4;
		public static int PUZZLES_PSN_SCORE = MARATHON_PSN_META + 4;
		public static int PUZZLES_PSN_META = PUZZLES_PSN_SCORE + 4;
		public static int CHALLENGE_PSN_SCORE = PUZZLES_PSN_META + 4;
		public static int CHALLENGE_PSN_META = CHALLENGE_PSN_SCORE + 4;
		public static int FIRST_PLAY = CHALLENGE_PSN_META + 4;
		
		/// <summary>
		/// FIRST_PLAY gets 2 bytes. The name-length counts start at 2311 and take 4 bytes each, so
		/// rank 10 is at 2347.
		/// </summary>
		public static int MARATHON_STRING1_BYTES = FIRST_PLAY + 2;
		public static int MARATHON_STRING2_BYTES = MARATHON_STRING1_BYTES + 4;
		public static int MARATHON_STRING3_BYTES = MARATHON_STRING2_BYTES + 4;
		public static int MARATHON_STRING4_BYTES = MARATHON_STRING3_BYTES + 4;
		public static int MARATHON_STRING5_BYTES = MARATHON_STRING4_BYTES + 4;
		public static int MARATHON_STRING6_BYTES = MARATHON_STRING5_BYTES + 4;
		public static int MARATHON_STRING7_BYTES = MARATHON_STRING6_BYTES + 4;
		public static int MARATHON_STRING8_BYTES = MARATHON_STRING7_BYTES + 4;
		public static int MARATHON_STRING9_BYTES = MARATHON_STRING8_BYTES + 4;
		public static int MARATHON_STRING10_BYTES = MARATHON_STRING9_BYTES + 4;
		
		/// <summary>
		/// Name slots start at 2351 and take 32 bytes each, which is 16 UTF-16 characters. Rank 10
		/// starts at 2639 and OTHER at 2671.
		/// </summary>
		public static int MARATHON_USERNAME1 = MARATHON_STRING10_BYTES + 4;
		public static int MARATHON_USERNAME2 = MARATHON_USERNAME1	 + 32;
		public static int MARATHON_USERNAME3 = MARATHON_USERNAME2 + 32;
		public static int MARATHON_USERNAME4 = MARATHON_USERNAME3 + 32;
		public static int MARATHON_USERNAME5 = MARATHON_USERNAME4 + 32;
		public static int MARATHON_USERNAME6 = MARATHON_USERNAME5 + 32;
		public static int MARATHON_USERNAME7 = MARATHON_USERNAME6 + 32;
		public static int MARATHON_USERNAME8 = MARATHON_USERNAME7 + 32;
		public static int MARATHON_USERNAME9 = MARATHON_USERNAME8 + 32;
		public static int MARATHON_USERNAME10 = MARATHON_USERNAME9 + 32;
		public static int OTHER = MARATHON_USERNAME10 + 32;
		
		public static int MARATHON_LOCAL_LEVELS = OTHER + 38;
		
		/// <summary>
		/// Each flag takes one byte, with VOICES_ENABLED at 2749 and VOICES_MALE at 2751. The whole
		/// layout ends inside the 4096-byte buffer.
		/// </summary>
		public static int VOICES_ENABLED = MARATHON_LOCAL_LEVELS + 40;
		public static int VOICES_MALE = VOICES_ENABLED + 2;
		
		public static void GetVoiceSettings()
		{
			AudioCache.voiceOverOn = false;
			AudioCache.maleVoiceOver = false;
			if(!AudioCache.maleVoiceOver)
				AudioCache.femaleVoiceOver = true;	
		}
		
		public static void SetVoiceSettings()
		{
			// These writes stay in memory until the next Flush.
			SetBoolForKey(VOICES_ENABLED, AudioCache.voiceOverOn);
			SetBoolForKey(VOICES_MALE, AudioCache.maleVoiceOver);
		}
		
		/*!
	 	* @function		GetChallengeStarTotal
		* @discussion	Returns the sum of the number of stars collected in Challenge Mode.
	 	*/
		public static int GetChallengeStarTotal()
		{
			int result = 0;
			// x is 1-based: level 1 reads CHALLENGE_STARS and level 12 reads CHALLENGE_STARS + 44.
			// The level count comes from ChallengeCache.LEVELS.
			for (int x = 1; x <= ChallengeCache.LEVELS.Length; x++)
			{
				result += GetIntegerForKey(CHALLENGE_STARS + (x * 4) - 4);
			}
			return result;
		}
		
		/*!
	 	* @function		GetChallengeStarCount
	 	* @param		level	This will be a valid level index between 1-12.
	 	* @discussion	Returns the number of stars collected in the respective level of Challenge Mode.
	 	*/
		public static int GetChallengeStarCount(int level)
		{
			return GetIntegerForKey(CHALLENGE_STARS + (level * 4) - 4);
		}

		/*!
		 * @function		UpdateChallengePsnScore
		 * @param		score	The new high score to store
		 * @discussion	Updates the High Score value for this user on PSN.
		 */
		public static void UpdateChallengePsnScore(int score)
		{
			SetIntegerForKey(CHALLENGE_PSN_SCORE, score);
		}
		
		/*!
		 * @function		GetChallengePsnScore
		 * @discussion	Returns the High Score for this user on PSN in Challenge Mode.
		 * @discussion	Currently only returns the local High Score.
		 */
		public static int GetChallengePsnScore()
		{
			return GetIntegerForKey(CHALLENGE_PSN_SCORE);
		}
		
		/*!
		 * @function		UpdateMarathonPsnScore
		 * @param		score	The new high score to store
	 	 * @discussion	Updates the High Score value for this user on PSN.
		 */
		public static void UpdateMarathonPsnScore(int score)
		{
			SetIntegerForKey(MARATHON_PSN_SCORE, score);
		}
		
		/*!
		 * @function		GetMarathonPsnScore
		 * @discussion	Returns the High Score for this user on PSN in Marathon Mode.
		 * @discussion	Currently only returns the local High Score.
		 */
		public static int GetMarathonPsnScore()
		{
			return GetIntegerForKey(MARATHON_PSN_SCORE);
		}		
		
		/*!
	 	* @function		GetMarathonLocalScores
		* @discussion	Fill in values and sort.
	 	*/
		public static void GetMarathonLocalScores()
		{
			// Refills MarathonLocalScores with the ten stored ranks. An empty slot gives score 0,
			// level 0 and an empty name.
			MarathonLocalScores.Clear();
			for (int i = 1; i <= 10; i++)
			{
				int s = GetIntegerForKey(MARATHON_LOCAL_SCORES + (i * 4) - 4);
				int l = GetIntegerForKey(MARATHON_LOCAL_LEVELS + (i * 4) - 4);
				// Names are looked up by rank, not by byte offset.
				string u = GetStringForKey(i);
				MarathonLocalScores.Add(new ScoreItem()
				{
					Score = s,
					UserName = u,
					Level = l
				});
				MarathonLocalScores.Sort();
			}
		}
		
		/*!
	 	* @function		UpdateMarathonLocalScore
	 	* @param		username	The username to store
	 	* @param		score		The score to store
	 		 * @discussion	Updates the local scores for Marathon Mode.
	 	*/
		public static void UpdateMarathonLocalScore(string username, int score, int level)
		{
			int topten = 0;
			
			MarathonLocalScores.Add(new ScoreItem()
			{
				UserName = username,
				Score = score,
				Level = level
			});
			// Ranks are written in the order Sort leaves the list, which comes from ScoreItem's
			// own comparison.
			MarathonLocalScores.Sort();
			
			foreach (ScoreItem ranked in MarathonLocalScores)
			{
				if (topten < 10)
				{
					topten++;
					// topten is incremented first, so the first list entry becomes rank 1 at byte
					// 21.
					int scoreKey = MARATHON_LOCAL_SCORES + (topten * 4) - 4;
					int levelKey = MARATHON_LOCAL_LEVELS + (topten * 4) - 4;
					SetIntegerForKey(scoreKey, ranked.Score);
					SetIntegerForKey(levelKey, ranked.Level);
					SetStringForKey(ranked.UserName, topten);
				}
			}
			
			// Flushes here so a new table entry reaches storage straight away.
			Flush();
		}
		
		/*!
	 	* @function		DisplayMarathonLocalScores
		* @discussion	Spew out Marathon Stats to Console
	 	*/
		public static void DisplayMarathonLocalScores()
		{
			int topten = 0;
			
			foreach (ScoreItem ranked in MarathonLocalScores)
			{
				if (topten < 10)
				{
					topten++;
					Console.WriteLine("LIST! Username: " + ranked.UserName + " Score: " + ranked.Score);
				}
			}
		}
		
		/*!
		 * @function		UpdatePuzzlePsnScore
		 * @param		levelsCompleted	The number of levels completed to store
	 	 * @discussion	Updates the Puzzles Mode value for this user on PSN.
		 */
		public static void UpdatePuzzlePsnScore(int levelsCompleted)
		{
			SetIntegerForKey(PUZZLES_PSN_SCORE, levelsCompleted);
		}
		
		/*!
		 * @function		GetPuzzlePsnScore
		 * @discussion	Returns the stored Puzzles Mode value for this user on PSN.
		 */
		public static int GetPuzzlePsnScore()
		{
			return GetIntegerForKey(PUZZLES_PSN_SCORE);
		}
		
		/*!
	 	* @function		UpdatePuzzleAttempts
	 	* @param		level	This will be a valid level index between 1-12.
		* @discussion	Increases the attempt count for the respective level in Puzzles Mode.
	 	*/
		public static void UpdatePuzzleAttempts(int level)
		{
			int k = PUZZLE_ATTEMPTS + (level * 4) - 4;
			int attempts = GetIntegerForKey(k);
			SetIntegerForKey(k, attempts + 1);
		}

		/*!
	 	* @function		UpdatePuzzleTime
	 	* @param		level	This will be a valid level index between 1-12.
		* @param		time	The total current time taken to complete the respective level in Puzzles Mode.
		* @discussion	Increases the time taken for the respective level in Puzzles Mode.
	 	*/
		public static void UpdatePuzzleTime(int level, float time)
		{
			int k = PUZZLE_TIME + (level * 4) - 4;
			float t = GetFloatForKey(k);
			SetFloatForKey(k, t + time);
		}
		
		public static void UpdatePuzzleStats(int level, int moves, int blocks, float time)
		{
			
			// Stats change only while the level is unsolved. PUZZLES_COMPLETE therefore rises at
			// most once per level, and later replays change nothing.
			if (!GetPuzzleComplete(level))
			{
				UpdatePuzzleTime(level, time);
				// Attempts must be counted before the check below. A count of 1 then marks the
				// first attempt, whose result is stored over the zeroed slots.
				UpdatePuzzleAttempts(level);
				int blocksKey = PUZZLE_BLOCKS + (level * 4) - 4;
				int movesKey = PUZZLE_MOVES + (level * 4) - 4;
				int currentBt = GetIntegerForKey(blocksKey);
				int currentMv = GetIntegerForKey(movesKey);
				
				if (GetPuzzleAttempts(level) == 1)
				{
					SetIntegerForKey(blocksKey, blocks);
					SetIntegerForKey(movesKey, moves);
				} 
				else if (blocks < currentBt)
				{
					// The best result is the fewest blocks left. Moves decide only when the block
					// counts are equal.
					SetIntegerForKey(blocksKey, blocks);
					SetIntegerForKey(movesKey, moves);
				}
				else if (blocks == currentBt)
				{
					if (moves < currentMv)
					{
						SetIntegerForKey(blocksKey, blocks);
						SetIntegerForKey(movesKey, moves);
					}
				}
				int target = PuzzleCache.GetPuzzleLevelTarget(level);
				// A level is solved when the board is cleared within its move target, e.g. 0
				// blocks in 8 moves against a target of 10.
				if (moves <= target && blocks == 0)
				{
					//If the level is solved
					int key = PUZZLE_COMPLETE + (level * 2) - 2;
					SetBoolForKey(key, true);
					key = PUZZLES_COMPLETE;
					int puzzlesComplete = GetIntegerForKey(key);
					SetIntegerForKey(key, puzzlesComplete + 1);
					key = PUZZLES_TIME;
					// PUZZLES_TIME gains only the solving attempt's time. The level's own
					// PUZZLE_TIME already holds the sum of every attempt.
					float solved_time = GetFloatForKey(key);
					SetFloatForKey(key, solved_time + time);
				}
			}
			
			Flush();
		}
		
		/*!
	 	* @function		GetPuzzlesCompleted
	 	* @return		int		Returns the number of Puzzles solved by the user.
		* @discussion	Puzzles in this case refers to all the number of levels in 'Puzzles' Mode that a player has completed
		* this points towards the Trophies for Puzzles.
	 	*/
		public static int GetPuzzlesCompleted()
		{
			return GetIntegerForKey(PUZZLES_COMPLETE);
		}
		
		/*!
	 	* @function		GetPuzzlesTime
	 	* @return		float	Returns the total time taken to solve all the puzzles.
		* @discussion	This calculates the total time taken to complete all 11 which can be used in awarding
		* the platnium trophy for just speed.
	 	*/
		public static float GetPuzzlesTime()
		{
			return GetFloatForKey(PUZZLES_TIME);
		}
		
		/*!
	 	* @function		GetBlocksRemaining
	 	* @brief		Returns the number of blocks remaining on the last attempt for this level.
		* @param		level	This will be a valid level index between 1-12.
		* @return		int		Returns the number of blocks remaining on the board for the current level.
		* @discussion	Returns the logged blocksRemaining stat for a level in puzzles mode,
		* this is the blocks remaining on the board at the end of a failed attempt.
	 	*/
		public static int GetBlocksRemaining(int level)
		{
			int k = PUZZLE_BLOCKS + (level * 4) - 4;
			return GetIntegerForKey(k);
		}
		
		/*!
	 	* @function		GetPuzzleMoves
	 	* @brief		Returns the number of moves taken to complete the respective level in Puzzles Mode.
		* @param		level	This will be a valid level index between 1-12.
		* @return		int		The number of moves taken to complete the respective level in Puzzles Mode.
	 	*/
		public static int GetPuzzleMoves(int level)
		{
			int k = PUZZLE_MOVES + (level * 4) - 4;
			return GetIntegerForKey(k);
		}
		
		/*!
	 	* @function		GetPuzzleAttempts
	 	* @brief		Returns the number of attempts taken for a level before completion.
		* @param		level	This will be a valid level index between 1-12.
		* @return		int		The number of attempts taken to complete the respective level in Puzzles Mode.
	 	*/
		public static int GetPuzzleAttempts(int level)
		{
			int k = PUZZLE_ATTEMPTS + (level * 4) - 4;
			return GetIntegerForKey(k);
		}
		
		/*!
	 	* @function		GetPuzzleTime
	 	* @brief		Returns the elapsed time taken for the respective level.
		* @param		level	This will be a valid level index between 1-12.
		* @return		float	The elapsed time taken for the respective level in Puzzles Mode.
	 	*/
		public static float GetPuzzleTime(int level)
		{
			int k = PUZZLE_TIME + (level * 4) - 4;
			return GetFloatForKey(k);
		}
		/*!
	 	* @function		GetPuzzleComplete
	 	* @brief		Returns whether the respective level was completed.
		* @param		level	This will be a valid level index between 1-12.
		* @return		bool	Whether the level was completed.
	 	*/
		public static bool GetPuzzleComplete(int level)
		{
			// Complete flags sit 2 bytes apart but use one byte each: level 1 is at 1265 and level
			// 11 at 1285.
			int k = PUZZLE_COMPLETE + (level * 2) - 2;
			return GetBoolForKey(k);
		}
		
		public static string GetStringForKey(int rank)
		{
			int nameOffset = GetLocalStringOffset(rank);
			int lengthOffset = GetLocalByteOffset(rank);

			byte[] size = new byte[4];
			for (int i = 0; i < 4; i++)
				size[i] = persistentMemoryData[lengthOffset + i];
			int charCount = BitConverter.ToInt32(size, 0);
			// The length slot holds a character count. The name takes twice that many bytes, since
			// Encoding.Unicode uses 2 bytes per char. A count of 0 returns an empty string.
			int needbytes = charCount * 2;
			byte[] userbytes = new byte[needbytes];
			for (int i = 0; i < needbytes; i++)
				userbytes[i] = persistentMemoryData[nameOffset + i];
			
			string retrieved = "";
			
			if (charCount != 0)
				retrieved = Encoding.Unicode.GetString(userbytes);		
			
			return retrieved;
		}
		
		/// <summary>
		/// The overload with the string first takes a rank from 1 to 10. The one with the int first
		/// takes a raw byte offset.
		/// </summary>
		public static void SetStringForKey(string val, int rank)
		{
			int nameOffset = GetLocalStringOffset(rank);
			int lengthOffset = GetLocalByteOffset(rank);
			// Stores val.Length, a character count, which GetStringForKey doubles back into bytes.
			// The encoded name is cut to the 32-byte slot, 16 characters.
			if (val.Length > 16)
				val = val.Substring(0, 16);
			int charCount = val.Length;
			
			byte[] bytes = Encoding.Unicode.GetBytes(val);
			
			for (int i = 0; i < bytes.Length; i++)
				persistentMemoryData[nameOffset + i] = bytes[i];
			
			byte[] size = BitConverter.GetBytes(charCount);
			
			 for (int i = 0; i < size.Length; i++)
				persistentMemoryData[lengthOffset + i] = size[i];

		}
		
		private static int GetLocalStringOffset(int rank)
		{
			switch (rank)
			{
			case 1:
				return MARATHON_USERNAME1;
			case 2:
				return MARATHON_USERNAME2;
			case 3:
				return MARATHON_USERNAME3;
			case 4:
				return MARATHON_USERNAME4;
			case 5:
				return MARATHON_USERNAME5;
			case 6:
				return MARATHON_USERNAME6;
			case 7:
				return MARATHON_USERNAME7;
			case 8:
				return MARATHON_USERNAME8;
			case 9:
				return MARATHON_USERNAME9;
			case 10:
				return MARATHON_USERNAME10;
			default:
				// Ranks outside 1 to 10 share one spare slot, with the length at OTHER and the
				// text from OTHER + 4.
				return OTHER + 4;
			}
		}
		
		private static int GetLocalByteOffset(int rank)
		{
			switch (rank)
			{
			case 1:
				return MARATHON_STRING1_BYTES;
			case 2:
				return MARATHON_STRING2_BYTES;
			case 3:
				return MARATHON_STRING3_BYTES;
			case 4:
				return MARATHON_STRING4_BYTES;
			case 5:
				return MARATHON_STRING5_BYTES;
			case 6:
				return MARATHON_STRING6_BYTES;
			case 7:
				return MARATHON_STRING7_BYTES;
			case 8:
				return MARATHON_STRING8_BYTES;
			case 9:
				return MARATHON_STRING9_BYTES;
			case 10:
				return MARATHON_STRING10_BYTES;
			default:
				return OTHER; 
			}
		}
		
		/*
		 * File Access Functions
		 */
		
		public static void init()
		{
			
			// Migration runs first and fills persistentMemoryData itself. The null check below
			// then keeps the migrated image instead of reading storage.
			CheckVersion();

			if (persistentMemoryData == null)
			{
				persistentMemoryData = new byte[4096];
				CIFileIO.ReadFromData(ref persistentMemoryData);
			}
		}
		
		public static void SetIntegerForKey(int offset, int val)
		{
			// Any get or set loads the save on first use.
			if (persistentMemoryData == null)
				init();
			
			byte[] bytes = BitConverter.GetBytes(val);
			
			for (int i = 0; i < bytes.Length; i++)
				persistentMemoryData[offset + i] = bytes[i];
		}
		
		public static void SetFloatForKey(int offset, float val)
		{
			if (persistentMemoryData == null)
				init();
			
			// Floats are kept to one decimal place, so 12.34 is stored as 12.3. Every accumulated
			// time is rounded again on each write.
			val = (float)Math.Round(val, 1);
			
			byte[] bytes = BitConverter.GetBytes(val);
			
			for (int i = 0; i < bytes.Length; i++)
				persistentMemoryData[offset + i] = bytes[i];
		}
		
		public static void SetStringForKey(int offset, string val)
		{
			if (persistentMemoryData == null)
				init();
			
			byte[] bytes = Encoding.Unicode.GetBytes(val);
			
			for (int i = 0; i < bytes.Length; i++)
				persistentMemoryData[offset + i] = bytes[i];
		}
		
		public static void SetBoolForKey(int offset, bool val)
		{
			if (persistentMemoryData == null)
				init();
			
			int boolint;
			
			if (val)
				boolint = 1;
			else
				boolint = 0;
			
			// One byte: 1 for true, 0 for false.
			persistentMemoryData[offset] = (byte)boolint;
		}
		
		public static int GetIntegerForKey(int offset)
		{
			if (persistentMemoryData == null)
				init();
			
			byte[] bytes = new byte[4];
			
			for (int i = 0; i < 4; i++)
				bytes[i] = persistentMemoryData[offset + i];
			
			return BitConverter.ToInt32(bytes, 0);
		}
		public static float GetFloatForKey(int offset)
		{
			if (persistentMemoryData == null)
				init();
			
			byte[] bytes = new byte[4];
			
			for (int i = 0; i < 4; i++)
				bytes[i] = persistentMemoryData[offset + i];
			
			return BitConverter.ToSingle(bytes, 0);
		}
		
		public static bool GetBoolForKey(int offset)
		{
			if (persistentMemoryData == null)
				init();
			
			// Only a byte of exactly 1 counts as true.
			if (persistentMemoryData[offset] == 1)
				return true;
			else
				return false;
		}
		
		public static void Flush()
		{
			// Setters change only memory, and nothing persists until this runs.
			CIFileIO.WriteToData(persistentMemoryData);
		}
		
		public static void CheckVersion()
		{	
			// The XML file marks an old save. TransitionData deletes it, so migration runs only
			// once.
			if (File.Exists(FILELOCATION))
				TransitionData();	
		}
		
		public static void TransitionData()
		{
			List<ScoreItem> MarathonLocalScoresTransition = new List<ScoreItem>();
			persistentMemoryData = new byte[4096];
			// After this the buffer is non-null. The setters below therefore never call init, so
			// they never re-enter this migration.
			persistentMemoryData = PersistentMemory.Read();
			
			//Transfer all non-XML related (non-AlterStats related) data
			int _MARATHON_HIGH_SCORE = GetIntegerForKey((int)ADDR_OFFSET.MARATHON_SCORE);
			int _MARATHON_HIGH_CLUSTER = GetIntegerForKey((int)ADDR_OFFSET.MARATHON_CLUSTER);
			float _MARATHON_HIGH_TIME = GetFloatForKey((int)ADDR_OFFSET.MARATHON_SESSION);
			int _MARATHON_HIGH_LEVEL = GetIntegerForKey((int)ADDR_OFFSET.MARATHON_LEVEL);
			
			// Old CURRENT_BGM becomes BGM_TRACK.
			int _MusicSound = GetIntegerForKey((int)ADDR_OFFSET.CURRENT_BGM);
			
			int[] _Challenge_stars = new int[12]; //Challenge Mode
			for (int i = 0; i < 12; i++)
			{
				_Challenge_stars[i] = GetIntegerForKey((int)ADDR_OFFSET.CHALLENGE_SCORE_LVL1 + (i * 4));
			}
			
			//Clear out all contents and prepare for rewrite
			Array.Clear(persistentMemoryData, 0, persistentMemoryData.Length);
			
			//Rewrite all data taken from the old save file to the new schema
			for (int i = 0; i < 12; i++)
			{
				// Stars move from old CHALLENGE_SCORE_LVL1 + 4i to CHALLENGE_STARS + 4i.
				SetIntegerForKey(CHALLENGE_STARS + (i * 4), _Challenge_stars[i]);
			}
			
			//READ IN Scores from XML for transfer
			XmlDocument doc = new XmlDocument();
			doc.Load(FILELOCATION);
			XmlNodeList nodes = doc.SelectNodes("/ScoreStore/Marathon/MarathonScore");
			
			foreach (XmlNode node in nodes)
			{
				// Every MarathonScore node needs both Score and Username attributes. GetNamedItem
				// returns null for a missing one, and .Value then throws.
				int score = Convert.ToInt32(node.Attributes.GetNamedItem("Score").Value);
				string username = node.Attributes.GetNamedItem("Username").Value;
				MarathonLocalScoresTransition.Add(new ScoreItem()
				{
					Score = score,
					UserName = username,
				});
				MarathonLocalScoresTransition.Sort();
			}
			
			SetIntegerForKey(MARATHON_HIGH_SCORE, _MARATHON_HIGH_SCORE);
			SetIntegerForKey(MARATHON_HIGH_CLUSTER, _MARATHON_HIGH_CLUSTER);
			SetFloatForKey(MARATHON_HIGH_TIME, _MARATHON_HIGH_TIME);
			SetIntegerForKey(MARATHON_HIGH_LEVEL, _MARATHON_HIGH_LEVEL);
			SetIntegerForKey(BGM_TRACK, _MusicSound);
			
			int topten = 0;
			
			//TRANSFER THE SCORES INTO NEW FORMAT
			foreach (ScoreItem ranked in MarathonLocalScoresTransition)
			{
				if (topten < 10)
				{
					topten++;
					// Level slots are not written here, so they stay zero from the clear.
					int scoreKey = MARATHON_LOCAL_SCORES + (topten * 4) - 4; 
					SetIntegerForKey(scoreKey, ranked.Score);
					SetStringForKey(ranked.UserName, topten);
					Flush();
				}
			}
			
			Flush();
			//Delete the XML
			File.Delete(FILELOCATION);
			
			//Mark version number
			SetFloatForKey(VERSION, UDVersion);
		}
	}
}
