/*
 * Second splash scene. It centres a scaled logo and, already in its constructor, starts both a
 * three-second delay leading to SplashScreenCI and its per-frame update. A touch released before
 * the delay ends stops the stored sequence and moves on at once. OnExit disposes the logo texture
 * and removes its cache entry.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.UI;


namespace VelbeNix
{
    public class SplashScreen3 : CIScene
    {
        private SpriteTile sprite_Crazy;
        private Boolean inTransition;
        /// <summary>
        /// Kept in a field so that Update can stop this exact action when a touch skips ahead.
        /// </summary>
        private Sequence seq;
        public SplashScreen3() {
   

            sprite_Crazy = TextureCache.SpriteFromFile("splash_crazy.png");
            sprite_Crazy.Scale = new Vector2(1.3f);
            sprite_Crazy.Position = CIConfig.DESIGN_RESOLUTION/2;
            AddChild(sprite_Crazy);
            
            seq = new Sequence();
            seq.Add(new DelayTime(3f));
            seq.Add(new CallFunc(this.NextSceneFast)); 
            RunAction(seq);
            
            // Update is scheduled from the constructor, so the CurrentScene check in Update keeps
            // touches from acting before this scene is current.
            Scheduler.Instance.ScheduleUpdateForTarget(this,0, false);
            
            this.RegisterDisposeOnExitRecursive();
            
        }
        
         public  void NextScene()
        {
            inTransition = true;
            var nextScene = new TransitionSolidFade(new SplashScreenCI());
            nextScene.Duration = 3f;
            Director.Instance.ReplaceScene(nextScene);
            
        }
        
        public void NextSceneFast()
        {

            Director.Instance.ReplaceScene(new SplashScreenCI());
            
        }
        
        public override void OnExit()
        {
            sprite_Crazy.TextureInfo.Dispose();
            TextureCache.RemoveCachedTexture("splash_crazy.png");
            base.OnExit();
        }
        
        
        
        public override void Update (float dt)
        {
            base.Update(dt);
            
            if( Director.Instance.CurrentScene != this  )
            {
                return;
            }
            
            var touch = Input2.Touch00;
            
            if( touch.Release && !inTransition)
            {
                UnscheduleUpdate();
                // Stopping the delay first means the queued NextSceneFast call cannot replace the
                // scene a second time.
                StopAction(seq);
                
                
                this.NextSceneFast();
                
            }
            
        }
    }
}
