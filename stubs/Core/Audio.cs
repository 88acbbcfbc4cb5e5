// Stand-in for Sce.PlayStation.Core.Audio: no sound is made. Bgm and Sound check that their file exists; the music
// player keeps its status, and the players their volume, loop points and time. The device stand-in reads the playing
// music and the effects volume through BgmPlayer.Current and SoundPlayer.LastVolume.
using System;
using System.IO;

namespace Sce.PlayStation.Core.Audio
{
	public enum BgmStatus
	{
		Stopped,
		Playing,
		Paused,
	}

	public class Bgm : IDisposable
	{
		public string FileName { get; private set; }

		public Bgm (string filename)
		{
			if (!File.Exists (filename))
				throw new FileNotFoundException ("bgm not found", filename);
			FileName = filename;
		}

		public BgmPlayer CreatePlayer ()
		{
			return new BgmPlayer (this);
		}

		public void Dispose ()
		{
		}
	}

	public class BgmPlayer : IDisposable
	{
		/// <summary>The player that last started playing and is not disposed.</summary>
		public static BgmPlayer Current { get; private set; }

		public Bgm Bgm { get; private set; }
		public BgmStatus Status { get; private set; }
		public float Volume { get; set; }
		public bool Loop { get; set; }
		public double LoopStart { get; set; }
		public double LoopEnd { get; set; }
		public double Time { get; set; }
		public double Duration { get { return 0; } }

		internal BgmPlayer (Bgm bgm)
		{
			Bgm = bgm;
			Volume = 1f;
		}

		public void Play ()
		{
			Status = BgmStatus.Playing;
			Time = 0;
			Current = this;
		}

		public void Pause ()
		{
			if (Status == BgmStatus.Playing)
				Status = BgmStatus.Paused;
		}

		public void Resume ()
		{
			if (Status == BgmStatus.Paused)
				Status = BgmStatus.Playing;
		}

		public void Stop ()
		{
			Status = BgmStatus.Stopped;
			Time = 0;
		}

		public void Dispose ()
		{
			Status = BgmStatus.Stopped;
			if (Current == this)
				Current = null;
		}
	}

	public class Sound : IDisposable
	{
		public Sound (string filename)
		{
			if (!File.Exists (filename))
				throw new FileNotFoundException ("sound not found", filename);
		}

		public SoundPlayer CreatePlayer ()
		{
			return new SoundPlayer ();
		}

		public void Dispose ()
		{
		}
	}

	public class SoundPlayer : IDisposable
	{
		/// <summary>The volume last given to any effect player.</summary>
		public static float? LastVolume { get; private set; }

		float volume = 1f;

		public bool Loop { get; set; }
		public float PlaybackRate { get; set; }
		public double Time { get; set; }

		public float Volume {
			get { return volume; }
			set { volume = value; LastVolume = value; }
		}

		internal SoundPlayer ()
		{
			PlaybackRate = 1f;
		}

		public void Play ()
		{
		}

		public void Stop ()
		{
		}

		public void Dispose ()
		{
		}
	}
}
