/*
 * Central static audio store for the game. init reads the saved volume settings and fills the
 * file-name tables; until it runs, those arrays hold null and the random-play helpers have nothing
 * to play. Effects load lazily by file name into two dictionaries that pair each Sound with its
 * SoundPlayer. Background tracks load into BgmFiles and play through one shared BgmPlayer. A track
 * is treated as eight equal parts, and SetBgmIntensity moves the loop window to a later pair of
 * parts. All state is static, so every scene shares the same player, volumes and caches.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using System;
using System.Collections.Generic;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.Core.Audio;

namespace VelbeNix
{
	public static class AudioCache
	{
		public enum SoundType
		{
			Effect,
			Background
		}

		/// <summary>
		/// LoadEffect joins this prefix directly to a file name, so it must end with a slash;
		/// LoadBgm does the same with the background path below.
		/// </summary>
		public static string EFFECT_FILE_PATH = "/Application/Resources/Audio/Effects/";

		public static string BACKGROUND_FILE_PATH = "/Application/Resources/Audio/Background/";

		/// <summary>
		/// Offset, in the same units as BgmPlayer.Duration, at which looping begins; SetLoop and
		/// SetBgmIntensity both add it to their loop starts.
		/// </summary>
		private static double loopStart = 0.0512;

		/// <summary>
		/// Amount trimmed from the end of the track for the full-track loop; at 0, SetLoop loops
		/// right up to Duration.
		/// </summary>
		private static double loopEnd = 0;
		
		public static string currentBgmName;

		/// <summary>
		/// Volume given to each newly created effect player in LoadEffect; init loads it from
		/// settings and the all-effects SetEffectVolume updates it.
		/// </summary>
		public static float sfxVolume = 0f;

		/// <summary>
		/// Stored background level; PlayBgm uses it only when no player exists yet, and
		/// SetFadeVolume leaves it untouched.
		/// </summary>
		public static float bgmVolume = 0f;

		/// <summary>
		/// Voice-overs play only when this is true; if both gender flags are set, the male branch
		/// wins.
		/// </summary>
		public static bool voiceOverOn = false;
		public static bool maleVoiceOver = true;
		public static bool femaleVoiceOver = false;

		/// <summary>
		/// The single background player; PlayBgm disposes it and replaces it, so any reference held
		/// elsewhere goes stale after a track change.
		/// </summary>
		public static BgmPlayer _bgmPlayer;

		/// <summary>
		/// Maps track name to soundtrack number; GetTrackName uses it in reverse.
		/// </summary>
		private static Dictionary<string, int> _backgroundMusic = new Dictionary<string, int>();

		/// <summary>
		/// Decoded sounds keyed by file name; each entry has a player under the same key in
		/// _soundEffects, and RemoveEffect disposes both.
		/// </summary>
		private static Dictionary<string, Sound> _sounds = new Dictionary<string, Sound>();

		//HIGH-LEVEL SoundPlayer Dictionary 
		private static Dictionary<string, SoundPlayer> _soundEffects = new Dictionary<string, SoundPlayer>();

		/// <summary>
		/// Four slots; soundtrack 0 fills slots 0 to 2, and every other track fills only slot 0.
		/// </summary>
		public static Bgm[] BgmFiles = new Bgm[4];

		public static string[] HitFiles = new string[5];

		public static string[] MeltFiles = new string[5];

		public static string[] MVOFiles = new string[4];

		public static string[] FVOFiles = new string[4];

		public static string[] SlideFiles = new string[5];

		public static int currentBgm;

		/// <summary>
		/// Last requested intensity, kept even with no player so that GetNextTrack can reapply it
		/// to the next track.
		/// </summary>
		public static int currentIntensity;

		/// <summary>
		/// Calling this twice throws, because Dictionary.Add rejects the track names already added
		/// by the first call.
		/// </summary>
		public static void init ()
		{
			//Setup Settings
			sfxVolume = UserDefault.GetFloatForKey (UserDefault.SFX_VOLUME);
			bgmVolume = UserDefault.GetFloatForKey (UserDefault.BGM_VOLUME);
			
			//Setup Track Names
			_backgroundMusic.Add("Ice Dream", 1);
			_backgroundMusic.Add("Effervescent", 2);
			_backgroundMusic.Add("Crystal Rush", 3);
			_backgroundMusic.Add("Abyss", 4);
			_backgroundMusic.Add("VelbeNix", 5);
			_backgroundMusic.Add("Deep Space", 6);
			_backgroundMusic.Add("Awake", 7);
			_backgroundMusic.Add("Tundra", 8);
			_backgroundMusic.Add("Journey", 9);
			
			//Init MeltFiles
			MeltFiles [0] = "gem-melt-1.wav";
			MeltFiles [1] = "gem-melt-2.wav";
			MeltFiles [2] = "gem-melt-3.wav";
			MeltFiles [3] = "gem-melt-4.wav";
			MeltFiles [4] = "gem-melt-5.wav";
			
			//Init Hitfiles
			HitFiles [0] = "cube-hit1.wav";
			HitFiles [1] = "cube-hit2.wav";
			HitFiles [2] = "cube-hit3.wav";
			HitFiles [3] = "cube-hit4.wav";
			HitFiles [4] = "cube-hit5.wav";
			
			//Init MVOFiles
			MVOFiles [0] = "vox_great.wav";
			MVOFiles [1] = "vox_brilliant.wav";
			MVOFiles [2] = "vox_excellent.wav";
			MVOFiles [3] = "vox_fantastic.wav";
			
			//Init FVOFiles
			FVOFiles [0] = "vox_great_female.wav";
			FVOFiles [1] = "vox_brilliant_female.wav";
			FVOFiles [2] = "vox_excellent_female.wav";
			FVOFiles [3] = "vox_fantastic_female.wav";
			
			//Init SlideFiles
			SlideFiles[0] = "cube-slidedown-1.wav";
			SlideFiles[1] = "cube-slidedown-2.wav";
			SlideFiles[2] = "cube-slidedown-3.wav";
			SlideFiles[3] = "cube-slidedown-4.wav";
			SlideFiles[4] = "cube-slidedown-5.wav";
		}

		/// <summary>
		/// Does nothing when there is no player or it is already paused.
		/// </summary>
		public static void PauseBgm ()
		{
			if (_bgmPlayer != null && _bgmPlayer.Status != BgmStatus.Paused) {
				_bgmPlayer.Pause ();
			}
		}

		/// <summary>
		/// A paused player resumes where it was; a stopped one is started with Play; any other
		/// status is left as is.
		/// </summary>
		public static void ResumeBgm ()
		{
			if (_bgmPlayer == null) {
				return;
			}
			if (_bgmPlayer.Status == BgmStatus.Paused) {
				_bgmPlayer.Resume ();
			} else if (_bgmPlayer.Status == BgmStatus.Stopped) {
				_bgmPlayer.Play ();
			}
		}

		//Load BGM 
		public static void LoadBgm (int soundtrack)
		{
			// Stops the player and frees every previously loaded Bgm before the slots are
			// refilled.
			DisposeAllBgm ();
			// Example: soundtrack 4 loads bgm4.mp3 into slot 0, while soundtrack 12 takes the last
			// branch and loads bgm1.mp3 even though currentBgm still records 12.
			if (soundtrack == 0) {
				BgmFiles [0] = new Bgm (BACKGROUND_FILE_PATH + "velbenix.mp3");
				BgmFiles [1] = new Bgm (BACKGROUND_FILE_PATH + "dropletsloop.mp3");
				BgmFiles [2] = new Bgm (BACKGROUND_FILE_PATH + "tinkle2.mp3");
			} else if (soundtrack < 10) {
				BgmFiles [0] = new Bgm (BACKGROUND_FILE_PATH + "bgm" + soundtrack + ".mp3");	
			} else {
				BgmFiles [0] = new Bgm (BACKGROUND_FILE_PATH + "bgm1.mp3");
			}
			currentBgm = soundtrack;
			// The number is saved and flushed at once, so the setting is written before this
			// method returns.
			UserDefault.SetIntegerForKey (UserDefault.BGM_TRACK, soundtrack);
			UserDefault.Flush ();

		}
		
		//Load a Specific SOund Effect
		public static void LoadEffect (string filename)
		{
			// A name already cached does nothing here, so the existing player keeps its volume,
			// rate and loop settings.
			if (!(_sounds.ContainsKey (filename))) {
				_sounds [filename] = new Sound (EFFECT_FILE_PATH + filename);
				SoundPlayer player = _sounds[filename].CreatePlayer ();
				player.Volume = sfxVolume;
				_soundEffects.Add (filename, player);
			}
		}

		public static void PlayBgm (Bgm BgmFile)
		{
			// Falls back to the stored level; when a player exists, its live volume replaces this,
			// so a fade in progress carries over to the new track.
			float oldVolume = bgmVolume;

			//Handling previous tracks that haven't been disposed
			if(_bgmPlayer != null) {
				// The old player is stopped and disposed before the new one is created, so only
				// one BgmPlayer exists at a time.
				StopBgm();
				oldVolume = _bgmPlayer.Volume;
				_bgmPlayer.Dispose ();
			}

			_bgmPlayer = BgmFile.CreatePlayer ();
			// Uses SetFadeVolume so that the carried-over level does not overwrite the stored
			// bgmVolume.
			SetFadeVolume(oldVolume);
			_bgmPlayer.Play ();
			_bgmPlayer.Loop = true;
			// Sets the loop window to the whole track; callers that want layers follow this with
			// SetBgmIntensity.
			SetLoop ();
		}

		//Set Layers - Each with different instruments
		public static void SetBgmIntensity (int Intensity)
		{
			if (_bgmPlayer != null) {
				// The track, minus its trimmed head and tail, is split into eight equal parts, and
				// intensity n loops zero-based part 2n+1. Example: Duration 80.0512 with loopStart
				// 0.0512 gives part 10, so intensity 0 loops 10.0512 to 20.03 and intensity 1
				// loops 30.0512 to 40.03.
				double part = (_bgmPlayer.Duration - (loopStart + loopEnd)) / 8;

				_bgmPlayer.Loop = false;

				_bgmPlayer.LoopStart = loopStart + ((Intensity * 2 + 1) * part);

				_bgmPlayer.LoopEnd = 0.03 + ((Intensity * 2 + 2) * part);

				_bgmPlayer.Loop = true;

			}
			currentIntensity = Intensity;
		}

		//Play SOund Effect
		public static void PlayEffect (string filename)
		{
			// Loads the file on first use, so callers need not call LoadEffect first.
			if (!_soundEffects.ContainsKey (filename)) {
				AudioCache.LoadEffect (filename);
			}
			//Play Sound
			if (_soundEffects.ContainsKey (filename)) {
				_soundEffects [filename].Play ();
			}
		}

		public static void SetEffectTime (string filename, double time)
		{
			if (_soundEffects.ContainsKey (filename)) {
				_soundEffects [filename].Time = time;
			}
		}

		/// <summary>
		/// Loops from loopStart to Duration minus loopEnd, which covers the whole track while
		/// loopEnd is 0.
		/// </summary>
		private static void SetLoop ()
		{
			if (_bgmPlayer != null) {
				_bgmPlayer.LoopStart = loopStart;
				_bgmPlayer.LoopEnd = _bgmPlayer.Duration - loopEnd;
			}
		}

		//Loop Song
		public static void SetEffectLoop (string filename)
		{
			if (_soundEffects.ContainsKey (filename)) {
				_soundEffects [filename].Loop = true;
			}
		}

		//PlayBack Rate
		private static void SetEffectPlayBackSpeed (string filename, float effectRate)
		{
			// The rate stays on the cached player and nothing here resets it, so later plays of
			// the same file reuse it. Names not yet loaded are ignored.
			if (_soundEffects.ContainsKey (filename)) {
				_soundEffects [filename].PlaybackRate = effectRate;
			}
		}
		
		public static void SetEffectVolume (float volume)
		{
			// Applies the level to every loaded player and records it, so effects loaded later
			// start at the same level.
			foreach (KeyValuePair<string,SoundPlayer> sound in _soundEffects) {
				sound.Value.Volume = volume;
			}
			sfxVolume = volume;
		}

		//Volume SOund Effect
		public static void SetEffectVolume (string filename, float volume)
		{
			if (_soundEffects.ContainsKey (filename)) {
				_soundEffects [filename].Volume = volume;
			}
		}
		
		public static float GetEffectVolume (string filename)
		{
			// Returns 0 for names that are not loaded, which looks the same as a muted effect.
			if (_soundEffects.ContainsKey (filename)) {
				return _soundEffects [filename].Volume;
			} else {
				return 0f;
			}
		}
			
		//Volume Background MUsic
		public static void SetBackGroundVolume (float volume)
		{
			// Applies the level and also records it as the stored setting, unlike SetFadeVolume.
			if (_bgmPlayer != null) {
				_bgmPlayer.Volume = volume;
			} 
			bgmVolume = volume;
		}

		public static void SetFadeVolume (float volume)
		{
			// Changes only the live player's volume, so bgmVolume still holds the level to return
			// to after a fade.
			if (_bgmPlayer != null) {
				_bgmPlayer.Volume = volume;
			} 
		}

		public static float GetBackgroundVolume ()
		{
			// Returns the live level, which may be a fade level, and falls back to the stored
			// setting when there is no player.
			if (_bgmPlayer != null) {
				return _bgmPlayer.Volume;
			} else {
				return bgmVolume;
			}
		}
		
		//Stop BGM
		public static void StopBgm ()
		{
			if ((_bgmPlayer != null) && (_bgmPlayer.Status != BgmStatus.Stopped)) {
				_bgmPlayer.Stop ();
			}
		}
			
		//Stop SOund Effect
		public static void StopEffect (string filename)
		{
			// The null check is needed because Dictionary.ContainsKey throws on a null key. Loop
			// is cleared before stopping so the effect does not loop the next time it plays.
			if (filename != null && _soundEffects.ContainsKey (filename)) {
				_soundEffects [filename].Loop = false;
				_soundEffects [filename].Stop ();
			}
		}

		//Stop All SOund Effects
		public static void StopAllEffects ()
		{
			// StopEffect changes only the players and not the dictionary, so enumerating the
			// dictionary directly is allowed here.
			foreach (KeyValuePair<string,SoundPlayer> sound in _soundEffects) {
				StopEffect (sound.Key);
			}
		}

		//Unallocate Sound Files
		public static void DisposeAllEffects ()
		{
			StopAllEffects ();
			// Keys are copied first because RemoveEffect deletes entries, and changing a
			// Dictionary while enumerating it throws.
			List<string> keys = new List<string> ();
			foreach (KeyValuePair<string,SoundPlayer> sound in _soundEffects) {
				keys.Add (sound.Key);
			}
			foreach (string key in keys) {
				RemoveEffect (key);
			}
		}

		//Remove Indiviual SOund Effects
		public static void RemoveEffect (string filename)
		{
			// The sound and its player are disposed and removed together, so the two dictionaries
			// keep the same keys.
			if (_soundEffects.ContainsKey (filename)) {
				_sounds [filename].Dispose ();
				_soundEffects [filename].Dispose ();
				_sounds.Remove (filename);
				_soundEffects.Remove (filename);
			}
		}

		public static void DisposeAllBgm ()
		{
			// Stops playback before the Bgm objects are disposed; the player itself is disposed
			// later, by PlayBgm.
			StopBgm ();
			for (int i = 0; i < BgmFiles.Length; i++) {
				if (BgmFiles [i] != null) {
					BgmFiles [i].Dispose ();
					BgmFiles [i] = null;
				}
			}
		}
		
		public static void LoadRandomBgm ()
		{

			// Picks a track number from CIConfig's shared generator and loads that track without
			// playing it.
			int soundTrack = CIConfig.RANDOM.Next (1, 9);
			LoadBgm (soundTrack);
		}

		public static void PlayEffectWithRandomPitch (string filename, float minPitch, float maxPitch)
		{
			// Maps the NextDouble value, which lies in [0, 1), linearly onto [minPitch, maxPitch);
			// for example, 0.5 with 0.8 and 1.2 gives 1.0. The rate is set before PlayEffect loads
			// the file, so the first call for an unloaded file plays at the player's default rate.
			float playbackrate = (float)CIConfig.RANDOM.NextDouble () * (maxPitch - minPitch) + minPitch;
			AudioCache.SetEffectPlayBackSpeed (filename, playbackrate);
			AudioCache.PlayEffect (filename);
		}

		public static void PlayEffectWithEscalatingPitch (string filename, int multiplier)
		{
			// Each case raises the rate by a factor of about 1.0595 over the previous one, for
			// example 1.0595² ≈ 1.1225 for 2 and 1.0595⁵ ≈ 1.3348 for 5. Values outside 0 to 5
			// play at normal speed.
			switch (multiplier) {
			
			case 0:
				AudioCache.SetEffectPlayBackSpeed (filename, 1f);
				AudioCache.PlayEffect (filename);
				break;
			case 1:
				AudioCache.SetEffectPlayBackSpeed (filename, 1.059463f);
				AudioCache.PlayEffect (filename);
				break;
			case 2:
				AudioCache.SetEffectPlayBackSpeed (filename, 1.122462f);
				AudioCache.PlayEffect (filename);
				break;
			case 3:
				AudioCache.SetEffectPlayBackSpeed (filename, 1.189207f);
				AudioCache.PlayEffect (filename);
				break;
			case 4:
				AudioCache.SetEffectPlayBackSpeed (filename, 1.259921f);
				AudioCache.PlayEffect (filename);
				break;
			case 5:
				AudioCache.SetEffectPlayBackSpeed (filename, 1.334839f);
				AudioCache.PlayEffect (filename);
				break;
			default:
				AudioCache.SetEffectPlayBackSpeed (filename, 1f);
				AudioCache.PlayEffect (filename);
				break;
			}
		}
	
		public static void FadeOut(float duration)
		{
			foreach (KeyValuePair<string,SoundPlayer> sound in _soundEffects) 
			{

			}
		}

		/// <summary>
		/// Looks up currentBgm in reverse in the name table; when no number matches, as with
		/// soundtrack 0, the result is an empty string.
		/// </summary>
		public static String GetTrackName()
		{
			string key = "";
			foreach (KeyValuePair<string,int> sound in _backgroundMusic) 
			{
				if (sound.Value == currentBgm) { key = sound.Key; }
			}
			return key;
		}
		
		public static void GetNextTrack(int nextTrack)
		{
			// Wraps the number into 1 to 9, so 10 becomes 1 and 0 becomes 9. The track is then
			// loaded and played, and the current intensity is reapplied so the layer carries
			// across the change.
			if (nextTrack > 9) {
				nextTrack = 1;
			}
			else if (nextTrack < 1) {
				nextTrack = 9;
			}
			AudioCache.LoadBgm(nextTrack);
			AudioCache.PlayBgm(AudioCache.BgmFiles[0]);
			AudioCache.SetBgmIntensity(AudioCache.currentIntensity);
		}
		
		//Set all later layers to current intensity level
		public static void IncreaseBGMIntensity()
		{
			// Adds one to the stored intensity, which moves the loop window two parts later.
			AudioCache.SetBgmIntensity(AudioCache.currentIntensity + 1);
		}
		
		/// <summary>
		/// With no argument, plays slot 0 from the last LoadBgm and starts at intensity 0, the
		/// lowest layer.
		/// </summary>
		public static void PlayLayeredBgm(Bgm BgmFile = null)
		{
			//Check if no track selected during call
			if (BgmFile == null) {
				BgmFile = AudioCache.BgmFiles[0];
			}
			AudioCache.PlayBgm (BgmFile);
			AudioCache.SetBgmIntensity (0);
		}

		public static void SwitchBgm (Bgm BgmFile)
		{
			// The playback position is captured before PlayBgm replaces the player and is applied
			// to the new one, so the new track continues at the same time; with no current player
			// it starts from 0.
			double time = 0;
			if (_bgmPlayer != null) {
				time = _bgmPlayer.Time;
			}
			AudioCache.PlayBgm (BgmFile);
			_bgmPlayer.Time = time;
		}

		public static void PlayRandomHit(){
			int index = CIConfig.RANDOM.Next(0,4);
			PlayEffect (HitFiles [index]);
		}
		
		public static void PlayRandomMelt(){
			int index = CIConfig.RANDOM.Next(0,4);
			PlayEffect (MeltFiles [index]);
		}
		
		/// <summary>
		/// Returns the chosen file name so the caller can later stop or adjust that same effect.
		/// </summary>
		public static string PlayRandomSlide(){
			int index = CIConfig.RANDOM.Next(0,4);
			PlayEffect (SlideFiles [index]);
			return SlideFiles[index];
		}
		
		public static void PlayRandomVoiceOver()
		{
			// Each call loads the chosen voice-over if needed and sets it to full volume,
			// regardless of sfxVolume.
			if(voiceOverOn){
				if(maleVoiceOver)
				{
					int index = CIConfig.RANDOM.Next(0,3);
					AudioCache.LoadEffect(MVOFiles[index]);
					AudioCache.SetEffectVolume(MVOFiles[index], 1f);
					PlayEffect (MVOFiles [index]);
				} 
				else if (femaleVoiceOver) {
					int index = CIConfig.RANDOM.Next(0,3);
					AudioCache.LoadEffect(FVOFiles[index]);
					AudioCache.SetEffectVolume(FVOFiles[index], 1f);
					PlayEffect (FVOFiles [index]);
				}
			}
		}
		
		public static float GetMusicVol()
		{
			// Reads the saved setting, not the live player's volume.
			return UserDefault.GetFloatForKey(UserDefault.BGM_VOLUME);
		}
		
		public static int GetCurrentBgm()
		{
			return currentBgm;
		}
		
		public static void LogContents()
		{
			foreach (KeyValuePair<string,SoundPlayer> sound in _soundEffects) 
			{

			}
		}


	}
}
