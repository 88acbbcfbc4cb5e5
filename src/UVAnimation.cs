using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace VelbeNix
{
    /// <summary>
    /// Plays a named UV frame list from AnimationCache on a SpriteUV, with an optional number of
    /// repeats and a delay between loops measured in update calls, not seconds.
    /// </summary>
    public class UVAnimation : ActionBase{
        
        SpriteUV attached_sprite;
        
        float counter;
        float frame_time;
        float speed;
        
        bool looping;
        bool restoreFrame;
        bool spriteFound;
        
        int frame;
        int loopDelay;
        int loopDelayLeft;
        
        int runCount;
        int loopCount;
        
        TRS[] frames;

        public Vector2 pivot = TRS.Local.Center;
        public float scale = 1f;
        
        public UVAnimation(string animationName, float seconds, bool looping = false){
            this.looping = looping;
            frames = AnimationCache.dict_AnimationCache[animationName];
            // The total duration is split evenly across the frames. The animation name must exist
            // in AnimationCache or the lookup throws.
            frame_time = seconds / frames.Length;
            Reset();
        }
        
        /// <summary>
        /// Restores the original frame of the sprite.
        /// </summary>
        /// <param name="restore">True to restore the first frame when the animation stops</param>
        public void restoreOriginalFrame(bool restore)
        {
            restoreFrame = restore;
        }

        public override void Run()
        {
            base.Run();
            Reset();
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (Target == null)
                return;

            if (!spriteFound) {
                attached_sprite = (SpriteUV)Target;
                spriteFound = true;
            }

            // While the delay counter runs, the animation is frozen. The sprite is shown again
            // once fewer than 2 ticks remain.
            if (loopDelayLeft > 0) {
                loopDelayLeft --;
                if(loopDelayLeft < 2 && spriteFound)
                    attached_sprite.Visible = true;
                return;
            }

            counter += dt;

            if (counter > frame_time)
            {
                counter -= frame_time;
                frame ++;

                // Frame numbers are 1-based, so frame > Length means the last frame has had its
                // time.
                if (frame > frames.Length){

                    runCount -= 1;

                    // With no loop count set, runCount is 0. A non-looping animation therefore
                    // stops after a single pass.
                    if(!looping && runCount <= 0){
                        Stop();
                        frame = frames.Length;
                        if(restoreFrame)
                            frame = 1;
                    }else{
                        // Starting the next loop restarts the delay and hides the sprite for the
                        // delay's duration.
                        loopDelayLeft = loopDelay;
                        if (spriteFound)
                            if(loopDelayLeft > 0)
                                attached_sprite.Visible = false;
                        frame = 1;
                    }
                }
                // Right after Stop this shows the last frame, or the first frame when it is restored.
                attached_sprite.UV = frames[frame-1];
                attached_sprite.Quad.S = attached_sprite.UV.S * attached_sprite.TextureInfo.TextureSizef * scale;
                attached_sprite.CenterSprite(pivot);
            }
        }

        /// <summary>
        /// Set how many times the animation plays before stopping.
        /// </summary>
        /// <param name="runCount">Run Count</param>
		public void SetLoopCount(int runCount){
			this.runCount = runCount;
			loopCount = runCount;
		}
		
        /// <summary>
        /// Sets the interval between loops.
        /// </summary>
        /// <param name="delayTime">Delay time.</param>
		public void SetLoopDelay(int delayTime){
			loopDelay = delayTime;
			loopDelayLeft = delayTime;
		}

        /// <summary>
        /// Gets the current frame for the 
        /// </summary>
        /// <returns>The current frame number.</returns>
        public int GetCurrentFrameNum()
        {
            return frame;
        }

        /// <summary>
        /// Sets the speed of the animation.
        /// </summary>
        /// <param name="speed">Speed.</param>
        public void SetSpeed(float speed)
        {
            this.speed = speed;
        }

        /// <summary>
        /// Resets the animation.
        /// </summary>
        public void Reset()
        {
            // On the first Run, attached_sprite is still null because it is captured on the first
            // Update. The UV reset only takes effect from the second Run onward.
            runCount = loopCount;
            counter = 0;
            frame = 1;
            if (attached_sprite != null)
            {
                attached_sprite.UV = frames[0];
                attached_sprite.Quad.S = attached_sprite.UV.S * attached_sprite.TextureInfo.TextureSizef * scale;
                attached_sprite.CenterSprite(pivot);
            }
        }
    }
}
