/*
 * A carousel crystal node wrapping a sprite tile that can be held on a burner to catch fire. The
 * reset methods return it to a resting position and clear the heat state. AddHeat accumulates held
 * time and, once it passes 2.5 seconds, attaches a fire particle emitter and a looping fire sound,
 * which RemoveFireParticleEffect removes again. The heat distortion animation starts only while
 * the carousel's burner is enabled and stops only while the crystal is not on fire.
 */
namespace VelbeNix
{
	using Sce.PlayStation.Core;
	using Sce.PlayStation.Core.Graphics;
	using Sce.PlayStation.Core.Input;
	using Sce.PlayStation.HighLevel.GameEngine2D;
	using Sce.PlayStation.Core.Environment;

	using Sce.PlayStation.HighLevel.UI;
	using Sce.PlayStation.HighLevel.GameEngine2D.Base;

	public class DraggableCrystal : Node
	{
		//public statics for level editor
		public static readonly Vector2 CRYSTAL_SIZE = new Vector2(94f);
		public static readonly Vector2 CRYSTAL_TEX_PADDING = new Vector2(10f);
		public static readonly Vector2 BASE_POSITION = new Vector2(1140f,455f);
		public static readonly Vector2 BURNER_POSITION = new Vector2(1160f, 455f);

		public bool isOnFire;
		public bool isRunningHeatAnimation;
		public SpriteTile _sprite;
		public CrystalType _crystalType;
		public ParticleSystem _fireNode;
		public Particles fireNode;
		public ParticleSystem fire;
		private CarouselLayer carouselLayer;

		//--------------

		public float heatCounter;
		/// <summary>
		/// Added to the crystal type's value to pick its still tile, so type 2 uses tile 116.
		/// </summary>
		private static readonly int CRYSTAL_TEX_OFFSET = 114;

		public DraggableCrystal (SpriteTile sprite, Vector2 crystalSize, CarouselLayer carousel)
		{
			heatCounter = 0f;
			_sprite = sprite;
			_sprite.Quad.S = crystalSize;
			// Centring after sizing makes the node's position the crystal's centre.
			_sprite.CenterSprite ();
			Reset ();
			 
			AddChild (_sprite);

			carouselLayer = carousel;
		}
		
		public override void OnEnter ()
		{
		}

		public void OnPause() {
			// Snaps back to the resting place and freezes only the sprite's animation; OnResume
			// undoes this.
			this.Position = BASE_POSITION;
			this._sprite.PauseSchedulerAndActions ();

		}

		public void OnResume() {
			StopAllActions ();
			// Restarts only if the flag is clear and the burner is enabled.
			StartHeatDistortAnimation ();
			this.Position = BASE_POSITION;
			this._sprite.ResumeSchedulerAndActions ();

			
			

		}

		public void Reset ()
		{
			_sprite.StopAllActions ();
			StopAllActions();
			// Starting at scale 0 with the ScaleTo below makes the crystal grow into view over
			// 0.25 seconds.
			Scale = new Vector2(0f);
			Position = BASE_POSITION;
			RunAction(new ScaleTo(new Vector2(1f), 0.25f));
			heatCounter = 0f;
			RemoveChild(fireNode, true);
			isOnFire = false;
			isRunningHeatAnimation = false;
		}

		/// <summary>
		/// Same as Reset but puts the scale back to 1 at once, with no grow-in animation.
		/// </summary>
		public void pauseReset() {
			_sprite.StopAllActions();
			StopAllActions();
			Scale = new Vector2(0f);
			Position = BASE_POSITION;
			Scale = new Vector2(1f);
			heatCounter = 0f;
			RemoveChild(fireNode, true);
			isOnFire = false;
			isRunningHeatAnimation = false;
		}

		/// <summary>
		/// Moves to the carousel's burner spot instead of BASE_POSITION, and leaves scale and
		/// running actions as they are.
		/// </summary>
		public void PosReset() {
			Position = CarouselLayer.BURNER_POSITION;
			heatCounter = 0f;
			RemoveChild(fireNode, true);
			isOnFire = false;
			isRunningHeatAnimation = false;
		}

		public void SetCrystalType (CrystalType type)
		{
			_crystalType = type;
			TextureCache.SetTile (_sprite, CRYSTAL_TEX_OFFSET + (int)_crystalType);
		}

		public override void Update (float dt)
		{

		}

		public bool IsOnFire() {
			return isOnFire;
		}

		public void StartHeatDistortAnimation() {
			if (!isRunningHeatAnimation && carouselLayer.burnerEnabled) {
				// Each type owns a block of seven tiles: type 1 starts at tile 0, type 2 at tile
				// 7. The animation loops every half second.
				_sprite.RunAction (new TileAnimation(((int)_crystalType - 1)*7, 7, .5f, true));
				isRunningHeatAnimation = true;
			}
		}

		public void StopHeatDistortAnimation() {
			if (isRunningHeatAnimation && !isOnFire) {
				_sprite.StopAllActions ();
				// Restores the still tile, since stopping the animation leaves whichever frame was
				// last shown.
				SetCrystalType (_crystalType);
				isRunningHeatAnimation = false;
			}
		}
		//////////
		//render fire on burner after holding for 2.5 sec
		public bool AddHeat(float deltaTime){
			// At 60 frames per second this crosses 2.5 after about 151 frames of holding.
			heatCounter += deltaTime;

			// Returns true only on the one call that lights the fire; later calls return false
			// while isOnFire stays set.
			if (heatCounter > 2.5f && !isOnFire) {
				AddFireParticles ();
				AudioCache.PlayEffect ("fire.wav");
				AudioCache.SetEffectLoop ("fire.wav");
				isOnFire = true;
				AudioCache.PlayEffect ("crystalheated.wav");
				return true;
			} else {
				return false;
			}
		}

		public void AddFireParticles() {
			fireNode = new Particles (30);
			fire = fireNode.ParticleSystem;

			

			fire.TextureInfo = TextureCache.GetTextureInfo ("particle_fire.png");
			fireNode.Position = new Vector2(0,0);
			
			//additional blend mode just gonna make it look amazing
			BlendMode fireParticleBlendMode = new BlendMode (
				true, new BlendFunc (
					BlendFuncMode.Add, 
					BlendFuncFactor.SrcAlpha,
					BlendFuncFactor.One 
				)
			);
			fire.BlendMode = fireParticleBlendMode;
			
			fireNode.Schedule (
				(float dt) => { 
					// Each frame moves the emitter to the node's world position, while rendering
					// in scene space lets particles already emitted stay behind as the crystal
					// moves.
					fire.Emit.Transform = fireNode.GetWorldTransform (); 
					fire.Emit.TransformForVelocityEstimate = fireNode.GetWorldTransform (); 
					fire.RenderTransform = Director.Instance.CurrentScene.GetWorldTransform (); 
				}
			);
			
			fire.Emit.LifeSpan = 2; //fire particles last 2 seconds
			fire.Emit.LifeSpanRelVar = 1.0f;
			fire.Emit.WaitTime = 0.05f; //emits a new spark every 0.05 seconds
			// Spawn points spread by a quarter of the crystal width, 23.5 units, on each axis.
			fire.Emit.PositionVar = new Vector2 (CRYSTAL_SIZE.X/4, CRYSTAL_SIZE.X/4);
			
			//vary between red and orange with opacity
			fire.Emit.ColorStart = Colors.Red;
			fire.Emit.ColorEnd = Colors.Orange;
			
			//make them smaller as they move
			fire.Emit.ScaleStart = 60.000004f;
			fire.Emit.ScaleStartRelVar = 0.2f;
			fire.Emit.ScaleEnd = 48f;
			fire.Emit.ScaleEndRelVar = 0.2f;
			
			fire.Simulation.Wind = 10;
			fire.Simulation.WindDirection = new Vector2(-8, 0);
			
			// Without this the particle system would not update, so no particles would move.
			Scheduler.Instance.ScheduleUpdateForTarget( fireNode, 0, false );
			
			fireNode.RegisterDisposeOnExitRecursive();
			
			AddChild (fireNode);
		}
		
		public void RemoveFireParticleEffect() {
			// Only this method stops the looping fire sound; the reset methods remove the
			// particles but leave the sound playing.
			AudioCache.StopEffect ("fire.wav");
			RemoveChild (fireNode, true);
			heatCounter = 0f;
			isOnFire = false;
		}

		public override void OnExit ()
		{		
			base.OnExit ();
		}
	}

}
