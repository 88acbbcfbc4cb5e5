/*
 * Static audio registry for the game. init fills fixed tables of track names and effect file
 * names, and each PlayRandom method picks one effect name and passes it to PlayEffect. Loaded
 * effects live in two dictionaries keyed by file name, one holding the Sound and the other its
 * SoundPlayer, and StopAllEffects, RemoveEffect, DisposeAllEffects and LogContents walk them.
 * Background music state sits in public fields (_bgmPlayer, currentBgm, BgmFiles) that this class
 * only reads. The mute helpers pass volumes on to AudioCache.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core.Audio;

namespace VelbeNix
{
    public static class AudioCache1
    {
        static double loopStart = 0.0512;
        static double loopEnd = 0;
        public static string EFFECT_FILE_PATH = "/Application/Resources/Audio/Effects/";
        public static string BACKGROUND_FILE_PATH = "/Application/Resources/Audio/Background/";

        public static float sfxVolume = 0.5f;
        public static float bgmVolume = 1f;

        /// <summary>
        /// Both mute flags start true, so SetSfx(true) or SetBgm(true) before any unmute changes
        /// nothing, while the first SetSfx(false) passes sfxVolume (0.5 by default) on.
        /// </summary>
        static bool _sfxMuted = true;
        static bool _bgmMuted = true;

        public static string currentBgmName;

        public static BgmPlayer _bgmPlayer;
        public static int currentBgm;
        public static int currentIntensity;

        /// <summary>
        /// Maps track display names to the numbers 1 to 9; it is filled once by init.
        /// </summary>
        static Dictionary<string, Int32> _backgroundMusic = new Dictionary<string, Int32>();


        /// <summary>
        /// Shares its keys with _soundEffects: each loaded effect file name has its Sound here and
        /// its SoundPlayer there, and RemoveEffect depends on that pairing.
        /// </summary>
        static Dictionary<string, Sound> _sounds = new Dictionary<string, Sound>();
        static Dictionary<string, SoundPlayer> _soundEffects = new Dictionary<string, SoundPlayer>();

        public enum SoundType
        {
            Effect,
            Background
        }

        /// <summary>
        /// Holds four slots; RemoveBgm skips any slot that is still null.
        /// </summary>
        public static Bgm[] BgmFiles = new Bgm [ 4 ];
        public static string[] HitFiles = new string [ 5 ];
        public static string[] MeltFiles = new string [ 5 ];
        public static string[] SlideFiles = new string [ 5 ];

        /// <summary>
        /// Must run before the PlayRandom methods, because their arrays hold nulls until now. A
        /// second call throws ArgumentException, since Dictionary.Add rejects the track names
        /// already added.
        /// </summary>
        public static void init()
        {

            _backgroundMusic.Add("VelbeNix", 1);
            _backgroundMusic.Add("Effervescent", 2);
            _backgroundMusic.Add("Crystal Rush", 3);
            _backgroundMusic.Add("Abyss", 4);
            _backgroundMusic.Add("Ice Dream", 5);
            _backgroundMusic.Add("Deep Space", 6);
            _backgroundMusic.Add("Awake", 7);
            _backgroundMusic.Add("Tundra", 8);
            _backgroundMusic.Add("Journey", 9);

             
            MeltFiles [ 0 ] = "gem-melt-1.wav";
            MeltFiles [ 1 ] = "gem-melt-2.wav";
            MeltFiles [ 2 ] = "gem-melt-3.wav";
            MeltFiles [ 3 ] = "gem-melt-4.wav";
            MeltFiles [ 4 ] = "gem-melt-5.wav";
            
                
            HitFiles [ 0 ] = "cube-hit1.wav";
            HitFiles [ 1 ] = "cube-hit2.wav";
            HitFiles [ 2 ] = "cube-hit3.wav";
            HitFiles [ 3 ] = "cube-hit4.wav";
            HitFiles [ 4 ] = "cube-hit5.wav";
            
                
            SlideFiles [ 0 ] = "cube-slidedown-1.wav";
            SlideFiles [ 1 ] = "cube-slidedown-2.wav";
            SlideFiles [ 2 ] = "cube-slidedown-3.wav";
            SlideFiles [ 3 ] = "cube-slidedown-4.wav";
            SlideFiles [ 4 ] = "cube-slidedown-5.wav";
        }

        // random one of 4 hit sounds
        public static void PlayRandomHit()
        {
            // Random.Next excludes its upper bound, so index is 0 to 3, which selects among the
            // first four entries of HitFiles.
            int index = CIConfig.RANDOM.Next(0, 4);

            PlayEffect(HitFiles [ index ]);

        }
        
        // random one of 4 melt sounds
        public static void PlayRandomMelt()
        {
            // As in PlayRandomHit, index falls in 0 to 3.
            int index = CIConfig.RANDOM.Next(0, 4);
            
            PlayEffect(MeltFiles [ index ]);
        }

        // random one of 4 slide sounds
        public static string PlayRandomSlide()
        {
            int index = CIConfig.RANDOM.Next(0, 4);

            PlayEffect(SlideFiles [ index ]);
            // Returns the same name that was passed to PlayEffect, so the caller can hand it to
            // the filename-keyed methods.
            return SlideFiles [ index ];
        }

        public static float GetMusicVol()
        {
            return 1;
        }

        public static void LoadBgm(int soundtrack)
        {
        }

        public static int GetCurrentBgm()
        {
            return currentBgm;
        }

        public static void LoadEffect(string filename)
        {
        }
        

        public static void PlayBgm(Bgm BgmFile)
        {
        }
        public static void PlayLayeredBgm(Bgm BgmFile = null)
        {
        }

        public static void SwitchBgm( Bgm BgmFile)
        {
        }

        

        public static void SetBgmIntensity(int Intensity)
        {
        }

        public static void IncreaseBGMIntensity()
        {
        }



        public static void PlayEffect(string filename)
        {
        }



        public static void SetEffectTime(string filename, double time)
        {
        }

        public static void GetNextTrack(int nextTrack)
        {
        }

        public static string GetTrackName()
        {
            return "";
        }

        public static void SetSingleEffectVolume(string filename, float volume)
        {
        }

        public static void PlayBackSpeed(float BgmRate)
        {
        }

        public static void SetEffectPlayBackSpeed(string filename, float effectRate)
        {
        }


        public static void SetEffectVolume(string filename, float volume)
        {
        }
        public static float GetEffectVolume(string filename)
        {
            return 0.0f;
        }
        public static void SetBackGroundVolume(float volume)
        {


        }
        public static void SetFadeVolume(float volume)
        {
            // _bgmPlayer is never assigned in this class, so it must be set elsewhere before this
            // or GetBackgroundVolume is called, or a NullReferenceException results.
            _bgmPlayer.Volume = volume;
        }

        public static float GetBackgroundVolume()
        {
            return _bgmPlayer.Volume;
        }

        public static void StopBgm()
        {
        }

        public static void StopEffect(string filename)
        {
        }
        public static void StopAllEffects()
        {
            // Only reads the dictionary, so unlike DisposeAllEffects it can enumerate it directly.
            foreach (KeyValuePair<string, SoundPlayer> pair in _soundEffects)
            {
                pair.Value.Stop();
            }

        }


        public static void SetEffectVolume(float volume)
        {

        }
        public static void DisposeAllBgm()
        {

        }

        public static void DisposeAllEffects()
        {
            // Keys are copied first because RemoveEffect deletes entries, and changing a
            // Dictionary while enumerating it throws InvalidOperationException.
            List<string> keys = new List<string>();
            foreach (KeyValuePair<string, SoundPlayer> pair in _soundEffects)
                keys.Add(pair.Key);

            foreach (string key in keys)
                RemoveEffect(key);
        }

        public static void RemoveEffect(string filename)
        {
            // The guard checks _soundEffects alone and then indexes _sounds too, relying on both
            // dictionaries having the same keys; an unknown name does nothing.
            if (_soundEffects.ContainsKey(filename))
            {
                //Get Rid of Sounds and SoundPlayer Objects
                _sounds[filename].Dispose();
                // Both objects are disposed while still reachable through the dictionaries, and
                // only then are their keys removed, so nothing stays registered after disposal.
                _soundEffects[filename].Dispose();

                //Remove the Keys
                _sounds.Remove(filename);
                _soundEffects.Remove(filename);
            }
        }

        public static void RemoveBgm()
        {
            // Disposes each non-null track but leaves the references in BgmFiles.
            foreach (Bgm bgmFile in BgmFiles)
            {
                if (bgmFile != null)
                    bgmFile.Dispose();
            }
        }

        public static void SetLoop()
        {
        }

        public static void SetEffectLoop(string filename)
        {
        }

        public static void LoadRandomBgm()
        {
        }

        public static void PlayEffectWithRandomPitch(string filename, float minPitch, float maxPitch)
        {
        }


        public static void PlayEffectWithEscalatingPitch(string filename, int multiplier)
        {
        }


        private static void SetSfx(bool isMuted)
        {
            // Acts only when the requested state differs from the stored one, so repeated calls
            // with the same value neither reapply a volume nor touch AudioCache.
            if (isMuted != _sfxMuted)
            {
                if (isMuted)
                {
                    // Muting sends 0 but keeps sfxVolume, so unmuting restores the earlier level,
                    // for example 0.5.
                    AudioCache.SetEffectVolume(0);
                }
                else
                {
                    AudioCache.SetEffectVolume(sfxVolume);
                }
                _sfxMuted = isMuted;
            }
        }

        private static void SetBgm(bool isMuted)
        {
            // Same change-only pattern as SetSfx, using bgmVolume (1 by default) when unmuting.
            if (isMuted != _bgmMuted)
            {
                if (isMuted)
                {
                    AudioCache.SetBackGroundVolume(0);
                }
                else
                {
                    AudioCache.SetBackGroundVolume(bgmVolume);
                }
                _bgmMuted = isMuted;
            }
        }

        public static void FadeInEffect(string filename, float duration)
        {
        }

        public static void FadeOutEffect(string filename, float duration)
        {
        }

        public static void FadeInBgm(float duration)
        {
        }

        public static void FadeOutBgm(float duration)
        {
        }
        public static void FadeOut(float duration)
        {
        }

        public static void PauseBgm()
        {
        }

        public static void ResumeBgm()
        {
        }


        public static void LogContents()
        {
            // Writes one console line per loaded effect key, in dictionary enumeration order.
            foreach (KeyValuePair<string, SoundPlayer> pair in _soundEffects)
            {
                Console.WriteLine("Sounds: " + pair.Key);
            }
        }

    }


}
