using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace VelbeNix
{
    /// <summary>
    /// Steps a SpriteTile through consecutive tile indices startTile to startTile+numFrames-1, one
    /// step per duration/numFrames seconds.
    /// </summary>
    public class TileAnimation : ActionBase{
        int currentTile;
        int startTile;
        int endTile;
        float frameDuration;
        float timer;
        bool looping;

        public TileAnimation(SpriteTile sprite, int startTile, int numFrames, float duration, bool looping) : this(startTile, numFrames, duration, looping)
        {
        }
        
        /// <summary>
        /// Creates an animation cycle for the selected sprite where it loops through a set of tiled textures. updating tiles at a rensponable interval set by the total number of frames and duration of the animation
        /// </summary>
        /// <param name="startTile">Specified Tile to start the animation.</param>
        /// <param name="numFrames">total number of tiles used for the current animation </param>
        /// <param name="duration">total duration of animation</param>
        /// <param name="looping">is the animation looping</param>
        public TileAnimation(int startTile, int numFrames, float duration, bool looping)
        {
            this.startTile = currentTile = startTile;
            this.looping = looping;
            this.endTile = startTile + (numFrames - 1);
            // numFrames must be non-zero. With 16 frames over 0.5 s, each frame lasts 0.03125 s.
            this.frameDuration = duration / numFrames;
        }

        public override void Run()
        {
            base.Run();
            Reset();
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            timer += dt;

            // Only one tile advances per update, even if dt covers several frames. The leftover
            // time is carried over in the timer.
            if (timer >= frameDuration)
            {
                timer -= frameDuration;
                currentTile++;

                if (currentTile > endTile){
                    if(!looping){
                        Stop();
                        return;
                    }else{
                        currentTile = startTile;
                    }
                }

                // The Target must be a SpriteTile, or this cast throws.
                TextureCache.SetTile((SpriteTile)Target, currentTile);
                
            }
        }

        public void setDuration(float duration){
            // Divides by the frame count, as the constructor does.
            frameDuration = duration / (endTile - startTile + 1);
        }

        public void Reset()
        {
            timer = 0;
            currentTile = startTile;
        }
    }
}
