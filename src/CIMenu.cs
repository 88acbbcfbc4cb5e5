/*
 * Sets up a menu scene with a background image on the right, a back arrow and a drifting smoke
 * layer, and tears the smoke down again on exit. OnEnter loads both sprite sheets before building
 * sprites from their frame names, then builds the particle node through getMistParticles, which
 * also fills the shared smoke field that OnExit disposes. CheckBackTouch is not called within this
 * class, so a caller must run it for the arrow to react; a release on the arrow plays a sound and
 * then runs the overridable OnBackTouched.
 */
#region Using Statements

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

#endregion

namespace VelbeNix
{    
    public class CIMenu : CIScene
    {
        private Particles smokeNode;
        private ParticleSystem smoke;
        public SpriteUV sprite_Background;
        public SpriteUV sprite_MenuBack;
        
		public CIMenu(string title = ""):base()
		{
			
		}
		
		public override void OnEnter()
		{
			FrameCache.addSpriteFramesWithFile("spritesheet_menu", false);

			FrameCache.addSpriteFramesWithFile("spritesheet_game", false);
			
			sprite_Background = TextureCache.createWithSpriteFrameName("Crystals_Bottom.png");
			sprite_Background.CenterSprite();
			// The sprite is centred, so subtracting half its width puts its right edge on the
			// screen's right edge; a 400-wide sprite with a 960-wide design resolution is centred
			// at x=760.
			sprite_Background.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X - sprite_Background.GetlContentLocalBounds().Size.X/2, 
			                                         CIConfig.DESIGN_RESOLUTION.Y/2);
			
			sprite_MenuBack = TextureCache.createWithSpriteFrameName("white_back_arrow.png");
			sprite_MenuBack.CenterSprite();
			// Adding half the quad size to a centred sprite places its lower-left corner at (960,
			// 155).
			sprite_MenuBack.Position = new Vector2(960+sprite_MenuBack.Quad.S.X/2, 155+sprite_MenuBack.Quad.S.Y/2);
			
			smokeNode = getMistParticles();
			
			AddChild(sprite_MenuBack, -1);
			AddChild(sprite_Background, -5);
			AddChild(smokeNode, -5);
			
			// Without this scheduled update the particle node would not simulate.
			Scheduler.Instance.ScheduleUpdateForTarget(smokeNode, 0, false);
			
			base.OnEnter();

			RegisterDisposeOnExitRecursive();
		}
		
		public override void OnExit()
		{
			smokeNode.Dispose();
			smoke.TextureInfo.Dispose();
			smoke.Dispose();
			
			base.OnExit();
		}

		public void CheckBackTouch()
		{
			Vector2 touchPos = Director.Instance.CurrentScene.Camera.GetTouchPos();

			if(Input2.Touch00.Down)
			{
				// The arrow enlarges only when a touch begins within 15 units of its bounds.
				if(Input2.Touch00.Press && Support.IsPointInPaddedBounds(sprite_MenuBack, touchPos, 15f))
				{
					sprite_MenuBack.Scale = new Vector2 (1.2f);
				}
			}
			else if(Input2.Touch00.Release)
			{
				// Any release resets the scale, but only a release near the arrow triggers
				// navigation.
				if (Support.IsPointInPaddedBounds(sprite_MenuBack, touchPos, 15f)) 
				{
					AudioCache.PlayEffect("gem-pickup.wav");
					OnBackTouched();
				}
				sprite_MenuBack.Scale = new Vector2 (1f);
			}
		}

		public virtual void OnBackTouched()
		{
			Director.Instance.ReplaceScene(new MenuScreen(false));
		}
		
		private Particles getMistParticles()
		{
			// The node is created with a capacity of 50 particles.
			smokeNode = new Particles(50);
			RegisterDisposeOnExit(smokeNode);
			
			smoke = smokeNode.ParticleSystem;
			smoke.TextureInfo = new TextureInfo(new Texture2D(TextureCache.FILE_PATH + "particle_smoke.png", false));
			
			smokeNode.Position = new Vector2(100, CIConfig.DESIGN_RESOLUTION.Y/2);
			
			float smokeScale = 500f;
			
			// This callback will be called before the scheduled update
			smokeNode.Schedule((float dt) => 
			                   {
				// Copying the node's world transform each frame keeps emission tied to wherever
				// the node sits.
				smoke.Emit.Transform = smokeNode.GetWorldTransform();
				smoke.Emit.TransformForVelocityEstimate = smokeNode.GetWorldTransform();
				smoke.RenderTransform = Director.Instance.CurrentScene.GetWorldTransform();
			});
			
			// Setup emitter and generated particles
			smoke.Emit.LifeSpan = 5f;
			smoke.Emit.LifeSpanRelVar = 0.6f;
			smoke.Emit.WaitTime = 0.05f;
			smoke.Emit.ColorStart = new Vector4(1f, 1f, 1f, 0.3f);
			smoke.Emit.ColorEnd = new Vector4(1f, 1f, 1f, 0.1f);
			smoke.Emit.ColorStartVar = new Vector4(0f, 0f, 0f, 0.4f);
			// A vertical spread of half the screen height around the centred node lets smoke spawn
			// from bottom to top.
			smoke.Emit.PositionVar = new Vector2(0f, CIConfig.DESIGN_RESOLUTION.Y/2);
			smoke.Emit.ScaleStart = smokeScale;
			
			// Setup simulator
			smoke.Simulation.Fade = 0.8f;
			smoke.Simulation.Wind = 10f;
			smoke.Simulation.WindDirection = new Vector2( 10, 0);
			
			RegisterDisposeOnExit(smoke);
			
			return smokeNode;
		}
    }
}
