/*
 * Plays a short twinkle over an ice block with two sprites running the same animation: one tinted
 * with the crystal colour, one drawn additively on top. Start places the node at the block, runs
 * both animations for two loops and registers Update with the scheduler. Update follows the block
 * while it falls and calls Stop once the block is inactive or both animations end. Stop parks the
 * node off screen and unregisters it, so the node can be started again.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace VelbeNix
{
    public class TwinkleNode : Node
    {
        SpriteUV twinkleTop = null;
        SpriteUV twinkleBottom = null;

        IceBlock block;
        /// <summary>
        /// Set by Start and cleared by Stop, matching whether Update is scheduled.
        /// </summary>
        public bool isRunning = false;

        Vector2 spriteOffset = new Vector2(0, 0);

        public TwinkleNode()
        {
            twinkleBottom = TextureCache.createWithSpriteFrameName("twinkles-0.png");
            // Rotation is a unit direction; (0,1) is a quarter turn from the default (1,0).
            twinkleBottom.Rotation = new Vector2(0f, 1f);
            twinkleBottom.CenterSprite(TRS.Local.Center);

            twinkleTop = TextureCache.createWithSpriteFrameName("twinkles-0.png");
            twinkleTop.Rotation = new Vector2(0f, 1f);
            // Only the top sprite is additive and keeps its own colour; the bottom one is tinted
            // in InitWithCrystalType.
            twinkleTop.BlendMode = new BlendMode(true, new BlendFunc(BlendFuncMode.Add, BlendFuncFactor.SrcAlpha, BlendFuncFactor.One));
            twinkleTop.CenterSprite(TRS.Local.Center);

            AddChild(twinkleBottom);
            AddChild(twinkleTop);
        }

        public void Start(IceBlock block)
        {
            isRunning = true;
            // Stored before InitWithCrystalType, which reads block.Grid, and before Update is
            // scheduled, since Update reads the block.
            this.block = block;

            InitWithCrystalType(block.crystalType);

            // Each animation lasts 0.6 s and loops twice, about 1.2 s, after which Update sees no
            // running actions and stops the node.
            UVAnimation twinkleTopAnimation = new UVAnimation("animTwinkle", 0.6f, false);
            twinkleTopAnimation.SetLoopCount(2);
            UVAnimation twinkleBottomAnimation = new UVAnimation("animTwinkle", 0.6f, false);
            twinkleBottomAnimation.SetLoopCount(2);

            Position = new Vector2(block.getSpriteX(), block.Position.Y);
            twinkleTop.RunAction(twinkleTopAnimation);
            twinkleBottom.RunAction(twinkleBottomAnimation);

            // Has Update called every frame until Stop unregisters it.
            Scheduler.Instance.ScheduleUpdateForTarget (this, 0, false);
        }

        public void Stop()
        {
            twinkleTop.StopAllActions();
            twinkleBottom.StopAllActions();

            Position = EffectsPlayer.POS_OFFSCREEN;

            Scheduler.Instance.UnscheduleUpdateForTarget(this);
            isRunning = false;
        }

        public override void Update (float dt)
        {
            // Stops as soon as the block is inactive or both animations have ended; only a falling
            // block is followed, and otherwise the twinkle stays where it started.
            if(block.State == BlockState.Inactive || twinkleTop.NumRunningActions()+twinkleBottom.NumRunningActions() == 0)
            {
                Stop();
            }
            else if( block.State == BlockState.Falling )
            {
                Position = new Vector2(block.getSpriteX(), block.Position.Y);
            }
        }

        void InitWithCrystalType(CrystalType crystalType)
        {
            spriteOffset = new Vector2(-block.Grid.blockSize/4f,block.Grid.blockSize/4f);
            Vector4 crystalColour = EffectsPlayer.GetCrystalColour(crystalType);

            // Hand-set offsets per colour move both sprites over the crystal; Goo shares Yellow's
            // value and so its offset, and any other type stays centred.
            switch (crystalType)
            {
                case CrystalType.Blue:
                    spriteOffset = new Vector2(-15,5);
                    break;
                case CrystalType.Green:
                    spriteOffset = new Vector2(-30,-2);
                    break;
                case CrystalType.Purple:
                    spriteOffset = new Vector2(-20,3);
                    break;
                case CrystalType.Red:
                    spriteOffset = new Vector2(-3,5);
                    break;
                case CrystalType.Yellow:
                    spriteOffset = new Vector2(-12,10);
                    break;
                default:
                    spriteOffset = new Vector2(0,0);
                    break;
            }


            twinkleTop.Position = spriteOffset;
            twinkleBottom.Position = spriteOffset;
            twinkleBottom.Color = crystalColour;
        }
    }
}
