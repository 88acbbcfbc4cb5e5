/*
 * Drives one button block that slides along X toward its resting Position.X under a constant
 * per-frame acceleration, then settles there after a few damped bounces. DropBlock runs Reset and
 * then SetState(Falling), which starts a slide sound and shows the sprite. The scheduled Update
 * then moves the sprite each frame while the state is Falling. A hard arrival stops the slide
 * sound, plays a hit and reflects the velocity; a soft one zeroes it and switches to Stopped.
 * AddVelocity lets explosions push a live block back into motion.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace VelbeNix
{
    public class ButtonBlock : Node
    {
        /// <summary>
        /// Fraction of the arrival speed kept on a bounce, with the sign flipped: an arrival speed
        /// of 200 leaves at -60.
        /// </summary>
        static readonly float BOUNCE_VALUE = 0.30f;
        static readonly Vector2 ButtonSize = new Vector2(147f, 147f);
       
        public float blockVelocity;

        public Vector2i gridLocation;
        
        public bool isStatic;
        public bool isHeld;
        public string currentSlide;

        public BlockState state;
        
        public SpriteUV blockSprite;

        public ButtonBlock(SpriteUV sprite, Vector2 position, float fallHeight = 600)
        {
            Position = position;
            blockSprite = sprite;
            // The sprite starts fallHeight plus one button width left of x = 0, level with its rest position.
            blockSprite.Position = new Vector2(-(fallHeight + ButtonSize.X), Position.Y);
            blockSprite.Visible = true;
            blockSprite.Quad.S = ButtonSize;
            blockSprite.CenterSprite();
            // Registers this node's Update with the scheduler at priority 0 and not paused, so the
            // motion below runs every frame.
            Scheduler.Instance.ScheduleUpdateForTarget(this, 0, false);

        }

        public override void OnEnter()
        {

        }

        public override void Update(float dt)
        {
            base.Update(dt);
            
            float newX; 

            switch (state)
            {
                case BlockState.Falling:
                    {
                        // Gravity is added once per frame without scaling by dt, while the
                        // position step below is scaled by dt.
                        blockVelocity += GamePhysics.WORLD_GRAVITY;
                        newX = blockSprite.Position.X + (blockVelocity * dt);
                        
                        // Reaching or passing the rest X clamps the sprite there, so it never
                        // overshoots, even on a large frame step.
                        if (newX >= Position.X)
                        {
                            newX = Position.X;

                            // Only arrivals faster than nine gravity steps bounce; slower ones end
                            // the fall.
                            if (blockVelocity > (GamePhysics.WORLD_GRAVITY * 9))
                            {

                                AudioCache.StopEffect(currentSlide);
                                AudioCache.PlayRandomHit();

                                blockVelocity = -(blockVelocity * BOUNCE_VALUE);
                            }
                            else
                            {
                                blockVelocity = 0;
                                SetState(BlockState.Stopped);
                            }
                        }
                        blockSprite.Position = new Vector2(newX, Position.Y);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// This hides the sprite and parks it one quad width left of x = 0, level with its rest
        /// position. The state is set directly to avoid recursing through SetState.
        /// </summary>
        public void Reset(){
            blockSprite.Visible = false;
            blockSprite.Position = new Vector2(-blockSprite.Quad.S.X, Position.Y);
            isStatic = false;
            isHeld = false;
            blockVelocity = 0;
            StopAllActions();
            state = BlockState.Inactive;
        }



        public void SetState(BlockState newState)
        {
            switch (newState)
            {
                //Inactive Blocks dormant.
                case BlockState.Inactive:
                    Reset();
                    break;
                case BlockState.Falling:
                    currentSlide = AudioCache.PlayRandomSlide();
                    blockSprite.Visible = true;
                    break;

                case BlockState.Exploding:
                    break;

                case BlockState.Melting:
                    break;
            }
            state = newState;
        }

        /// <summary>
        /// After Reset the sprite starts one quad width left of x = 0 with zero velocity, not at
        /// the constructor's fall height.
        /// </summary>
        public void DropBlock()
        {
            Reset();
            SetState(BlockState.Falling);
        }

        /// <summary>
        /// Adds velocity to the block, affected by explosions.
        /// </summary>
        /// <returns>True if affected</returns>
        /// <param name="velocity">Velocity.</param>
        public bool AddVelocity(Vector2 velocity)
        {
            // Only the X part of the push is used. The state is set directly, so no slide sound
            // starts and visibility is left unchanged; static and inactive blocks ignore the push
            // and return false.
            if (!isStatic && state != BlockState.Inactive)
            {
                blockVelocity += velocity.X;
                this.state = BlockState.Falling;
                return true;
            }
            return false;
        }
    }
}
