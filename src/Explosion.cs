/*
 * Builds a one-shot explosion made of three sprites per block position and removes them once the
 * animation is over. The bottom layer is tinted with a colour chosen by crystal type. The top
 * layer draws with an additive blend that multiplies the source by the colour already behind it.
 * Both layers are attached only on the last loop pass, whose pattern sprite carries the animation
 * that ends in CleanUp.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core.Graphics;

namespace VelbeNix
{
    public class Explosion : Node
    {
        public Explosion(Vector2[] blockPos, CrystalType crystalType)
        {
            // The blend result is source times destination colour plus the destination, so it
            // brightens whatever is already drawn.
            BlendMode blend = new BlendMode(true, new BlendFunc(BlendFuncMode.Add, BlendFuncFactor.DstColor, BlendFuncFactor.One));
            Vector4 colour = GetColour(crystalType);
            TextureInfo ti = TextureCache.cachedInfos["game_atlas_explosion.png"];
            SpriteList bottomLayer = new SpriteList(ti); 
            SpriteList topLayer = new SpriteList(ti);
            
            for(int i =0; i < blockPos.Length; i++)
            {
                // One random whole-degree angle from 0 to 359 is shared by all three sprites of
                // this block.
                float ranAngle   = CIConfig.RANDOM.Next(0, 360); 
                  
                ranAngle = Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.Deg2Rad(ranAngle);

                // bottom layer tween Y
                SpriteTile explosionTweenY = TextureCache.SpriteFromFile("game_atlas_explosion.png");
                explosionTweenY.Quad.S = EffectsPlayer.SIZE_EXPLOSION;
                explosionTweenY.CenterSprite();
                explosionTweenY.Position = blockPos[i];
                explosionTweenY.Rotate(ranAngle);
                bottomLayer.AddChild(explosionTweenY);
                
                // bottom layer tween X
                SpriteTile explosionTweenX = TextureCache.SpriteFromFile("game_atlas_explosion.png");
                explosionTweenX.Quad.S = EffectsPlayer.SIZE_EXPLOSION;
                explosionTweenX.CenterSprite();
                explosionTweenX.Position = blockPos[i];
                explosionTweenX.Rotate(ranAngle);
                topLayer.AddChild(explosionTweenX);

                // middle layer pattern
                SpriteTile explosionPattern = TextureCache.SpriteFromFile("game_atlas_explosion.png");
                explosionPattern.Quad.S = EffectsPlayer.SIZE_EXPLOSION;
                explosionPattern.CenterSprite();
                explosionPattern.Position = blockPos[i];
                explosionPattern.BlendMode = blend;
                explosionPattern.Rotate(ranAngle);
                topLayer.AddChild(explosionPattern);

                // The layers and the self-removing animation are set up only here, so an empty
                // blockPos array adds nothing and never calls CleanUp.
                if (i == blockPos.Length - 1)
                {
                    topLayer.BlendMode = blend;
                    bottomLayer.Color = colour;
                    AddChild(bottomLayer);
                    AddChild(topLayer);
                    
                    // Animation that destorys itself
                    Sequence action = new Sequence();
                    // Fifteen frames over 0.5 seconds gives about 0.033 seconds each, while the
                    // others use sixteen at 0.03125 seconds. All of them finish near 0.5 seconds,
                    // and CleanUp runs once this one ends.
                    action.Add(new TileAnimation(explosionPattern, 0, 15, 0.5f, false));
                    action.Add(new CallFunc(() =>
                    {
                        CleanUp();
                    }));
                    explosionPattern.RunAction(action);
                }
                else
                    explosionPattern.RunAction(new TileAnimation(explosionPattern, 0, 16, 0.5f, false));
                
                explosionTweenY.RunAction(new TileAnimation(explosionTweenY, 0, 16, 0.5f, false));
                explosionTweenX.RunAction(new TileAnimation(explosionTweenX, 0, 16, 0.5f, false));
                
            }
            
        }

        /// <summary>
        /// Blue uses its own cyan-like value; any type not listed falls back to white.
        /// </summary>
        public Vector4 GetColour(CrystalType crystalType){
           switch(crystalType){
                case CrystalType.Blue: 
                    return new Vector4(0f,0.8f,1,1);
                case CrystalType.Green:
                    return Colors.Green;
                case CrystalType.Purple: 
                    return Colors.Purple;
                case CrystalType.Red: 
                    return Colors.Red;
                case CrystalType.Yellow: 
                    return Colors.Yellow;
                default:
                    return Colors.White;
           }
         }

        public void CleanUp()
        {
            // Passing true asks the engine to clean up the removed sprites as well as detach them.
            RemoveAllChildren(true);
            OnExit();
        }
    }
}
