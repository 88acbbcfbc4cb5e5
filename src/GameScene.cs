/*
 * Runs one game session: OnEnter builds the scene's layers, picks a grid layer and score handler
 * by game type, and stacks them in drawing order, while the pause, resume, reset and game-over
 * methods forward those events to the layers. Shared textures, frame sheets, animations and sound
 * effects are cached once per instance, guarded by assetsCached, before any sprite is created from
 * them. SetGameSceneSprites needs RenderLayer to exist already, because it fills that layer with
 * the grid, freeze overlay, mist emitter and reward text. SpriteTileFactory is a pool that hands
 * out tiles of one texture and size, reusing recycled tiles before loading new ones.
 */
namespace VelbeNix
{
    using System.Collections.Generic;
    using System.Linq;

    using Sce.PlayStation.Core;
    using Sce.PlayStation.Core.Environment;
    using Sce.PlayStation.Core.Graphics;
    using Sce.PlayStation.Core.Input;

    using Sce.PlayStation.HighLevel.GameEngine2D;
    using Sce.PlayStation.HighLevel.GameEngine2D.Base;
    using Sce.PlayStation.HighLevel.UI;

    /// <summary>
    /// Pool of SpriteTiles for one texture, all sized alike; callers return tiles through Recycle
    /// so later GetTile calls can reuse them instead of loading from TextureCache.
    /// </summary>
    class SpriteTileFactory
    {
        string _textureName;
        /// <summary>
        /// Tiles handed back by Recycle, reused first-in first-out; empty until the first Recycle
        /// call.
        /// </summary>
        Queue<SpriteTile> _recycled;
        Vector2 _size;
        public SpriteTileFactory(string textureName, float width, float height)
        {
            _textureName = textureName;
            _recycled = new Queue<SpriteTile>();
            _size = new Vector2(width, height);
        }
        /// <summary>
        /// Returns a recycled tile when one is queued, otherwise a new one from TextureCache, and
        /// resets size, pivot, rotation, frame and visibility either way, so a reused tile looks
        /// the same as a fresh one.
        /// </summary>
        public SpriteTile GetTile()
        {
            SpriteTile tile;
            if(_recycled.Count == 0)
            {
                // load more sprite
                tile = TextureCache.SpriteFromFile(_textureName);
            }
            else
            {
                // recycle a sprite
                tile = _recycled.Dequeue();
            }

            // The size is set before CenterSprite so that the pivot is placed at the centre of the
            // new quad size.
            tile.Quad.S = _size;
            tile.CenterSprite();
            // A rotation vector of (1, 0) is an angle of zero, which clears any rotation left from
            // the tile's previous use.
            tile.Rotation = new Vector2(1.0f, 0.0f);
            tile.TileIndex1D = 0;
            tile.Visible = true;

            return (tile);
        }
        public SpriteTile GetTile(Vector2 position )
        {
            SpriteTile tile = GetTile();
            tile.Position = position;
            return (tile);
        }

        /// <summary>
        /// The overloads call GetTile first and set position and angle afterwards, because GetTile
        /// resets the rotation.
        /// </summary>
        public SpriteTile GetTile(Vector2 position, float angle )
        {
            SpriteTile tile = GetTile();
            tile.Position = position;
            // The angle is taken in degrees and turned by half a turn: 90 becomes pi/2 - pi =
            // -pi/2, and 180 becomes 0.
            tile.Angle = FMath.Radians(angle) - FMath.PI;
            return (tile);
        }

        /// <summary>
        /// Stops running actions, then hides the tile and parks it off screen before queueing it,
        /// so a pooled tile neither animates nor shows while it waits.
        /// </summary>
        public void Recycle(SpriteTile tile)
        {
            tile.StopAllActions();
            tile.Position = EffectsPlayer.POS_OFFSCREEN;
            tile.Visible = false;
            _recycled.Enqueue(tile);
        }
    }

    public class GameScene : CIScene
    {
        public CIGridLayer GridLayer { get; private set; }
        public CIRenderLayer RenderLayer { get; private set; }
        public CIScoreHandler ScoreHandler { get; private set; }
        public EffectsPlayer Effects { get; private set; }

        public CarouselLayer carouselLayer { get; private set; }
        public HUDLayer HUD { get; private set; }

        public DialogLayer dialogLayer { get; private set; }
        public GameState State { get; private set; }
        // Sprites //
        public SpriteUV sprite_FreezeOver;

        public GameType gameType;
        public int level = 1;
        public GameGoal Goal;

        public RewardText rewardText { get; set; }

        /// <summary>
        /// Full-screen darkening sprite created in OnEnter and switched on and off by DimScreen.
        /// </summary>
        static SpriteUV sprite_DimBG;
        ParticleSystem mist;

        /// <summary>
        /// Node that owns the mist particle system; getMistParticles creates it and OnExit disposes
        /// it.
        /// </summary>
        Particles mistNode;

        #region Scene Setup

        public GameScene(GameType gameType)
            : base()
        {
            State = GameState.Loading;
            this.gameType = gameType;
        }

        public GameScene(GameType gameType, int level)
            : base()
        {
            this.gameType = gameType;
            this.level = level;
        }

        /// <summary>
        /// Set to true at the end of PrecacheGeneric; OnEnter and CacheSceneAssets both check it,
        /// so caching runs at most once per instance.
        /// </summary>
        public bool assetsCached = false;

        /// <summary>
        /// The order of steps matters: assets are cached before any sprite is made from them,
        /// RenderLayer exists before SetGameSceneSprites fills it, and the Load method creates
        /// GridLayer and ScoreHandler before they are added as children.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();

            if (!assetsCached)
                PrecacheGeneric();

            RenderLayer = new CIRenderLayer();
            HUD = new HUDLayer(this);

            // Marathon is also the fallback for any other game type; only Puzzle and Challenge
            // pass level on to their grid.
            switch (gameType)
            {
            case GameType.Marathon: LoadMarathon(); break;
            case GameType.Puzzle: LoadPuzzle(); break;
            case GameType.Challenge: LoadChallenge(); break;
            default: LoadMarathon(); break;
            }

            carouselLayer = new CarouselLayer(this);
            dialogLayer = new DialogLayer(this);
            Effects = new EffectsPlayer(this);

            SetGameSceneSprites();

            // Children are added in the order they are drawn: game layers first, then the HUD, the
            // dim overlay and finally the dialog layer.
            AddChild(RenderLayer);
            AddChild(ScoreHandler);
            AddChild(GridLayer);
            AddChild(carouselLayer);
            AddChild(HUD);

            // A one-pixel black sprite centred on the screen and scaled by the design resolution,
            // so it covers the whole screen; since it is added after the HUD and before
            // dialogLayer, it darkens the game and HUD but not the dialogs.
            sprite_DimBG = TextureCache.createWithSpriteFrameName("1-px-black.png");
            sprite_DimBG.Position = CIConfig.DESIGN_RESOLUTION / 2.0f;
            sprite_DimBG.Scale = CIConfig.DESIGN_RESOLUTION;
            sprite_DimBG.Visible = false;
            AddChild(sprite_DimBG);

            AddChild(dialogLayer);

            State = GameState.Running;
        }

        /// <summary>
        /// Clears the grid before the carousel starts, so the carousel runs against an empty grid.
        /// </summary>
        public override void OnSceneLoaded()
        {
            GridLayer.Reset();
            carouselLayer.Start();
        }

        public void DimScreen(bool enabled)
        {
            if(enabled == true)
            {
                sprite_DimBG.Visible = true;
            }
            else
            {
                sprite_DimBG.Visible = false;
            }
        }

        /// <summary>
        /// Plays the freeze sound and runs a Fade action over duration seconds on the freeze
        /// overlay, whose alpha starts at 0.
        /// </summary>
        public void FreezeScreen(float duration)
        {
            AudioCache.PlayEffect("freeze.wav");
            sprite_FreezeOver.RunAction(new Fade(duration, false));
        }

        #endregion

        #region Pause/Resume
        /// <summary>
        /// State is set before the layers are paused; every layer apart from Effects is paused
        /// here.
        /// </summary>
        public void OnPause()
        {
            State = GameState.Paused;
            GridLayer.OnPause();
            ScoreHandler.OnPause();
            carouselLayer.OnPause();
            RenderLayer.OnPause();
            dialogLayer.OnPause();
            HUD.OnPause();
        }
        public void OnResume()
        {
            State = GameState.Running;
            dialogLayer.OnResume();
            GridLayer.OnResume();
            ScoreHandler.OnResume();
            carouselLayer.OnResume();
            RenderLayer.OnResume();
            HUD.OnResume();
        }
        #endregion

        public override void Update(float dt)
        {
        }

        /// <summary>
        /// Stops any freeze fade before zeroing its alpha, so a running fade cannot bring the
        /// overlay back; every layer, Effects included, is reset, and OnResume then sets State back
        /// to Running.
        /// </summary>
        public void Reset()
        {
            sprite_FreezeOver.StopAllActions();
            sprite_FreezeOver.Color.A = 0.0f;
            RenderLayer.Reset();
            dialogLayer.Reset();
            HUD.Reset();
            ScoreHandler.Reset();
            GridLayer.Reset();
            carouselLayer.Reset();
            Effects.Reset();
            OnResume();
        }

        /// <summary>
        /// Only ScoreHandler and dialogLayer receive the success flag; the grid, carousel and HUD
        /// are always passed false.
        /// </summary>
        public void OnGameOver(bool success = false)
        {
            State = GameState.GameOver;
            RenderLayer.OnGameOver();
            GridLayer.OnGameOver(false);
            ScoreHandler.OnGameOver(success);
            carouselLayer.OnGameOver(false);
            dialogLayer.OnGameOver(success);
            HUD.OnGameOver(false);
        }

        public override void CacheSceneAssets()
        { 
            if(!assetsCached)
                PrecacheGeneric();
        }
        
        /// <summary>
        /// Registers the tiled atlases, frame sheets, animations and sound effects that GameScene
        /// and its layers use by name.
        /// </summary>
        void PrecacheGeneric()
        {
            TextureCache.PrecacheTiledTexture(
                "game_atlas_explosion.png",
                6,
                7,
                1728,
                2016);

            TextureCache.PrecacheTiledTexture(
                "game_atlas_objects.png",
                19,
                9, 
                2033,
                963);

            TextureCache.PrecacheTiledTexture(
                "game_atlas_lightning.png",
                4,
                2);

            TextureCache.PrecacheSprite("particle_fire.png");

            FrameCache.addSpriteFramesWithFile("spritesheet_game", false);

            /* merged texture - from now on, please use only this smart texture object set */
            FrameCache.addSpriteFramesWithFile("spritesheet_highscore", false);
            FrameCache.addSpriteFramesWithFile("game_dialog", false);

            FrameCache.addSpriteFramesWithFile("anim_Melt", false);

            AnimationCache.addAnimation("melt-", "anim_Melt", 0, 20);
            AnimationCache.addAnimation("burner-", "anim_Burner", 1, 12);
            AnimationCache.addAnimation("twinkles-", "animTwinkle", 0, 6);

            AudioCache.LoadEffect("gem-enter.wav");
            AudioCache.LoadEffect("gem-pickup.wav");
            AudioCache.LoadEffect("gem-putback.wav");
            AudioCache.LoadEffect("gemrise.wav");
            AudioCache.LoadEffect("lightning.wav");
        
            AudioCache.LoadEffect("sfx_gameover2.wav");
            
            AudioCache.LoadEffect("cube-hit1.wav");
            AudioCache.LoadEffect("cube-hit2.wav");
            AudioCache.LoadEffect("cube-hit3.wav");
            
            AudioCache.LoadEffect("cube-hit4.wav");
            AudioCache.LoadEffect("cube-hit5.wav");
            AudioCache.LoadEffect("On-flame.wav");
            AudioCache.LoadEffect("Off-flame.wav");
            
            AudioCache.LoadEffect("cube-slidedown-1.wav");
            AudioCache.LoadEffect("cube-slidedown-2.wav");
            AudioCache.LoadEffect("cube-slidedown-3.wav");
            AudioCache.LoadEffect("cube-slidedown-4.wav");
            AudioCache.LoadEffect("cube-slidedown-5.wav");
            AudioCache.LoadEffect("pop.wav");
            AudioCache.LoadEffect("freeze.wav");
            AudioCache.LoadEffect("icepop.wav");
            AudioCache.LoadEffect("whirlwind.wav");
            
            AudioCache.LoadEffect("sfx_success.wav");
            
            AudioCache.LoadEffect("tick6.wav");
            AudioCache.LoadEffect("tick1.wav");
            AudioCache.LoadEffect("tick2.wav");
            AudioCache.LoadEffect("tick3.wav");
            AudioCache.LoadEffect("tick4.wav");
            AudioCache.LoadEffect("tick5.wav");
            
            AudioCache.LoadEffect("fire.wav");
            AudioCache.LoadEffect("Flame-whoosh.wav");
            
            // Voice clips are chosen by the user settings read at caching time; as assetsCached
            // stays true afterwards, changing these settings does not reload the clips on this
            // instance.
            if(UserDefault.GetBoolForKey(UserDefault.VOICES_ENABLED))
            {
                if(UserDefault.GetBoolForKey(UserDefault.VOICES_MALE))
                {
                    AudioCache.LoadEffect("vox_brilliant.wav");
                    AudioCache.LoadEffect("vox_excellent.wav");
                    AudioCache.LoadEffect("vox_fantastic.wav");
                    AudioCache.LoadEffect("vox_insane.wav");
                    AudioCache.LoadEffect("vox_hurry.wav");
                    AudioCache.LoadEffect("vox_unlucky.wav");
                    AudioCache.LoadEffect("vox_great.wav");
                    AudioCache.LoadEffect("vox_wicked.wav");
                    AudioCache.LoadEffect("vox_unstoppable.wav");
                }
                else
                {
                    AudioCache.LoadEffect("vox_brilliant_female.wav");
                    AudioCache.LoadEffect("vox_excellent_female.wav");
                    AudioCache.LoadEffect("vox_fantastic_female.wav");
                    AudioCache.LoadEffect("vox_insane_female.wav");
                    AudioCache.LoadEffect("vox_unlucky_female.wav");
                    AudioCache.LoadEffect("vox_wicked_female.wav");
                    AudioCache.LoadEffect("vox_hurry_female.wav");
                    AudioCache.LoadEffect("vox_cool_female.wav");
                }
            }

            assetsCached = true;
        }

        /// <summary>
        /// Drops the named game textures from TextureCache.
        /// </summary>
        void UnCacheGeneric()
        {
            TextureCache.RemoveCachedTexture("spritesheet_game");
            TextureCache.RemoveCachedTexture("game_dialog");
            TextureCache.RemoveCachedTexture("game_atlas_explosion.png");
            TextureCache.RemoveCachedTexture("game_bg_marathon.png");
            TextureCache.RemoveCachedTexture("game_atlas_objects.png");
            TextureCache.RemoveCachedTexture("spritesheet_highscore.png");
            TextureCache.RemoveCachedTexture("game_atlas_lightning.png");
        }

        /// <summary>
        /// Each Load method creates a new score handler and a grid layer for its mode.
        /// </summary>
        void LoadMarathon()
        {
            ScoreHandler = new CIScoreHandler(this);
            GridLayer = new MarathonGridLayer(this);
        }

        void LoadPuzzle()
        {
            ScoreHandler = new CIScoreHandler(this);
            GridLayer = new PuzzleGridLayer(this, level);
        }

        void LoadChallenge()
        {
            ScoreHandler = new CIScoreHandler(this);
            GridLayer = new ChallengeGridLayer(this, level);
        }

        //DEF: Creates or Sets the required sprites at correct screen position for the current scene.
        void SetGameSceneSprites()
        {
            // The grid is centred horizontally and set 3 units below the vertical centre.
            SpriteUV spriteGrid = TextureCache.createWithSpriteFrameName("grid.png");
            spriteGrid.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X/2.0f, CIConfig.DESIGN_RESOLUTION.Y/2.0f - 3.0f); // HACK - 03/06/14
            spriteGrid.CenterSprite();

            sprite_FreezeOver = TextureCache.createWithSpriteFrameName("freeze_over.png");
            sprite_FreezeOver.Color.A = 0;
            // The freeze overlay shares the grid's position, and its alpha of 0 keeps it invisible
            // until FreezeScreen fades it.
            sprite_FreezeOver.Position = spriteGrid.Position;

            SpriteUV spriteBorder = TextureCache.createWithSpriteFrameName("border.png");
            // The border is anchored at its bottom-left corner, so its position of (0, 50) places
            // that corner 50 units above the bottom-left of the screen.
            spriteBorder.CenterSprite(TRS.Local.BottomLeft);
            spriteBorder.Position = new Vector2(0, 50);

            getMistParticles();

            rewardText = new RewardText();

            // Registers the mist node with the scheduler at priority 0, not paused, so its
            // particle system is updated.
            Scheduler.Instance.ScheduleUpdateForTarget(mistNode, 0, false);

            // The layer constants decide drawing order inside RenderLayer: the grid at the bottom
            // of the background, and the freeze overlay above the mist, reward text and border.
            RenderLayer.AddChild(spriteGrid, CIRenderLayer.LAYER_BACKGROUND_BOTTOM);
            RenderLayer.AddChild(sprite_FreezeOver, CIRenderLayer.LAYER_FOREGROUND_MID);
            RenderLayer.AddChild(mistNode, CIRenderLayer.LAYER_FOREGROUND_LOW);
            RenderLayer.AddChild(rewardText, CIRenderLayer.LAYER_FOREGROUND_LOW);

            RenderLayer.AddChild(spriteBorder, CIRenderLayer.LAYER_FOREGROUND_LOW);
        }

        /// <summary>
        /// The smoke texture is built straight from file in getMistParticles rather than taken from
        /// TextureCache, so it is disposed here together with the particle system and its node.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();
            mistNode.Dispose();

            mist.TextureInfo.Dispose();
            mist.Dispose();    
        }

        /// <summary>
        /// Moves the render, grid and carousel layers 132 units to the left.
        /// </summary>
        void DebugShiftAll()
        {
            Vector2 shift = new Vector2(-132, 0);
            RenderLayer.Position = shift;
            GridLayer.Position = shift;
            carouselLayer.Position = shift;   
        }

        /// <summary>
        /// Creates the mist emitter at the left edge, halfway up the screen, with a smoke texture
        /// and additive blending.
        /// </summary>
        void getMistParticles()
        {
            // reduced number due to ps mem. limit (original 100) (will lead to performence issues)
            mistNode = new Particles(50); 
            mist = mistNode.ParticleSystem;
            mist.TextureInfo = new TextureInfo(
                                    new Texture2D(TextureCache.FILE_PATH + "particle_smoke.png", false)
                                );

            mistNode.Position = new Vector2(10,
                                            CIConfig.DESIGN_RESOLUTION.Y / 2.0f);

            // Blending adds source times destination colour to the destination, so the smoke
            // brightens what is already drawn rather than covering it.
            BlendMode newMode = new BlendMode(true, new BlendFunc(BlendFuncMode.Add, BlendFuncFactor.DstColor, BlendFuncFactor.One));

            mist.BlendMode = newMode;

            float scale = 600;

            // Each scheduled tick copies the node's world transform to the emitter and the current
            // scene's transform to rendering, so particles follow the node; the copy is skipped
            // while the node's scheduler is paused.
            mistNode.Schedule( (dt) => {

                if (!mistNode.SchedulerPaused)
                {
                    mist.Emit.Transform = mistNode.GetWorldTransform();
                    mist.Emit.TransformForVelocityEstimate = mistNode.GetWorldTransform();
                    mist.RenderTransform = Director.Instance.CurrentScene.GetWorldTransform();
                }
            }, -1 );

            mist.Emit.LifeSpan = 2.0f;
            mist.Emit.LifeSpanRelVar = 1.0f;
            mist.Emit.WaitTime = 0.05f;
            mist.Emit.ColorStart = new Vector4(1.0f, 1.0f, 1.0f, 0.05f);
            mist.Emit.ColorStartVar = new Vector4(0.0f, 0.0f, 0.0f, 0.1f);
            // Vertical position variance of half the design height spreads emission up and down
            // from the mid-line where the node sits.
            mist.Emit.PositionVar = new Vector2(0, CIConfig.DESIGN_RESOLUTION.Y / 2.0f);
            mist.Emit.ScaleStart = scale;
            mist.Simulation.Fade = 0.8f;
            mist.Simulation.Wind = 10;
            // Wind pushes the particles to the right, away from the left-edge emitter.
            mist.Simulation.WindDirection = new Vector2(10, 0);
        }

    }

}
