/*
 * Runs one grid cell's ice block. The node's Position is the cell's resting spot, and a separate
 * sprite slides along X toward it under gravity. A hard first landing bounces once, then the
 * sprite stops and the grid is told the column. Dropped crystals change the block's type, and the
 * type picks the sprite's tile, an animation or a spinning vortex overlay. A shared overlay sprite
 * carries the shimmer and swirl, and a static sprite made on demand marks blocks that are static
 * or refuse crystals. Every State assignment goes through SetState; OnEnter must run so that
 * Update is scheduled.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.GameEngine2D;

namespace VelbeNix
{
	public class IceBlock : Node
	{
		/// <summary>
		/// Sprites are sized blockSize plus this and centered, so each one reaches half of it past
		/// its cell on every side; a 40 cell gives 46-wide sprites.
		/// </summary>
		public static readonly float SPRITE_PADDING_BLOCK = 6.0f;
		public static readonly float ANIM_CRYS_TIME = 0.4f;
		public static readonly float VORTEX_CHANGE_TIME = 3.0f;
		public static readonly float VORTEX_ROTATE_SPEED = 4.0f;
		
		public static readonly int TEX_OFFSET_CRYS = 145;
		public static readonly int TEX_OFFSET_BLOCK = 120;
		public static readonly int TEX_OFFSET_DIAMOND = 163;
		public static readonly int TEX_OFFSET_VORTEX = 156;
		public static readonly int TEX_OFFSET_SWIRL = 162;
		public static readonly int TEX_OFFSET_STATIC = 165;
		
		public static readonly int ANIM_CRYS_OFFSET = 19;
		public static readonly int ANIM_CRYS_FRAMES = 16;
		
		/// <summary>
		/// Speed of the sprite along X in units per second. Each falling update adds
		/// GamePhysics.WORLD_GRAVITY to it, and it is zeroed when the block goes inactive or stops.
		/// </summary>
		private float currentVelocity;
		
		/// <summary>
		/// Handle from AudioCache.PlayRandomSlide; it is passed to StopEffect and cleared when the
		/// block enters Stopped.
		/// </summary>
		public string currentSlide;
		public bool countdownBlock;
		public bool hasBounced;
		/// <summary>
		/// Set while SetVortex and RotateVortex are scheduled, so they are never scheduled twice;
		/// it also keeps the overlay following the sprite.
		/// </summary>
		public bool vortexRunning;

		public CIGridLayer Grid { get; private set; }

		#region  Load & Reset
		
		public IceBlock (CIGridLayer gridLayer, SpriteTile sprite, SpriteTile overlay)
		{
			if (Grid == null)
			{
				Grid = gridLayer;
			}

			this.sprite = sprite;
			this.overlaySprite = overlay;
			
			sprite.Quad.S = overlay.Quad.S = new Vector2 (Grid.blockSize + SPRITE_PADDING_BLOCK);
			sprite.CenterSprite ();
			sprite.Visible = false;
			
			// setup the shimmer effect as an overlay sprite
			overlay.CenterSprite();

			// The sequence snaps the overlay onto the sprite, plays nine tiles from 137 over 0.3
			// seconds, then rewinds the animation and parks the overlay offscreen so PlayShimmer
			// can run it again. UpdateFalling treats an offscreen overlay as idle.
			TileAnimation shimmer = new TileAnimation(137, 9, 0.3f, false);
			shimmerSequence.Add(new CallFunc(() => {
				overlaySprite.Position = sprite.Position;
			}));
			shimmerSequence.Add(shimmer);
			shimmerSequence.Add(new CallFunc(() => {
				shimmer.Reset();
				overlaySprite.Position = EffectsPlayer.POS_OFFSCREEN;
			}));

		}
		
		public override void OnEnter ()
		{
			// Without this the engine never calls Update and falling blocks never move; Reset then
			// puts the sprites into the inactive layout.
			Scheduler.Instance.ScheduleUpdateForTarget (this, 0, false);
			
			Reset ();
		}

		public void Start ()
		{
			DropBlock ();
		}
		
		public void Reset ()
		{
			State = BlockState.Inactive;
		}

		public void SetGridLocation (int column, int row)
		{
			GridLocation = new Vector2i (column, row);

			float halfSize = Grid.blockSize * .5f;
			// Columns are mirrored so column 0 sits at the right. With blockSize 40 and 6 columns,
			// column 0 gives gridOffset.X - 5 + 20 + 200 and column 5 gives gridOffset.X - 5 + 20.
			float xPos = Grid.gridOffset.X - 5 + halfSize + Grid.blockSize * (Grid.gridColumns - 1 - column);
			float yPos = Grid.gridOffset.Y + halfSize + Grid.blockSize * row;
			
			Position = new Vector2 (xPos, yPos);
			
			// An active block given a new cell falls to it from wherever its sprite is now. An
			// inactive one is reset again so that its hidden sprite takes the new row's Y.
			if(State != BlockState.Inactive)
			{
				State = BlockState.Falling;
			}
			else
			{
				Reset ();
			}
		}
		
		public override void Update (float dt)
		{
			if (!SchedulerPaused)
			{
				base.Update (dt);
				
				switch (State)
				{
					case BlockState.Falling:
					{
						UpdateFalling (dt);
						break;
					}
				}
			}
		}
		
		private void UpdateFalling (float dt)
		{
			// The step uses the velocity before this update's gravity is added, so a block dropped
			// from rest does not move on its first update.
			float spriteX = sprite.Position.X + currentVelocity * dt;
			currentVelocity += GamePhysics.WORLD_GRAVITY;

			// Blocks fall toward increasing X; reaching or passing the resting X clamps the sprite
			// there.
			if (spriteX >= Position.X)
			{
				spriteX = Position.X;
				
				// Only a first hard landing bounces. Velocity must exceed nine times gravity,
				// which from rest takes at least ten updates. The rebound flips direction scaled
				// by BLOCK_BOUNCE, and since hasBounced stays set, the next landing stops the
				// block.
				if (!hasBounced && currentVelocity > GamePhysics.WORLD_GRAVITY * 9.0f)
				{
					//Ice block hit, play sound
					AudioCache.PlayRandomHit();

					currentVelocity = -(currentVelocity * GamePhysics.BLOCK_BOUNCE);
					hasBounced = true;
				}
				else
				{
					hasBounced = false;
					// Entering Stopped snaps the sprite to Position, zeroes velocity and stops the
					// slide sound. The grid is told only when this column beats its current
					// highestBlock.
					State = BlockState.Stopped;

					if (GridLocation.X > Grid.highestBlock)
					{
						Grid.SetHighestBlock(GridLocation.X);
					}
				}
			}

			sprite.Position = new Vector2 (spriteX, Position.Y);
			
			// update the overlay sprite if it's covering the sprite
			if (overlaySprite.Position != EffectsPlayer.POS_OFFSCREEN || vortexRunning)
			{
				overlaySprite.Position = sprite.Position;
			}
			
			// staticSprite is added to the grid's render layer, so it is moved here by hand to
			// follow the sprite.
			if (staticSprite != null && staticSprite.Position != sprite.Position)
			{
				staticSprite.Position = sprite.Position;
			}
		}
		
		
		
		#endregion
		
		#region Block Type Functions
		
		// called by the main scene's touch input code
		/// <returns>true if the crystal interacts with this block</returns>
		public bool OnCrystalDropped (CrystalType crystal, bool isBurning)
		{
			// the block shouldn't interact with any crystals
			if (!CanTakeCrystal)
			{
				return false;
			}
			
			// check the block is completely stopped
			if (crystalType == CrystalType.None && State != BlockState.Inactive && Position.X - sprite.Position.X < Grid.blockSize)
			{
				// check for fire and melt the block
				if (isBurning && !IsStatic)
				{
					// Only a block with no crystal yet, not inactive, and whose sprite is less
					// than one blockSize short of its resting X gets here. Fire on a non-static
					// block hands it to the grid to melt instead of changing its type.
					Grid.RemoveBlockWithMelt(this, 3, crystal);
				}
				// update the block to a new crystal
				else if (crystal <= CrystalType.Goo)
				{
					// Types up to Goo play a 16-frame crystallizing animation whose first tile is
					// type × 16 + 19, so a type of value 2 starts at tile 51. The type is stored
					// directly and SetSpriteImage is not rerun.
					crystalType = crystal;
					sprite.RunAction (new TileAnimation (sprite, (int)crystalType * ANIM_CRYS_FRAMES + ANIM_CRYS_OFFSET, 
					                                     ANIM_CRYS_FRAMES, ANIM_CRYS_TIME, false));
				}
				// update the crystal type to a block
				else
				{
					// Later types go through SetCrystalType, which sets their tile at once.
					SetCrystalType (crystal);
				}
				
				// True is returned for a melt as well as a type change.
				return true;
			}
			
			// crystal doesn't affect block
			return false;
		}
		
		public void DropBlock ()
		{
			DropBlock (CrystalType.None);
		}

		public void DropBlock (CrystalType crystalType, bool shortDrop = false)
		{
			// Reset clears any earlier crystal, vortex schedules and static marker before the new
			// drop starts.
			Reset ();
			
			currentSlide = AudioCache.PlayRandomSlide ();
			
			this.crystalType = crystalType;
			
			// SetVortex picks a random vortex type and, through SetSpriteImage, starts the vortex
			// schedules. The SetSpriteImage call below then only sets the tile, because
			// vortexRunning is already set.
			if (crystalType == CrystalType.Vortex)
			{
				SetVortex (0);
			}
			
			SetSpriteImage ();

			// Falling makes the sprite visible; Update then slides it from its parked X to
			// Position.
			State = BlockState.Falling;
			
			Grid.OnDropBlock ();
		}
		
		public bool AddVelocity (Vector2 velocity)
		{
			// Only the X component is used. Static or inactive blocks refuse the push and return
			// false; otherwise the block enters Falling again, which also clears hasBounced.
			if (!IsStatic && State != BlockState.Inactive)
			{
				currentVelocity += velocity.X;
				State = BlockState.Falling;
				return true;
			}
			
			return false;
		}
		
		public void SetIsStatic (bool isStatic)
		{
			// done if no change
			if (isStatic == IsStatic)
			{
				return;
			}
			
			IsStatic = isStatic;
			
			// SetIsStatic and SetCanTakeCrystal share staticSprite, so either call drops the
			// marker the other made before it may add its own.
			if (staticSprite != null)
			{
				Grid.RenderLayer.RemoveChild (staticSprite, false);
				staticSprite = null;
			}
			
			if (IsStatic)
			{
				// not initialized until it's needed.
				staticSprite = TextureCache.SpriteFromFile ("game_atlas_objects.png");
				// The marker sits on the grid's render layer at the top game-object layer and is
				// sized like the block sprite.
				Grid.RenderLayer.AddChild (staticSprite, CIRenderLayer.LAYER_GAMEOBJECT_TOP);
				TextureCache.SetTile (staticSprite, TEX_OFFSET_STATIC);
				staticSprite.Quad.S = new Vector2 (Grid.blockSize + SPRITE_PADDING_BLOCK);
				staticSprite.CenterSprite ();
				
				staticSprite.Position = sprite.Position;
				staticSprite.Visible = true;
			}
		}
		
		public void SetCanTakeCrystal (bool canTakeCrystal, bool showEffect = true)
		{
			// done if no change
			if (canTakeCrystal == CanTakeCrystal)
			{
				return;
			}
			
			CanTakeCrystal = canTakeCrystal;
			
			// remove the previously added static image first
			if (staticSprite != null)
			{
				Grid.RenderLayer.RemoveChild (staticSprite, false);
				staticSprite = null;
			}
			
			// With showEffect false, a block that refuses crystals gets no marker.
			if (!canTakeCrystal)
			{
				if (showEffect)
				{
					staticSprite = TextureCache.SpriteFromFile ("game_atlas_objects.png");
					Grid.RenderLayer.AddChild (staticSprite, CIRenderLayer.LAYER_GAMEOBJECT_TOP);
					TextureCache.SetTile (staticSprite, TEX_OFFSET_STATIC);
					staticSprite.Quad.S = new Vector2 (Grid.blockSize + SPRITE_PADDING_BLOCK);
					staticSprite.CenterSprite ();
					
					staticSprite.Position = sprite.Position;
					staticSprite.Visible = true;
				}
			}
		}

		public void PlayShimmer()
		{
			// Vortex blocks use the overlay for the swirl, so no shimmer is run over it.
			if (crystalType != CrystalType.Vortex)
			{
				TextureCache.SetTile(overlaySprite, 137);
				overlaySprite.RunAction(shimmerSequence);
			}
		}
		
		protected void SetSpriteImage ()
		{
			// Stopping the sprite's actions ends any crystallizing or lightning animation before
			// the new look is set.
			sprite.StopAllActions ();
			
			switch (crystalType)
			{
			case CrystalType.None:
				overlaySprite.StopAllActions ();
				overlaySprite.Position = EffectsPlayer.POS_OFFSCREEN;

				// Next() is never negative, so plain blocks pick one of five tiles, 120 to 124;
				// diamonds below pick 163 or 164.
				TextureCache.SetTile (sprite, TEX_OFFSET_BLOCK + (CIConfig.RANDOM.Next () % 5));
				break;
				
			case CrystalType.Diamond:
				TextureCache.SetTile (sprite, TEX_OFFSET_DIAMOND + CIConfig.RANDOM.Next () % 2);
				break;
				
			case CrystalType.Lightning:
				sprite.RunAction (new TileAnimation (sprite, 125, 8, 2.0f, true));
				break;
				
			case CrystalType.Vortex:
				// SetVortex gives vortexType a value from 1 to 5, which selects tiles 157 to 161.
				TextureCache.SetTile (sprite, (int)vortexType + TEX_OFFSET_VORTEX);
				
				if (!vortexRunning)
				{
					overlaySprite.StopAllActions ();
					overlaySprite.Position = sprite.Position;

					TextureCache.SetTile (overlaySprite, TEX_OFFSET_SWIRL);

					// SetVortex repeats every VORTEX_CHANGE_TIME seconds to pick a new type, and
					// RotateVortex runs every frame to spin the overlay.
					Scheduler.Instance.Schedule (this, SetVortex, VORTEX_CHANGE_TIME, false, 0);
					Scheduler.Instance.Schedule (this, RotateVortex, 0, false, 0);
					
					vortexRunning = true;
				}
				break;
				
			default:
				TextureCache.SetTile (sprite, TEX_OFFSET_CRYS + (int)crystalType);
				break;
			}
		}

		public float getSpriteX()
		{
			return this.sprite.Position.X;
		}
		
		public void SetVortex (float dt)
		{
			// The random value from 1 to 5 is cast to CrystalType, and SetSpriteImage redraws the
			// tile.
			vortexType = (CrystalType)((CIConfig.RANDOM.Next () % 5) + 1);
			
			SetSpriteImage ();
		}
		
		public void RotateVortex (float dt)
		{
			// The overlay turns by VORTEX_ROTATE_SPEED per second of dt.
			overlaySprite.Rotate (VORTEX_ROTATE_SPEED * dt);
		}
		
		/// <summary>
		/// This runs on every State assignment, even to the current state, and the side effects
		/// happen before the backing field changes.
		/// </summary>
		private void SetState (BlockState newState)
		{
			switch (newState)
			{
			case BlockState.Inactive:
				
				sprite.StopAllActions ();
				overlaySprite.StopAllActions ();
				StopAllActions ();
				
				if (vortexRunning)
				{
					Unschedule (SetVortex);
					Unschedule (RotateVortex);
					
					overlaySprite.Angle = 0;
					vortexType = CrystalType.None;
					vortexRunning = false;
				}
				
				// The sprite is parked at X equal to minus its width, at the node's Y, so the next
				// drop starts from there.
				sprite.Position = new Vector2 ( -sprite.Quad.S.X, Position.Y);
				overlaySprite.Position = EffectsPlayer.POS_OFFSCREEN;
				
				if (staticSprite != null)
				{
					staticSprite.StopAllActions ();
					Grid.RenderLayer.RemoveChild (staticSprite, false);
					staticSprite = null;
				}
				
				sprite.Visible = false;
				crystalType = CrystalType.None;
				IsStatic = false;
				CanTakeCrystal = true;
				currentVelocity = 0;
				hasBounced = false;
				
				// With crystalType now None, this picks a fresh plain tile and parks the overlay
				// offscreen.
				SetSpriteImage ();
				break;
				
			case BlockState.Falling:
				
				hasBounced = false;
				sprite.Visible = true;
				break;
				
			case BlockState.Stopped:
				if (currentSlide != null)
				{
					AudioCache.StopEffect (currentSlide);
					currentSlide = null;
				}
				
				sprite.Position = Position;
				currentVelocity = 0;
				break;
			}
			state = newState;
		}

		public void SetCrystalType(CrystalType type)
		{
			crystalType = type;
			SetSpriteImage ();
			
			// An inactive block given a type appears at its resting spot at once, without falling.
			if (State == BlockState.Inactive)
			{
				sprite.Visible = true;
				sprite.Position = Position;
				State = BlockState.Stopped;
			}
		}
		#endregion

		#region  Properties
		public Vector2i GridLocation { get; private set; }

		public bool IsStatic { get; private set; }
		public bool CanTakeCrystal { get; private set; }
		
		public CrystalType crystalType { get; private set; }
		public CrystalType vortexType { get; private set; }
		
		public SpriteTile sprite;
		public SpriteTile overlaySprite;
		public SpriteTile staticSprite;
		
		public Sequence shimmerSequence = new Sequence();

		private BlockState state;
		public BlockState State
		{
			get { return state; }
			set { SetState (value); }
		}
		
		#endregion
	}
}
