/*
 * Animates one ice block melting for 1.2 seconds while a crystal sprite cycles through its seven
 * frames and slides toward the block, then removes the block and passes the melt on to the grid's
 * next active block. Run must come first, because its call to Reset binds the target block before
 * sprites are borrowed from the effects player. Update moves both sprites each frame and ends the
 * action when the timer runs out. OnMeltEnd and Stop both release the sprites through
 * ClearSprites.
 */
using Sce.PlayStation.Core;  
using Sce.PlayStation.HighLevel.GameEngine2D;  
using Sce.PlayStation.HighLevel.GameEngine2D.Base;  
using Sce.PlayStation.Core.Graphics;  
  
namespace VelbeNix  
{  
    public class BlockMeltAction : ActionBase  
    {
        private static readonly float MELT_DURATION = 1.2f;  
        /// <summary>
        /// Seconds each crystal frame is shown; over the 1.2-second melt this gives 16 frame steps,
        /// just over two loops of seven frames.
        /// </summary>
        private static readonly float FRAME_DURATION = 0.071428575f;  
        private static readonly int CRYSTAL_FRAMES = 7;  
  
        private int currentTile;  
        private int startTile;  
        private int endTile;  
        private int meltCount;  
        private IceBlock block;  
        private SpriteUV meltSprite;  
        private SpriteTile crystalSprite;  
        private float rotateAmount = 3.14f;  
  
        private float animTick;  
        private float timer;  
        /// <summary>
        /// Grows by MELT_DURATION per second, so it reaches about 1.44 when the melt ends; it
        /// scales how far right of the block the crystal's target lies.
        /// </summary>
        private float percentComplete;  
  
        /// <summary>
        /// Half the grid's block size, set in Reset; the melt sprite sits this far right of the
        /// block.
        /// </summary>
        private float spriteOffsetX;  
        private float crystalOffsetX;  
  
        private CrystalType crystalType;  
  
        /// <summary>
        /// Shared by every instance and flipped in each Reset, so consecutive melts spin their
        /// crystals in opposite directions.
        /// </summary>
        public static int rotateDirection = 1;  
  
        public BlockMeltAction(int meltCount, CrystalType crystalType)  
        {  
            this.meltCount = meltCount;  
            // Type value n maps to tiles (n-1)*7 through (n-1)*7+6, so value 2 gives tiles 7 to
            // 13.
            this.startTile = ((int)crystalType - 1) * CRYSTAL_FRAMES;  
            this.endTile = startTile + CRYSTAL_FRAMES - 1;  
            this.crystalType = crystalType;  
        }  
  
        public override void Run()  
        {  
            Reset();  
  
            meltSprite = block.Grid.Game.Effects.GetMeltingBlock();
            meltSprite.Position = new Vector2(block.Position.X + spriteOffsetX, block.Position.Y);
  
            crystalSprite = block.Grid.Game.Effects.GetCrystalSprite();
  
            float spriteX = block.getSpriteX();  
            // A crystal that is left of zero or right of the block's sprite is put on the block
            // with its rotation straightened; otherwise it keeps its position and slides from
            // there.
            if (crystalSprite.Position.X < 0 || crystalSprite.Position.X > spriteX)  
            {
                crystalSprite.Position = new Vector2(spriteX, block.Position.Y);  
                crystalSprite.Rotation = new Vector2(1.0f, 0);  
            }  
            crystalSprite.Visible = true;  
            TextureCache.SetTile(crystalSprite, currentTile);  
	    
            block.Grid.Game.Effects.PlayCrystalDropSteam(new Vector2(block.getSpriteX(),  
                                                                     block.Position.Y),  
                                                                     crystalType);  
            block.SetCanTakeCrystal(false, false);  
            TextureCache.SetTile(block.sprite, IceBlock.TEX_OFFSET_DIAMOND + 4);  
  
            AudioCache.PlayRandomMelt();  
            base.Run();  
        }  
  
        public override void Update(float dt)  
        {  
            base.Update(dt);  
            animTick += dt;  
            timer += dt;  
            percentComplete += MELT_DURATION * dt;  
  
            // Returns right after finishing, because the lines below use the sprite references
            // that ClearSprites has just nulled.
            if (timer >= MELT_DURATION)  
            {  
                OnMeltEnd();  
                Stop();  
                return;  
            }  
  
            if (meltSprite.Position.X - spriteOffsetX != block.getSpriteX())  
            {  
                meltSprite.Position = new Vector2(block.getSpriteX() +  
                                                    spriteOffsetX, block.Position.Y);  
            }  
  
            // Updates the crystal melt sprite's tile  
            if (animTick >= FRAME_DURATION)  
            {  
                animTick -= FRAME_DURATION;  
                currentTile++;  
                if (currentTile > endTile)  
                {  
                    currentTile = startTile;  
                }  
                TextureCache.SetTile(crystalSprite, currentTile);  
            }  
  
            // The target lies half a block times progress right of the block, and each frame the
            // crystal may advance three times that offset. With a 64-unit block at progress 0.5
            // the offset is 16 and the target is blockX+16: a crystal at blockX-100 moves to
            // blockX-52 and spins, while one within 48 of the target snaps onto it.
            crystalOffsetX = spriteOffsetX * percentComplete;  
            float crystalX = block.getSpriteX() + crystalOffsetX;  
            float spriteX = crystalSprite.Position.X + crystalOffsetX * 3;  
            // Updates the falling crystal's position  
            if (crystalX > spriteX)  
            {  
                crystalSprite.Position = new Vector2(spriteX, block.Position.Y);  
                crystalSprite.Rotate(rotateAmount * dt * rotateDirection);  
            }  
            else  
            {  
                crystalSprite.Position = new Vector2(crystalX, block.Position.Y);  
            }  
        }  
  
        // Ran at the start of the action  
        public void Reset()  
        {  
            block = (IceBlock)this.Target;  
            animTick = 0;  
            timer = 0;  
            percentComplete = 0;  
            currentTile = startTile;  
            spriteOffsetX = block.Grid.blockSize / 2f;  
            rotateDirection = -rotateDirection;  
            ClearSprites();  
        }  
  
	public void OnMeltEnd()  
        {  
            ClearSprites();  
            meltCount--;  
            // The next block is looked up from this block's grid location while this block is
            // still in the grid.
            IceBlock nextBlock = block.Grid.GetNextActiveBlock(block.GridLocation);  
            block.Grid.RemoveBlock(block);  
            block.Grid.RemoveBlockWithMelt(nextBlock, meltCount, crystalType);  
        }  
  
        public override void Stop()  
        {  
            // When Stop follows OnMeltEnd, the sprites are already cleared, so ClearSprites finds
            // null references and does nothing.
            ClearSprites();  
            base.Stop();  
        }  
  
        private void ClearSprites()  
        {  
            if (meltSprite != null)  
            {  
                meltSprite.StopAllActions();  
                meltSprite.Position = EffectsPlayer.POS_OFFSCREEN;  
                meltSprite = null;  
            }  
  
             if (crystalSprite != null)   
            {  
                crystalSprite.StopAllActions();  
                crystalSprite.Visible = false;  
                crystalSprite = null;  
            }  
        }  
    }  
}
