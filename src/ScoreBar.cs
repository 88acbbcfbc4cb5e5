/*
 * Draws a vertical progress bar as two overlapping fill sprites that grow upward from barStart by
 * scaling their Y, beside three star markers that each pair an off sprite with an on sprite at the
 * same spot. Each game mode has a setup method that places the markers and stores their thresholds
 * in the star_Rank fields, and an update method that rescales the fills and shows or hides the on
 * sprites. The setup call must come before its matching update, because the updates compare
 * against those stored thresholds. The time challenge drives itself through a scheduler callback
 * every second, which takes in any pending time bonus and stops itself when no time remains.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Math = System.Math;


namespace VelbeNix
{
    
    
    
    public class ScoreBar: Node
    {
        
        /// <summary>
        /// Star thresholds set by the setup methods and read by the updates. In the time challenge
        /// they are seconds remaining; in the score challenge they are scores.
        /// </summary>
        private Int32 star_Rank1;
        private Int32 star_Rank2;
        private Int32 star_Rank3;
        /// <summary>
        /// Pending seconds that the next timer tick adds once and then clears.
        /// </summary>
        private Int32 challenge6_TimeBonus;
        /// <summary>
        /// Seconds left in the time challenge. It counts down each tick and sets the fill height.
        /// </summary>
        private Int32 challenge6_Timer;
        /// <summary>
        /// Fixed full duration, used as the divisor that maps seconds to bar height.
        /// </summary>
        private Int32 challenge6_levelTime;
        private Int32 puzzle_TargetMoves;
        /// <summary>
        /// The one X coordinate shared by the overlay, fills and markers, so they stand in a single
        /// column.
        /// </summary>
        private Int32 SCOREBAR_XPOS = 116;
        
        
        private SpriteUV sprite_BarOverlay, sprite_ScoreBar, sprite_ScoreBar2, sprite_StarOne, sprite_StarTwo, sprite_StarThree, sprite_StarOne_Hit, sprite_StarTwo_Hit, sprite_StarThree_Hit;
        
        /// <summary>
        /// The overlay's height in local units. The fill sprites scale their Y by up to this
        /// value, so a scale of barHeight means a full bar.
        /// </summary>
        private float barHeight;
        /// <summary>
        /// Y of the overlay's bottom edge and the origin for the fills and markers. The overlay is
        /// centred vertically on the design resolution, so its bottom lies half its height below
        /// the centre.
        /// </summary>
        private float barStart;
        
        public ScoreBar()
        {
            sprite_ScoreBar = TextureCache.createWithSpriteFrameName("level_up_slider_white.png");
            // A bottom-centre anchor makes Y scaling grow the fill upward from its position
            // instead of around its middle.
            sprite_ScoreBar.CenterSprite(TRS.Local.BottomCenter);
            AddChild(sprite_ScoreBar);
            
                        // The second fill is kept at the same position and scale as the first in
                        // every method, so the two draw over each other.
                        sprite_ScoreBar2 = TextureCache.createWithSpriteFrameName("level_up_slider_white.png");
            sprite_ScoreBar2.CenterSprite(TRS.Local.BottomCenter);
            AddChild(sprite_ScoreBar2);
            
            // SrcAlpha/One additive blending adds each fill's alpha-weighted colour to what is
            // already drawn, so the fills brighten the overlay rather than cover it.
            var add_blendmode = new BlendMode( true, 
                                              new Sce.PlayStation.Core.Graphics.BlendFunc( Sce.PlayStation.Core.Graphics.BlendFuncMode.Add,
                                                            Sce.PlayStation.Core.Graphics.BlendFuncFactor.SrcAlpha,
                                                            Sce.PlayStation.Core.Graphics.BlendFuncFactor.One ) );
            sprite_ScoreBar.BlendMode = add_blendmode;
            sprite_ScoreBar2.BlendMode = add_blendmode;
            
            sprite_StarOne = TextureCache.createWithSpriteFrameName("scorebarMarkerOff.png");
            // Markers stay hidden until a mode's setup method places and shows them.
            sprite_StarOne.Visible = false;
            sprite_StarOne.CenterSprite(TRS.Local.TopCenter);
            AddChild(sprite_StarOne);

            sprite_StarOne_Hit = TextureCache.createWithSpriteFrameName("scorebarMarkerOn.png");
            sprite_StarOne_Hit.Visible = false;
            sprite_StarOne_Hit.CenterSprite(TRS.Local.TopCenter);
            AddChild(sprite_StarOne_Hit);
            
            sprite_StarTwo = TextureCache.createWithSpriteFrameName("scorebarMarkerOff.png");
            sprite_StarTwo.Visible = false;
            sprite_StarTwo.CenterSprite(TRS.Local.TopCenter);
            AddChild(sprite_StarTwo);

            sprite_StarTwo_Hit = TextureCache.createWithSpriteFrameName("scorebarMarkerOn.png");
            sprite_StarTwo_Hit.Visible = false;
            sprite_StarTwo_Hit.CenterSprite(TRS.Local.TopCenter);
            AddChild(sprite_StarTwo_Hit);
            
            
            sprite_StarThree = TextureCache.createWithSpriteFrameName("scorebarMarkerOff.png");
            sprite_StarThree.Visible = false;
            sprite_StarThree.CenterSprite(TRS.Local.TopCenter);
            AddChild(sprite_StarThree);
            
            sprite_StarThree_Hit = TextureCache.createWithSpriteFrameName("scorebarMarkerOn.png");
            sprite_StarThree_Hit.Visible = false;
            sprite_StarThree_Hit.CenterSprite(TRS.Local.TopCenter);
            AddChild(sprite_StarThree_Hit);
            
            sprite_BarOverlay = TextureCache.createWithSpriteFrameName("timer_bar_overlay.png");
            sprite_BarOverlay.Position = new Vector2(SCOREBAR_XPOS, CIConfig.DESIGN_RESOLUTION.Y/2);
            AddChild(sprite_BarOverlay);
            // barHeight depends on the overlay's content size, so it can only be read once that
            // sprite exists. For example, a design height of 544 and a barHeight of 300 give a
            // barStart of 122.
            barHeight = sprite_BarOverlay.GetlContentLocalBounds().Size.Y;
            barStart = CIConfig.DESIGN_RESOLUTION.Y/2-barHeight/2;
            
            // The markers sit at Y 0 until a setup method moves them onto the bar.
            sprite_StarOne.Position = new Vector2(SCOREBAR_XPOS, 0);
            sprite_StarTwo.Position = new Vector2(SCOREBAR_XPOS, 0);
            sprite_StarThree.Position = new Vector2(SCOREBAR_XPOS, 0);
            sprite_ScoreBar.Position = new Vector2(SCOREBAR_XPOS, barStart);
            sprite_ScoreBar2.Position = sprite_ScoreBar.Position;
            
        }
        
        /// <summary>
        /// Marathon mode only sets the fill height and leaves the markers as they are.
        /// </summary>
        public void SetScoreBarMarathonMode(Int32 blocksDestroyed, Int32 blocksNeeded)
        {
            if(blocksDestroyed < blocksNeeded)
            {
                // Fill height is proportional to progress. For example, with barHeight 300,
                // blocksNeeded 50 and blocksDestroyed 10, the scale is 60. blocksNeeded of 0 gives
                // a float division by zero.
                sprite_ScoreBar.Scale =  new Vector2(1.0f, (barHeight/blocksNeeded)*blocksDestroyed);
                sprite_ScoreBar2.Scale = sprite_ScoreBar.Scale;
            }
            else
            {
                // Both fills are clamped to full here.
                sprite_ScoreBar.Scale =  new Vector2(1.0f, barHeight);
                sprite_ScoreBar2.Scale = sprite_ScoreBar.Scale;
            }
            
        }
        
        /// <summary>
        /// The scale maps starThree to two thirds of the bar, leaving headroom above it. For
        /// example, with barHeight 300 and starThree 100, each point is 2 units and star three sits
        /// at 200 above barStart.
        /// </summary>
        public void SetChallengeModeLevelCriteria(Int32 starOne, Int32 starTwo, Int32 starThree)
        {
            
            sprite_StarOne.Position = new Vector2(SCOREBAR_XPOS, (barHeight/(starThree*1.5f))* starOne + barStart);
            sprite_StarTwo.Position = new Vector2(SCOREBAR_XPOS, (barHeight/(starThree*1.5f))* starTwo + barStart);
            sprite_StarThree.Position = new Vector2(SCOREBAR_XPOS, (barHeight/(starThree*1.5f))* starThree + barStart);
            
            // Each on sprite is placed exactly over its off sprite, so showing it swaps the
            // marker's look in place.
            sprite_StarOne_Hit.Position = sprite_StarOne.Position;
            sprite_StarTwo_Hit.Position = sprite_StarTwo.Position;
            sprite_StarThree_Hit.Position = sprite_StarThree.Position;
            
            // Only the off markers are shown here. SetScoreBarChallengeMode lights the on markers
            // as each threshold is reached.
            sprite_StarOne.Visible = true;
            sprite_StarTwo.Visible = true;
            sprite_StarThree.Visible = true;
            
            // A starThree of 0 makes the scale factor infinite.
            star_Rank1 = starOne;
            star_Rank2 = starTwo;
            star_Rank3 = starThree;
        }
        
        public void SetScoreBarChallengeMode(Int32 currentScore, Int32 starThree)
        {
            // The fill only grows. A score whose fill would fall below the current scale is
            // ignored. For example, with barHeight 300 and starThree 100, a score of 60 gives 120,
            // and a later score of 50 (100) changes nothing.
            var fillScale = ( barHeight / (starThree*1.5f) )* currentScore ;
            if(sprite_ScoreBar.Scale.Y <= fillScale)
            {
                sprite_ScoreBar.Scale =  new Vector2(1.0f, (barHeight/(starThree*1.5f))*currentScore);
                sprite_ScoreBar2.Scale = sprite_ScoreBar.Scale;
                
                // In this mode the markers are only ever switched on, never hidden again.
                if(currentScore >= star_Rank1 && !sprite_StarOne_Hit.Visible){
                    sprite_StarOne_Hit.Visible = true;
                }
                if(currentScore >= star_Rank2 && !sprite_StarTwo_Hit.Visible){
                    sprite_StarTwo_Hit.Visible = true;
                }
                if(currentScore >= star_Rank3 && !sprite_StarThree_Hit.Visible){
                    sprite_StarThree_Hit.Visible = true;
                }
            }
        }
        
        /// <summary>
        /// Time-based challenge. The bar starts full, at levelDuration mapped to barHeight, drains
        /// once per scheduled second, and stars go dark as the remaining time falls below their
        /// thresholds.
        /// </summary>
        public void StartScoreBarChallengeSix(Int32 starOne, Int32 starTwo, Int32 starThree, Int32 levelDuration)
        {
            // Each marker sits at its threshold's share of the full duration. For example, with
            // barHeight 300, a duration of 60 and starOne 20, the marker is 100 above barStart.
            sprite_StarOne.Position = new Vector2(SCOREBAR_XPOS, (barHeight/(levelDuration))* starOne + barStart);
            sprite_StarTwo.Position = new Vector2(SCOREBAR_XPOS, (barHeight/(levelDuration))* starTwo + barStart);
            sprite_StarThree.Position = new Vector2(SCOREBAR_XPOS, (barHeight/(levelDuration))* starThree + barStart);
            
            sprite_StarOne_Hit.Position = sprite_StarOne.Position;
            sprite_StarTwo_Hit.Position = sprite_StarTwo.Position;
            sprite_StarThree_Hit.Position = sprite_StarThree.Position;

            sprite_StarOne.Visible = true;
            sprite_StarTwo.Visible = true;
            sprite_StarThree.Visible = true;
            
            // The on markers start lit, and the ticks turn them off as the remaining time falls.
            sprite_StarOne_Hit.Visible = true;
            sprite_StarTwo_Hit.Visible = true;
            sprite_StarThree_Hit.Visible = true;

            star_Rank1 = starOne;
            star_Rank2 = starTwo;
            star_Rank3 = starThree;
            
            // Both start at the duration. levelTime stays fixed as the scale divisor while Timer
            // counts down.
            challenge6_levelTime = levelDuration;
            challenge6_Timer = levelDuration;
            
            sprite_StarOne_Hit.Visible = true;
            sprite_StarTwo_Hit.Visible = true;
            sprite_StarThree_Hit.Visible = true;
            // Equals barHeight, a full bar, for both fills.
            sprite_ScoreBar.Scale =  new Vector2(1.0f, (barHeight/(levelDuration))* levelDuration);
            sprite_ScoreBar2.Scale = sprite_ScoreBar.Scale;
            // Runs UpdateScoreBarChallengeSix every 1 second until it unschedules itself.
            Scheduler.Instance.Schedule(this, this.UpdateScoreBarChallengeSix, 1.0f, false, 0);
        }
        
        /// <summary>
        /// The bonus is only stored until the next tick adds it. A second call before that tick
        /// replaces the value rather than adding to it.
        /// </summary>
        public void SetScoreBarChallengeSix(Int32 timeIncrease)
        {
            challenge6_TimeBonus = timeIncrease;
        }
        
        public void UpdateScoreBarChallengeSix(float dt)
        {
            // Rounding takes the whole seconds that passed, so timing jitter still subtracts 1.
            // For example, a dt of 0.98 or 1.02 subtracts 1.
            challenge6_Timer -= (Int32)Math.Round(dt);
            // The bonus is applied after the tick's subtraction. A zero or negative value is
            // neither applied nor cleared.
            if(challenge6_TimeBonus > 0)
            {
                challenge6_Timer +=  challenge6_TimeBonus;
                challenge6_TimeBonus = 0;
            }
            // If a bonus lifts Timer above levelTime, the fill is drawn taller than the overlay.
            sprite_ScoreBar.Scale =  new Vector2(1.0f, (barHeight/(challenge6_levelTime))*challenge6_Timer);
            sprite_ScoreBar2.Scale = sprite_ScoreBar.Scale;
            
            // Each star is lit while at least its threshold remains and hidden once time drops
            // below it, so a bonus can light a star again.
            if(challenge6_Timer >= star_Rank1 && !sprite_StarOne_Hit.Visible)
            {
                sprite_StarOne_Hit.Visible = true;
            }else if(challenge6_Timer < star_Rank1)
            {
                sprite_StarOne_Hit.Visible = false;
            }
            if(challenge6_Timer >= star_Rank2 && !sprite_StarTwo_Hit.Visible)
            {
                sprite_StarTwo_Hit.Visible = true;
            }else if(challenge6_Timer < star_Rank2)
            {
                sprite_StarTwo_Hit.Visible = false;
            }
            if(challenge6_Timer >= star_Rank3 && !sprite_StarThree_Hit.Visible)
            {
                sprite_StarThree_Hit.Visible = true;
            }else if(challenge6_Timer < star_Rank3)
            {
                sprite_StarThree_Hit.Visible = false;
            }
            
            // Ticking stops once no time remains. The last fill drawn is for zero seconds or less.
            if(challenge6_Timer <= 0)
            {
                Scheduler.Instance.Unschedule(this, this.UpdateScoreBarChallengeSix);
            }
        }
        
        public void SetScoreBarPuzzleMode(Int32 targetMoves)
        {
            puzzle_TargetMoves = targetMoves;
            // Reduces to barHeight/1.5, so the single marker always sits at two thirds of the bar
            // whatever the target is.
            sprite_StarOne.Position = new Vector2(SCOREBAR_XPOS, (barHeight/(targetMoves*1.5f))* targetMoves + barStart);
            
            sprite_StarOne_Hit.Position = sprite_StarOne.Position;
            
            // Both are shown, and the on marker stays lit until the moves exceed the target.
            sprite_StarOne.Visible = true;
            sprite_StarOne_Hit.Visible = true;
        }
        
        public void UpdateScoreBarPuzzleMode(Int32 currentMoves)
        {
            // The fill rises with each move and reaches the marker exactly at the target. For
            // example, a target of 10 with barHeight 300 gives 20 units per move and 200 at the
            // target.
            sprite_ScoreBar.Scale =  new Vector2(1.0f, (barHeight/(puzzle_TargetMoves*1.5f))*currentMoves);
            sprite_ScoreBar2.Scale = sprite_ScoreBar.Scale;
            
            // Once the moves pass the target, the on marker is hidden, and this method never shows
            // it again.
            if(currentMoves > puzzle_TargetMoves && sprite_StarOne_Hit.Visible){
                sprite_StarOne_Hit.Visible = false;
            }
        }
    }
}
