/*
 * Shows a reward word as a burst of additive mist and, when voices are enabled, a voice clip.
 * PlayRewardText picks a voice file and an image path for the word, queues the voice one second
 * later, and when smoke is requested builds five mist layers that all draw the same image. A 3.6
 * second action then calls KillParticles, which detaches and disposes the layers and clears
 * particlesRunning; OnExit does the same early if the node leaves the scene. particlesRunning is
 * the shared guard that stops a second effect from starting while layers exist.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace VelbeNix
{
	/// <summary>
	/// Centred on the screen in OnEnter, so every mist layer's position is measured from the screen
	/// centre.
	/// </summary>
	public class RewardText : Node
	{
		/// <summary>
		/// Values start at 1; only words with their own case in PlayRewardText produce sound or
		/// image, and Awesome has none, so it falls to the default branch.
		/// </summary>
		public enum RewardWord {
			Cool = 1,
			Insane = 2,
			Awesome = 3,
			Fantastic = 4,
			Brilliant = 5,
			Excellent = 6,
			Great = 7,
			Hurry = 8,
			Unlucky = 9,
			Unstoppable = 10,
			Wicked = 11
		};


		/// <summary>
		/// Gates BeginAudioPlayback: while false, the voice file is still chosen but no playback is
		/// queued.
		/// </summary>
		bool voicesOn = false;
		/// <summary>
		/// Chooses between male and female voice files; refreshed from UserDefault each time the
		/// node enters a scene.
		/// </summary>
		bool voicesMale = false;
		/// <summary>
		/// True from the start of PlayRewardText until KillParticles runs, or until the switch ends
		/// when no mist is made; while true, new requests are dropped.
		/// </summary>
		bool particlesRunning = false;
		/// <summary>
		/// Image path for the current word; every mist layer loads its own texture from it.
		/// </summary>
		string rewardAsset;
		/// <summary>
		/// Voice file name, read by PlayAudioEffect only when the one-second delay ends, not when
		/// playback is queued.
		/// </summary>
		string audioAsset;

		/// <summary>
		/// Particle systems of the five mist layers, each taken from the matching node below and
		/// disposed together with it in KillParticles.
		/// </summary>
		ParticleSystem reward_mist1 = null;
		ParticleSystem reward_mist2 = null;
		ParticleSystem reward_mist3 = null;
		ParticleSystem reward_mist4 = null;
        ParticleSystem reward_mist5 = null;

		/// <summary>
		/// Scene nodes carrying the five mist layers; assigned only by the
		/// CreateRewardParticlesLayer methods.
		/// </summary>
		Particles reward_mistNode1 = null;
		Particles reward_mistNode2 = null;
		Particles reward_mistNode3 = null;
		Particles reward_mistNode4 = null;
        Particles reward_mistNode5 = null;

		public RewardText()
		{
		}

		public override void OnEnter ()
		{
			base.OnEnter();
			
			// Each layer's emitter is placed relative to this centre point.
			Position = CIConfig.DESIGN_RESOLUTION/2;

			// Read on every entry, so a changed voice setting takes effect the next time the node
			// enters a scene.
			voicesMale = UserDefault.GetBoolForKey(UserDefault.VOICES_MALE);
		}

		public override void OnExit ()
		{
			// Only while layers exist, since KillParticles disposes all five without checks.
			// Stopping actions first cancels the pending 3.6 second KillParticles call, so the
			// layers are not freed a second time.
			if (particlesRunning)
			{
				// Stop further spawning
				StopAllActions ();
				
				// Free up particle resources
				KillParticles ();
			}
			
			base.OnExit ();
		}

		/// <summary>
		/// Ignored while a previous effect is still running. Words with no image (Awesome and
		/// unknown values) set no assets and show no mist.
		/// </summary>
		public void PlayRewardText(RewardWord word, bool playSmoke)
		{
			// A request while mist is still showing is dropped entirely, voice included.
			if(particlesRunning)
				return;

			// Set before the switch and cleared again below when no mist ends up being made.
			particlesRunning = true;

			// Each voiced case picks the male or female file from voicesMale, queues it with
			// BeginAudioPlayback and, in most cases, sets rewardAsset for the mist built after the
			// switch.
			switch (word) {
				case RewardWord.Cool:
					if(voicesMale)
						audioAsset = "vox_cool.wav";
					else
						audioAsset = "vox_cool_female.wav";
			
					BeginAudioPlayback();	// one second delay
					rewardAsset = TextureCache.FILE_PATH+"reward_cool.png";
					break;

				case RewardWord.Fantastic:
					if(voicesMale)
						audioAsset = "vox_fantastic.wav";
					else
						audioAsset = "vox_fantastic_female.wav";

					BeginAudioPlayback();	// one second delay
					rewardAsset = TextureCache.FILE_PATH+"reward_fantastic.png";
					break;

				case RewardWord.Insane:
					if(voicesMale)
						audioAsset = "vox_insane.wav";
					else
						audioAsset = "vox_insane_female.wav";

					BeginAudioPlayback();	// one second delay
					rewardAsset = TextureCache.FILE_PATH+"reward_insane.png";
					break;

				case RewardWord.Great:
					if(voicesMale)
						audioAsset = "vox_great.wav";
					else
						audioAsset = "vox_great_female.wav";
					
					BeginAudioPlayback();	// one second delay
					rewardAsset = TextureCache.FILE_PATH+"reward_great.png";
					break;

				case RewardWord.Hurry:
					if(voicesMale)
						audioAsset = "vox_hurry.wav";
					else
						audioAsset = "vox_hurry_female.wav";
			
					BeginAudioPlayback();	// one second delay
					rewardAsset = TextureCache.FILE_PATH+"reward_hurry.png";
					break;
				// Unlucky has a voice but no image, so smoke is forced off and rewardAsset keeps
				// whatever an earlier word set.
				case RewardWord.Unlucky:
					{
						if(voicesMale)
							audioAsset = "vox_unlucky.wav";
						else
							audioAsset = "vox_unlucky_female.wav";
				
						BeginAudioPlayback();	// one second delay
						playSmoke = false;
					}
					break;
				// Only the male voice has a clip here; with female voices nothing is queued and
				// audioAsset keeps its previous value. The image path is set, but smoke is forced
				// off, so it is not shown.
				case RewardWord.Unstoppable:
					{
						if(voicesMale)
						{
							audioAsset = "vox_unstoppable.wav";
							BeginAudioPlayback();	// one second delay
						}
						rewardAsset = TextureCache.FILE_PATH+"reward_unstoppable.png";
						playSmoke = false;
					}
					break;
				case RewardWord.Wicked:
					if(voicesMale)
						audioAsset = "vox_wicked.wav";
					else
						audioAsset = "vox_wicked_female.wav";
			
					BeginAudioPlayback();	// one second delay
					rewardAsset = TextureCache.FILE_PATH+"reward_wicked.png";
					break;
				case RewardWord.Excellent:
					if(voicesMale)
						audioAsset = "vox_excellent.wav";
					else
						audioAsset = "vox_excellent_female.wav";
			
					BeginAudioPlayback();	// one second delay
					rewardAsset = TextureCache.FILE_PATH+"reward_excellent.png";
					break;
				case RewardWord.Brilliant:
					if(voicesMale)
						audioAsset = "vox_brilliant.wav";
					else
						audioAsset = "vox_brilliant_female.wav";
			
					BeginAudioPlayback();	// one second delay
					rewardAsset = TextureCache.FILE_PATH+"reward_brilliant.png";
					break;
				// Awesome and any value without a case: no voice, no image path, no mist.
				default:
					playSmoke = false;
					break;
			}

			// Every case that leaves playSmoke true has set rewardAsset, which the layers load.
			// The kill comes 3.6 s after the start, longer than the 2.5 s particle lifespan set on
			// each layer; without smoke the guard is released at once.
			if(playSmoke)
			{
				// All five layers must exist before KillParticles runs, since it disposes each one
				// without a null check.
				CreateRewardParticlesLayer1 ();
				CreateRewardParticlesLayer2 ();
				CreateRewardParticlesLayer3 ();
				CreateRewardParticlesLayer4 ();
                CreateRewardParticlesLayer5 ();

				Sequence sequence = new Sequence ();
                sequence.Add(new DelayTime(3.6f));
                sequence.Add(new CallFunc(KillParticles));
                RunAction(sequence);
			}
			else
				particlesRunning = false;
		}


		/// <summary>
		/// Queues PlayAudioEffect one second later on this node and does nothing while voicesOn is
		/// false. Because audioAsset is read at play time, a second call within that second that
		/// changes audioAsset changes what the first queued playback plays.
		/// </summary>
		void BeginAudioPlayback()
		{
			if(voicesOn)
			{
				Sequence sequence = new Sequence ();
				sequence.Add(new DelayTime(1.0f));
				sequence.Add(new CallFunc(PlayAudioEffect));

				RunAction(sequence);
			}
		}

		/// <summary>
		/// Plays audioAsset at full effect volume through AudioCache.
		/// </summary>
		void PlayAudioEffect()
		{
			AudioCache.SetEffectVolume(audioAsset, 1.0f);
			AudioCache.PlayEffect (audioAsset);
		}

        /// <summary>
        /// Detaches each node before disposing it, then frees the texture that layer loaded and its
        /// particle system. It runs from the 3.6 s action or from OnExit, both only while
        /// particlesRunning is true; clearing the flag last lets the next PlayRewardText start.
        /// </summary>
        void KillParticles()
        {
            RemoveChild(this.reward_mistNode1, true);
            RemoveChild(this.reward_mistNode2, true);
            RemoveChild(this.reward_mistNode3, true);
            RemoveChild(this.reward_mistNode4, true);
            RemoveChild(this.reward_mistNode5, true);

            this.reward_mistNode1.Dispose();
            this.reward_mist1.TextureInfo.Dispose();
            this.reward_mist1.Dispose();
            this.reward_mistNode2.Dispose();
            this.reward_mist2.TextureInfo.Dispose();
            this.reward_mist2.Dispose();
            this.reward_mistNode3.Dispose();
            this.reward_mist3.TextureInfo.Dispose();
            this.reward_mist3.Dispose();
            this.reward_mistNode4.Dispose();
            this.reward_mist4.TextureInfo.Dispose();
            this.reward_mist4.Dispose();
            this.reward_mistNode5.Dispose();
            this.reward_mist5.TextureInfo.Dispose();
            this.reward_mist5.Dispose();

            particlesRunning = false;
        }


        /// <summary>
        /// Builds one mist layer: loads its own copy of the reward image and places the emitter
        /// half a design width left of the centred parent, while wind carries particles to the
        /// right. With a design width of 960, the parent sits at x 480 and the emitter at 480 - 480
        /// = 0, the left edge.
        /// </summary>
        void CreateRewardParticlesLayer1()
        {
            reward_mistNode1 = new Particles(1);

            reward_mist1 = reward_mistNode1.ParticleSystem;
            reward_mist1.TextureInfo = new TextureInfo(new Texture2D(rewardAsset, false));
            reward_mistNode1.Position = new Vector2(-CIConfig.DESIGN_RESOLUTION.X/2,0);

            // Additive blend: each particle adds its colour times its alpha to what lies behind
            // it, so overlapping mist brightens the scene rather than covering it.
            BlendMode additive = new BlendMode(true, new BlendFunc(BlendFuncMode.Add, BlendFuncFactor.SrcAlpha, BlendFuncFactor.One));
            reward_mist1.BlendMode = additive;

            float scale = 600f;


            // Every frame this copies the node's world transform to the emitter and renders in the
            // current scene's space, so particles spawn where the node actually is; while the node
            // is paused, the last transforms stay in use.
            reward_mistNode1.Schedule((float dt) =>
            {
                if(!reward_mistNode1.SchedulerPaused)
                {
                    reward_mist1.Emit.Transform = reward_mistNode1.GetWorldTransform();
                    reward_mist1.Emit.TransformForVelocityEstimate = reward_mistNode1.GetWorldTransform();
                    reward_mist1.RenderTransform = Director.Instance.CurrentScene.GetWorldTransform();
                }
            }, -1);

            reward_mist1.Emit.LifeSpan = 2.5f;
            reward_mist1.Emit.Position = new Vector2(0,0);
            // Start alpha is 0.05 with 0.1 of alpha variance, so each particle is very faint.
            reward_mist1.Emit.ColorStart = new Vector4(1,1,1,0.05f);
            reward_mist1.Emit.ColorStartVar = new Vector4(0,0,0,0.1f);
            // Equal start and end scale keep each particle at 600 for its whole life.
            reward_mist1.Emit.ScaleStart = scale;
            reward_mist1.Emit.ScaleEnd = scale;
            reward_mist1.Simulation.Fade = 1.1f;
            reward_mist1.Simulation.Wind = 40.0f;
            // Brownian scale jitters particles around the wind path; layers 3 and 4 use lower
            // values, so the layers drift differently.
            reward_mist1.Simulation.BrownianScale = 520.9f;
            reward_mist1.Simulation.WindDirection = new Vector2(10,0);

            // Adding the node as a child is what makes the layer render; KillParticles removes it
            // again.
            AddChild(reward_mistNode1);
        }

        /// <summary>
        /// Identical to layer 1 in every value, adding a second copy of the same mist.
        /// </summary>
        void CreateRewardParticlesLayer2()
        {
            reward_mistNode2 = new Particles(1);

            reward_mist2 = reward_mistNode2.ParticleSystem;
            reward_mist2.TextureInfo = new TextureInfo(new Texture2D(rewardAsset, false));
            reward_mistNode2.Position = new Vector2(-CIConfig.DESIGN_RESOLUTION.X/2,0);

            BlendMode additive = new BlendMode(true, new BlendFunc(BlendFuncMode.Add, BlendFuncFactor.SrcAlpha, BlendFuncFactor.One));
            reward_mist2.BlendMode = additive;

            float scale = 600f;


            reward_mistNode2.Schedule((float dt) =>
            {
                if(!reward_mistNode2.SchedulerPaused)
                {
                    reward_mist2.Emit.Transform = reward_mistNode2.GetWorldTransform();
                    reward_mist2.Emit.TransformForVelocityEstimate = reward_mistNode2.GetWorldTransform();
                    reward_mist2.RenderTransform = Director.Instance.CurrentScene.GetWorldTransform();
                }
            }, -1);

            reward_mist2.Emit.LifeSpan = 2.5f;
            reward_mist2.Emit.Position = new Vector2(0,0);
            reward_mist2.Emit.ColorStart = new Vector4(1,1,1,0.05f);
            reward_mist2.Emit.ColorStartVar = new Vector4(0,0,0,0.1f);
            reward_mist2.Emit.ScaleStart = scale;
            reward_mist2.Emit.ScaleEnd = scale;
            reward_mist2.Simulation.Fade = 1.1f;
            reward_mist2.Simulation.Wind = 40f;
            reward_mist2.Simulation.BrownianScale = 520.9f;
            reward_mist2.Simulation.WindDirection = new Vector2(10,0);

            AddChild(reward_mistNode2);
        }

        /// <summary>
        /// Differs from layer 1 only in Fade 1.0 and BrownianScale 420.9.
        /// </summary>
        void CreateRewardParticlesLayer3()
        {
            reward_mistNode3 = new Particles(1);

            reward_mist3 = reward_mistNode3.ParticleSystem;
            reward_mist3.TextureInfo = new TextureInfo(new Texture2D(rewardAsset, false));
            reward_mistNode3.Position = new Vector2(-CIConfig.DESIGN_RESOLUTION.X/2,0);

            BlendMode additive = new BlendMode(true, new BlendFunc(BlendFuncMode.Add, BlendFuncFactor.SrcAlpha, BlendFuncFactor.One));
            reward_mist3.BlendMode = additive;

            float scale = 600f;


            reward_mistNode3.Schedule((float dt) =>
            {
                if(!reward_mistNode3.SchedulerPaused)
                {
                    reward_mist3.Emit.Transform = reward_mistNode3.GetWorldTransform();
                    reward_mist3.Emit.TransformForVelocityEstimate = reward_mistNode3.GetWorldTransform();
                    reward_mist3.RenderTransform = Director.Instance.CurrentScene.GetWorldTransform();
                }
            }, -1);

            reward_mist3.Emit.LifeSpan = 2.5f;
            reward_mist3.Emit.Position = new Vector2(0,0);
            reward_mist3.Emit.ColorStart = new Vector4(1,1,1,0.05f);
            reward_mist3.Emit.ColorStartVar = new Vector4(0,0,0,0.1f);
            reward_mist3.Emit.ScaleStart = scale;
            reward_mist3.Emit.ScaleEnd = scale;
            reward_mist3.Simulation.Fade = 1.0f;
            reward_mist3.Simulation.Wind = 40f;
            reward_mist3.Simulation.BrownianScale = 420.9f;
            reward_mist3.Simulation.WindDirection = new Vector2(10,0);

            AddChild(reward_mistNode3);
        }

        /// <summary>
        /// Differs from layer 1 in its emitter offset of 10 in Y and BrownianScale 320.9.
        /// </summary>
        void CreateRewardParticlesLayer4()
        {
            reward_mistNode4 = new Particles(1);

            reward_mist4 = reward_mistNode4.ParticleSystem;
            reward_mist4.TextureInfo = new TextureInfo(new Texture2D(rewardAsset, false));
            reward_mistNode4.Position = new Vector2(-CIConfig.DESIGN_RESOLUTION.X/2,10);

            BlendMode additive = new BlendMode(true, new BlendFunc(BlendFuncMode.Add, BlendFuncFactor.SrcAlpha, BlendFuncFactor.One));
            reward_mist4.BlendMode = additive;

            float scale = 600f;


            reward_mistNode4.Schedule((float dt) =>
            {
                if(!reward_mistNode4.SchedulerPaused)
                {
                    reward_mist4.Emit.Transform = reward_mistNode4.GetWorldTransform();
                    reward_mist4.Emit.TransformForVelocityEstimate = reward_mistNode4.GetWorldTransform();
                    reward_mist4.RenderTransform = Director.Instance.CurrentScene.GetWorldTransform();
                }
            }, -1);

            reward_mist4.Emit.LifeSpan = 2.5f;
            reward_mist4.Emit.Position = new Vector2(0,0);
            reward_mist4.Emit.ColorStart = new Vector4(1,1,1,0.05f);
            reward_mist4.Emit.ColorStartVar = new Vector4(0,0,0,0.1f);
            reward_mist4.Emit.ScaleStart = scale;
            reward_mist4.Emit.ScaleEnd = scale;
            reward_mist4.Simulation.Fade = 1.1f;
            reward_mist4.Simulation.Wind = 40f;
            reward_mist4.Simulation.BrownianScale = 320.9f;
            reward_mist4.Simulation.WindDirection = new Vector2(10,0);

            AddChild(reward_mistNode4);
        }

        /// <summary>
        /// Identical to layer 1 in every value.
        /// </summary>
        void CreateRewardParticlesLayer5()
        {
            reward_mistNode5 = new Particles(1);

            reward_mist5 = reward_mistNode5.ParticleSystem;
            reward_mist5.TextureInfo = new TextureInfo(new Texture2D(rewardAsset, false));
            reward_mistNode5.Position = new Vector2(-CIConfig.DESIGN_RESOLUTION.X/2,0);

            BlendMode additive = new BlendMode(true, new BlendFunc(BlendFuncMode.Add, BlendFuncFactor.SrcAlpha, BlendFuncFactor.One));
            reward_mist5.BlendMode = additive;

            float scale = 600f;


            reward_mistNode5.Schedule((float dt) =>
            {
                if(!reward_mistNode5.SchedulerPaused)
                {
                    reward_mist5.Emit.Transform = reward_mistNode5.GetWorldTransform();
                    reward_mist5.Emit.TransformForVelocityEstimate = reward_mistNode5.GetWorldTransform();
                    reward_mist5.RenderTransform = Director.Instance.CurrentScene.GetWorldTransform();
                }
            }, -1);

            reward_mist5.Emit.LifeSpan = 2.5f;
            reward_mist5.Emit.Position = new Vector2(0,0);
            reward_mist5.Emit.ColorStart = new Vector4(1,1,1,0.05f);
            reward_mist5.Emit.ColorStartVar = new Vector4(0,0,0,0.1f);
            reward_mist5.Emit.ScaleStart = scale;
            reward_mist5.Emit.ScaleEnd = scale;
            reward_mist5.Simulation.Fade = 1.1f;
            reward_mist5.Simulation.Wind = 40f;
            reward_mist5.Simulation.BrownianScale = 520.9f;
            reward_mist5.Simulation.WindDirection = new Vector2(10,0);

            AddChild(reward_mistNode5);
        }
    }
}
