/*
 * Shows a level-up banner: the level_up.png text and one or two digit sprites fly in from 2000
 * units on either side of the screen's center, meet there, pause, and fly back out.
 * RunLevelUpAnimation drops the previous run's digit sprites and pending actions, builds new digit
 * sprites, resets the phase flags and schedules Update. Update drives the phases from two state
 * fields. AntiGravity first slides the digits in from the right, then DropLevel drops the text in
 * from the left. Once both have stopped, a two-second delayed callback starts
 * ReverseLevelUpSequence, which moves everything back out and unschedules the node.
 */
using Sce.PlayStation.Core;  
using Sce.PlayStation.HighLevel.GameEngine2D;  
using Sce.PlayStation.HighLevel.GameEngine2D.Base;  
using Sce.PlayStation.Core.Graphics;  
using ParticleSupport;  
using System;  
using System.Collections.Generic;  
  
namespace VelbeNix  
{
	public class LevelUp:Node
    {
        /// <summary>
        /// velocityState drives the text through DropLevel and antiGravityState drives the digits
        /// through AntiGravity; in each, only the moving state does anything and Stopped ends that
        /// side.
        /// </summary>
        public VelocityState velocityState;  
        public VelocityState antiGravityState;  
        public ParticleEffectsManager ParticleEffectsManager;  
  
        /// <summary>
        /// Fraction of its arrival speed that the text keeps, reversed, when it bounces at the
        /// center.
        /// </summary>
        private float BOUNCE_VALUE = 0.3f;  
        /// <summary>
        /// Per-frame velocities: gravity is added once per Update call, not scaled by dt, and each
        /// velocity is zeroed when its sprite stops.
        /// </summary>
        private float spriteVelocity_WithGravity;  
        private float spriteVelocity_AntiGravity;  
  
        /// <summary>
        /// The first or only digit is rebuilt for every level up; sprite_LevelUp2 holds the second
        /// digit of a two-digit level.
        /// </summary>
        public SpriteUV sprite_LevelUp1;  
        public SpriteUV sprite_LevelUp2;  
        public SpriteUV sprite_LevelUp;  
  
        public enum VelocityState  {
	    Falling, Rising, Stopped  
        };  
  
        /// <summary>
        /// startReverseSeq is set by the delayed callback, runOnce keeps that callback from being
        /// queued more than once, and twoDigits makes sprite_LevelUp2 follow the first digit.
        /// </summary>
        private bool	textReturned;  
        private bool	digitsReturned;  
        private bool	startReverseSeq;  
        private bool	runOnce;  
        private bool	twoDigits;  
        private bool	emittedShards;  
  
        public LevelUp()  
        {  
            sprite_LevelUp = TextureCache.createWithSpriteFrameName("level_up.png");  
            sprite_LevelUp.Position = new Vector2(  
                CIConfig.DESIGN_RESOLUTION.X / 2 - 2000, CIConfig.DESIGN_RESOLUTION.Y / 2);  
            AddChild(sprite_LevelUp);  
        }  

        public void RunLevelUpAnimation(int level)  
        {  
            // Only lengths 1 and 2 start an animation, so levels of 100 or more do nothing.
            int len = GetIntegerLength(level);  
  
            // Drop a reverse still queued by the last level up.
            StopAllActions();

            // Clean up sprites from the last level up  
            if(sprite_LevelUp1 != null)  
            {  
                // Nulling the sprite makes the Create methods' null checks build it again for the
                // new digit.
                RemoveChild(sprite_LevelUp1, true);  
                sprite_LevelUp1 = null;  
            }  
  
            if(level > 9 && sprite_LevelUp2 != null)  
            {  
                RemoveChild(sprite_LevelUp2, true);  
                sprite_LevelUp2 = null;  
            }  

            switch(len)  
            {  
                case 1: CreateSingleLevelUp(level); break;  
                case 2: CreateDoubleLevelUp(level); break;  
            }  
        }  
  
        private int GetIntegerLength(int number)  
        {  
            // Counts the characters of the decimal text: 7 gives 1, 42 gives 2, and 100 gives 3.
            return number.ToString().Length;  
        }  
  
        private int[] SplitIntToDigits(int number)  
        {  
            List<int> _digitList = new List<int>();  
            // Digits are collected from the least significant up and then reversed: 42 collects
            // [2,4] and returns [4,2]. A number of 0 or less returns an empty array.
            while(number > 0)  
            {  
                _digitList.Add(number % 10);  
                number = number / 10;  
            }  
            _digitList.Reverse();  
            return _digitList.ToArray();  
        }  

        private void CreateSingleLevelUp(int level)  
        {  
            if(sprite_LevelUp1 == null)  
            {  
                sprite_LevelUp1 = TextureCache.createWithSpriteFrameName("level_up_" + level + ".png");  
                AddChild(sprite_LevelUp1);  
            }  
            // The text is anchored at its middle-right and the digit at its middle-left, so the
            // two meet edge to edge when both reach the screen's center X.
            sprite_LevelUp.CenterSprite(TRS.Local.MiddleRight);  
            sprite_LevelUp1.CenterSprite(TRS.Local.MiddleLeft);  
            sprite_LevelUp.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 2 - 2000, CIConfig.DESIGN_RESOLUTION.Y / 2);  
            sprite_LevelUp1.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 2 + 2000, CIConfig.DESIGN_RESOLUTION.Y / 2);  
  
            runOnce = false;  
            twoDigits = false;  
            textReturned = false;  
            digitsReturned = false;  
            startReverseSeq = false;  
  
            velocityState = VelocityState.Falling;  
            antiGravityState = VelocityState.Rising;  
            // Runs Update on this node every frame until ReverseLevelUpSequence unschedules it.
            Scheduler.Instance.ScheduleUpdateForTarget(this, 0, false);  
        }  
  
        private void CreateDoubleLevelUp(int level)  
        {  
            int[] digitArray = SplitIntToDigits(level);  
            if(sprite_LevelUp1 == null)  
            {  
                sprite_LevelUp1 = TextureCache.createWithSpriteFrameName("level_up_" + digitArray[0] + ".png");  
                AddChild(sprite_LevelUp1);  
            }  
            if(sprite_LevelUp2 == null)  
            {  
                sprite_LevelUp2 = TextureCache.createWithSpriteFrameName("level_up_" + digitArray[1] + ".png");  
                AddChild(sprite_LevelUp2);  
            }  
            sprite_LevelUp.CenterSprite(TRS.Local.MiddleRight);  
            // The first digit is anchored at its bottom-left and the second at its top-left. They
            // are placed half the combined height below and above center Y, so with two 40-unit
            // digits the first's bottom is at centerY-40 and the second's top at centerY+40.
            sprite_LevelUp1.CenterSprite(TRS.Local.BottomLeft);  
            sprite_LevelUp2.CenterSprite(TRS.Local.TopLeft);  
  
            float digitsHeight;  
            Bounds2 firstDigitBounds = sprite_LevelUp1.GetlContentLocalBounds();  
            Bounds2 secondDigitBounds = sprite_LevelUp2.GetlContentLocalBounds();  
            digitsHeight = firstDigitBounds.Size.Y + secondDigitBounds.Size.Y;  
  
            // Starts where the one-digit case does, which is also where the return ends.
            sprite_LevelUp.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 2 - 2000, CIConfig.DESIGN_RESOLUTION.Y / 2);  
            sprite_LevelUp1.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 2 + 2000, CIConfig.DESIGN_RESOLUTION.Y / 2 - digitsHeight / 2);  
            sprite_LevelUp2.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 2 + 2000, CIConfig.DESIGN_RESOLUTION.Y / 2 + digitsHeight / 2);  
  
            runOnce = false;  
            twoDigits = true;  
            textReturned = false;  
            digitsReturned = false;  
            startReverseSeq = false;  
  
            antiGravityState = VelocityState.Rising;  
            velocityState = VelocityState.Falling;  
            Scheduler.Instance.ScheduleUpdateForTarget(this, 0, false);  
        }  
  
        public void StartEmitShards()  
        {  
        }  
  
        public override void Update (float dt)  
        {  
            base.Update(dt);  
            // The digits slide in first through AntiGravity, then the text through DropLevel. Once
            // both are Stopped, a two-second delay is queued, after which the reverse phase
            // starts.
            if(velocityState == VelocityState.Stopped &&
				antiGravityState == VelocityState.Stopped)  
            {  
                // Without runOnce, a new delay Sequence would be queued on every frame while both
                // states stay Stopped.
                if(!runOnce)  
                {  
                    Sequence actions = new Sequence();  
                    actions.Add(new DelayTime(2f)); 
                    actions.Add(new CallFunc(this.StartReverseSequence)); 
                    this.RunAction(actions);  
                    runOnce = true;  
                }  
            }
		    else if(antiGravityState == VelocityState.Stopped)
		    {
		       	DropLevel(dt);
		    }
		    else
		    {
			    AntiGravity(dt);
			}
			// Called every frame, but it does nothing until StartReverseSequence sets its flag.
			ReverseLevelUpSequence();
        }  

        private void StartReverseSequence()  
        {  
            startReverseSeq = true;  
        }  

        private void ReverseLevelUpSequence()  
        {  
           
            if(startReverseSeq)  
            {  
                float textX = sprite_LevelUp.Position.X;  
                float digitsX = sprite_LevelUp1.Position.X;  
  
                // Each side moves 20 units per frame, not scaled by dt. Both were clamped to
                // center X, so 100 steps bring them back exactly to their starting X. A side
                // counts as returned only on the frame after it arrives, because the check comes
                // before the move.
                if(sprite_LevelUp.Position.X > CIConfig.DESIGN_RESOLUTION.X / 2 - 2000)  
                {  
                    textX -= 20;  
                    sprite_LevelUp.Position = new Vector2(textX, sprite_LevelUp.Position.Y);  
                }  
                else  
                {  
                    textReturned = true;  
                }  
                if(sprite_LevelUp1.Position.X < CIConfig.DESIGN_RESOLUTION.X / 2 + 2000)  
                {  
                    digitsX += 20;  
                    sprite_LevelUp1.Position = new Vector2(digitsX, sprite_LevelUp1.Position.Y);  
                    if(twoDigits)  
                    {  
                        sprite_LevelUp2.Position = new Vector2(digitsX, sprite_LevelUp2.Position.Y);  
                    }  
                }  
                else  
                {  
                    digitsReturned = true;  
                }  
                if(textReturned && digitsReturned)  
                {  
                    emittedShards = false;  
                    // Stops this node's scheduled Update until the next RunLevelUpAnimation.
                    this.UnscheduleAll();  
                }  
            }  
        }  
  
        private void DropLevel(float dt)  
        {
		    float spritex;
            switch(velocityState) 
            {  
                case VelocityState.Falling:  
                    spriteVelocity_WithGravity += GamePhysics.WORLD_GRAVITY;  
                    spritex = sprite_LevelUp.Position.X;  
                    spritex += (spriteVelocity_WithGravity * dt);  
                    // At the center the text is clamped there. If it arrives faster than 9 times
                    // WORLD_GRAVITY, it rebounds at 0.3 of that speed, reversed; otherwise it
                    // stops. For example, arriving at 20 times gravity it rebounds at 6 times,
                    // returns at roughly that speed and comes to rest. Both outcomes play a hit
                    // sound.
                    if(spritex >= CIConfig.DESIGN_RESOLUTION.X / 2)  
                    {  
                        spritex = CIConfig.DESIGN_RESOLUTION.X / 2;  
                        if(spriteVelocity_WithGravity > GamePhysics.WORLD_GRAVITY * 9)  
                        {  
                            AudioCache.PlayRandomHit();  
                            spriteVelocity_WithGravity = -(spriteVelocity_WithGravity * BOUNCE_VALUE);  
                        }  
                        else  
                        {  
                            AudioCache.PlayRandomHit();  
                            spriteVelocity_WithGravity = 0;  
                            velocityState = VelocityState.Stopped;  
                        }  
                    }  
                    sprite_LevelUp.Position = new Vector2(spritex, sprite_LevelUp.Position.Y);  
                    break;  
            }  
        }  
  
        private void AntiGravity(float dt)  
        {
          	float spritex;
            switch(antiGravityState)  
            {  
                case VelocityState.Rising:  
                    spriteVelocity_AntiGravity += GamePhysics.WORLD_GRAVITY;  
                    spritex = sprite_LevelUp1.Position.X;  
                    spritex -= (spriteVelocity_AntiGravity * dt);  
                    // The digits never bounce. At the center they are clamped and stop once their
                    // speed exceeds 9 times WORLD_GRAVITY. If they arrive slower, they stay pinned
                    // at the center while speed keeps building on later frames. No sound plays
                    // here.
                    if(spritex <= CIConfig.DESIGN_RESOLUTION.X / 2)  
                    {  
                        spritex = CIConfig.DESIGN_RESOLUTION.X / 2;  
                        if(spriteVelocity_AntiGravity > GamePhysics.WORLD_GRAVITY * 9)  
                        {  
                            spriteVelocity_AntiGravity = 0;  
                            antiGravityState = VelocityState.Stopped;  
                        }  
                    }  
                    sprite_LevelUp1.Position = new Vector2(spritex, sprite_LevelUp1.Position.Y);  
                    if(twoDigits)  
                    {  
                        sprite_LevelUp2.Position = new Vector2(spritex, sprite_LevelUp2.Position.Y);  
                    }  
                    break;  
            }             
        }  
    }  
}
