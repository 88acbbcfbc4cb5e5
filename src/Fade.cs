/*
 * Fades a target in or out, and picks how to do it by the target's exact runtime type. Sprites,
 * labels and sound effects move by 0.01 each time the step timer passes stepInterval, which both
 * constructors set to duration / 100, so a full 0-to-1 fade takes about 100 steps. Music
 * (BgmHolder) instead moves by dt / duration every frame and is cut off once duration has elapsed.
 * With reverse set, the level falls toward 0; otherwise it rises toward 1 or the configured
 * volume. Stop ends the action once the bound is reached, and FadeOut is the reversing form.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.GameEngine2D;


namespace VelbeNix
{
	public class Fade : ActionBase
	{
		private float timer;
		private float time;
		private float duration;
		/// <summary>
		/// Both constructors replace this value; for example, a 2-second fade gives 0.02 seconds
		/// between 0.01 steps.
		/// </summary>
		private float stepInterval = 1;
		private float start;
		private float finish;
		private bool reverse;
		/// <summary>
		/// Set only by the constructor that takes start and finish; Run then uses it to put the
		/// music volume at start.
		/// </summary>
		private bool manual;
		
		public Fade(float duration, bool reverse) 
		{
			stepInterval = duration / 100;
			this.duration = duration;
			this.reverse = reverse;
		}
		
		public Fade(float duration, bool reverse, float start, float finish)
		{
			stepInterval = duration / 100;
			this.duration = duration;
			
			this.reverse = reverse;
			this.start = start;
			this.finish = finish;
			
			manual = true;
		}
		
		public override void Run ()
		{
			base.Run ();
			
			// A music fade built with a start volume begins there; the target is known only now.
			if(manual && Target.GetType() == typeof(BgmHolder))
				AudioCache.SetFadeVolume(start);
			// Clears the step timer and the elapsed time, so a fade run again takes its full time.
			Reset();
		}

		public override void Update (float dt)
		{
			base.Update (dt);
			
			// The step timer restarts after every step, while time keeps counting the total
			// elapsed time that the music branch checks against duration.
			timer += dt;
			time += dt;
			if(Target != null)
			{
				// The comparison uses GetType equality, so a subclass of SpriteUV matches none of
				// these branches.
				if( Target.GetType() == typeof(SpriteUV) )
				{
					SpriteUV sprite = (SpriteUV)Target;
					if(timer >= stepInterval)
					{
						if(!reverse)
						{
							if(sprite.Color.A < 1)
								sprite.Color.A += .01f;
							else
								Stop();
						}
						else
						{
							if(sprite.Color.A > 0)
								sprite.Color.A -= .01f;
							else
								Stop();
						}
						
						// Setting the timer to 0 instead of subtracting stepInterval allows at
						// most one 0.01 step per frame, so frames slower than stepInterval stretch
						// the fade.
						timer = 0;
					}
				}
				
				if( Target.GetType() == typeof(Label) )
				{
					Label label = (Label)Target;
					if(timer >= stepInterval)
					{
						if(!reverse)
						{
							if(label.Color.A < 1)
								label.Color.A += .01f;
							else
								Stop();
						}
						else
						{
							if(label.Color.A > 0)
								label.Color.A -= .01f;
							else
								Stop();
						}
						
						timer = 0;
					}
				}
				
				if( Target.GetType() == typeof(SpriteTile) )
				{
					SpriteTile sprite = (SpriteTile)Target;
					if(timer >= stepInterval)
					{
						if(!reverse)
						{
							if(sprite.Color.A < 1)
								sprite.Color.A += .01f;
							else
								Stop();
						}
						else
						{
							if(sprite.Color.A > 0)
								sprite.Color.A -= .01f;
							else
								Stop();
						}
						
						timer = 0;
					}
				}
				
				if(Target.GetType() == typeof(SoundHolder))
				{
					SoundHolder sound = (SoundHolder)Target;
					if(timer >= stepInterval)
					{
						// The sound's id keys its effect volume in AudioCache, which is read and
						// written once per step.
						string id = sound.Get();
						float soundLevel = AudioCache.GetEffectVolume(id);
						if(!reverse)
						{
							// A fade-in stops at the music or effect volume setting, not at 1,
							// depending on the holder's music flag.
							float targetvol;
							if(sound.music)
								targetvol = AudioCache.bgmVolume;
							else
								targetvol = AudioCache.sfxVolume;
							
							if(soundLevel < targetvol)
								AudioCache.SetEffectVolume(id, soundLevel + .01f);
							else
								Stop();
						}
						else
						{
							if(soundLevel > 0)
								AudioCache.SetEffectVolume(id, soundLevel - .01f);
							else
								Stop();
						}
						
						timer = 0;
					}
				}
				
				if( Target.GetType() == typeof(BgmHolder) )
				{
					float current = AudioCache.GetBackgroundVolume();
					if(!reverse)
					{
						float target = AudioCache.bgmVolume;
						
						// For example, with dt 0.016 and a duration of 2 the volume rises by 0.008
						// per frame; the time check ends the fade at duration even if the target
						// volume has not been reached.
						if(current < target && time < duration)
							AudioCache.SetFadeVolume(current + dt / duration);
						else
						{
							// The volume is placed exactly on the target so that the last frame's
							// step cannot overshoot it or fall short of it.
							AudioCache.SetFadeVolume(target);
							Stop();
						}
					}
					else
					{
						if(current > 0 && time < duration)
							AudioCache.SetFadeVolume(current - dt / duration);
						else
						{
							// The volume is set to 0 only if it is still above 0 when time runs
							// out, and then the fade stops.
							if(current > 0)
								AudioCache.SetFadeVolume(0);
							
							Stop();
						}
					}
				}
			}
		}
		
		/// <summary>
		/// This sets the gap between steps directly, not the total time; the music branch still
		/// uses duration.
		/// </summary>
		public void setDuration(float duration)
		{
			stepInterval = duration;
		}
		
		public void Reset()
		{
			timer = 0;
			time = 0;
		}
	}
	
	
	public class FadeOut : Fade
	{
		public FadeOut(float duration) 
			: base(duration, true)
		{
			
		}
	}
}
