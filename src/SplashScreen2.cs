/*
 * First of the chained splash scenes. On construction it sets the saved volumes on first launch,
 * starts the first background track and centres a scaled logo. Once the scene is loaded, a tagged
 * three-second delay moves on to SplashScreen3. A touch released earlier cancels that delay and
 * moves on at once. OnExit disposes the logo texture and removes its cache entry.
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
    public class SplashScreen2 : CIScene
    {
        private SpriteTile sprite_TLO;
        private Boolean inTransition;
        public SplashScreen2 () {
             // ローカルデータ保存の初期化
            var hasPlayedBefore = UserDefault.GetBoolForKey(UserDefault.FIRST_PLAY);
            // This runs while FIRST_PLAY reads false. Storing true and flushing makes later
            // launches skip it, so the volumes saved by the player are kept.
            if(!hasPlayedBefore){
                AudioCache.SetBackGroundVolume(1);
                AudioCache.SetEffectVolume(1);
                
                UserDefault.SetFloatForKey( UserDefault.BGM_VOLUME, 1.0f);
                UserDefault.SetFloatForKey ( UserDefault.SFX_VOLUME, 1.0f);
                UserDefault.SetBoolForKey( UserDefault.FIRST_PLAY, true );
                UserDefault.Flush();
                
            }
            
            AudioCache.LoadBgm(0);
            AudioCache.PlayBgm(AudioCache.BgmFiles[0]);
            
            sprite_TLO = TextureCache.SpriteFromFile("splash_tlo.png");
            sprite_TLO.Scale = new Vector2(1.3f);
            sprite_TLO.Position = CIConfig.DESIGN_RESOLUTION/2;
            AddChild(sprite_TLO);
            
            this.RegisterDisposeOnExitRecursive();
            
        }
    
        public  void NextScene()
        {
            inTransition = true;
            var nextScene = new TransitionSolidFade(new SplashScreen3());
            nextScene.Duration = 3f;
            Director.Instance.ReplaceScene(nextScene);
            
        }
        
        public void NextSceneFast()
        {

            Director.Instance.ReplaceScene(new SplashScreen3());
            
        }
        
        public override void OnExit()
        {
 	        sprite_TLO.TextureInfo.Dispose();
            TextureCache.RemoveCachedTexture("splash_tlo.png");
            base.OnExit();
        }
        
        public override void OnSceneLoaded()
        {
            var seq = new Sequence();
            seq.Add(new DelayTime(3f));
            seq.Add(new CallFunc(this.NextSceneFast)); 
            // The tag lets Update stop this exact sequence, so a touch does not lead to a second
            // ReplaceScene when the delay ends.
            seq.Tag = 1;
            RunAction(seq);
            // The per-frame Update starts only here, so touches are not read until the scene has
            // loaded.
            Scheduler.Instance.ScheduleUpdateForTarget(this,0, false);
        }
        
        public override void Update (float dt)
        {
            base.Update(dt);
            
            // Touches are ignored while another scene is current, such as after the replacement
            // has begun.
            if( Director.Instance.CurrentScene != this  )
            {
                return;
            }
            
            var touch = Input2.Touch00;
            
            if( touch.Release && !inTransition)
            {
                UnscheduleUpdate();
                StopActionByTag(1);
                this.NextSceneFast();
                
            }
            
        }
    }
}
