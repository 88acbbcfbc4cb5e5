/*
 * Shrinks a SpriteTile's width from its starting size toward zero over the given duration,
 * shifting the sprite so the shrink happens toward one side. When the time runs out, the countdown
 * restarts from the full duration, so the shrink repeats while the action runs.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.GameEngine2D;

namespace VelbeNix
{
    public class SquashAction : ActionBase
    {
        
        public SquashAction(float duration)
        {
            this.duration = duration;
            
            
        }
        
        private Vector2 StartSize;
        private Vector2 StartPosition;
        private SpriteTile sprite;
        
        private float duration, currentTime;
        
        public override void Run()
        {
            // Captures the target's starting state before the base run begins, so every Run starts
            // from the sprite's current size and position.
            Reset();
            base.Run();
            
        }
        
        public override void Update(float dt)
        {
            base.Update(dt);
            
            currentTime -= dt;
            
            // The width is proportional to the remaining time. For example, a width of 100 with
            // half the duration left gives 50.
            var newSize = StartSize.X * ( currentTime / duration);
            
            if(currentTime <= 0){
                  newSize =  StartSize.X;
                currentTime = duration;
                return;
            }
            
            sprite.Quad.S = new Vector2(newSize, StartSize.Y);
            sprite.CenterSprite();
            // Shifts right by half the lost width. For example, a start X of 50 and a width that
            // drops from 100 to 50 give X 75.
            sprite.Position =  new Vector2(StartPosition.X + (StartSize.X/2) - (newSize/2), sprite.Position.Y);
            
        }
        
        public void Reset()
        {
            // Target must be a SpriteTile, or the cast throws.
            sprite = (SpriteTile)Target;
            StartSize = sprite.Quad.S;
            StartPosition = sprite.Position;
            
            currentTime = duration;
            
        }
    }
}
