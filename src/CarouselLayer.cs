/*
 * Runs the crystal carousel for Clear and Challenge games. It shows a vertical tray of seven
 * crystals beside a gas burner and one draggable crystal, which the player picks up at the burner,
 * heats and drops on the grid. Initialize builds the sprites, fills the tray and starts the
 * looping gas sound. Start runs the burner animation and feeds the first crystal. Update then
 * follows the touch each frame to drag, heat and drop that crystal, and each drop the grid accepts
 * feeds the next crystal from alternating ends of the tray. The static carouselActive flag and
 * BURNER_BOUNDS are shared with the static touch test, so they describe one carousel at a time.
 */
using System;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;

namespace VelbeNix
{
    public class CarouselLayer : CILayer
    {
        public static readonly Vector2 BURNER_POSITION = new Vector2 (1215, 455);
        /// <summary>
        /// Set by StartDraggableCrystal to a box around the burner, and moved by
        /// StopDraggableCrystal to a far-off point so on-screen touches miss it.
        /// </summary>
        public static Bounds2 BURNER_BOUNDS;

        /// <summary>
        /// Seven slots; the middle slot, index 3, sits level with the burner and hands its type to
        /// the draggable crystal.
        /// </summary>
        public static int crystalTrayLength = 7;
        public static bool carouselActive = false;
        /// <summary>
        /// Flipped after each feed, so crystals are pulled alternately from the top and bottom
        /// halves of the tray.
        /// </summary>
        public bool feedSide;
        public bool crystal_dragged = false;
        /// <summary>
        /// Vertical spacing between tray slots, also the distance a new crystal slides in from.
        /// </summary>
        public float crystalOffset = 100f;
        public bool burnerEnabled = true;

        public Vector2 touchOffset = new Vector2 (0, 0);

        public Crystal[] crystalTray = new Crystal[crystalTrayLength];

        private UVAnimation myBurnerAnim;

        public CIGridLayer grid;

        public Sequence moveScale = new Sequence ();
        public DelayTime delay = new DelayTime (0.1f);

        public TextureInfo textureInfo;
        public SpriteList crystalSpriteList;
        public DraggableCrystal draggableCrystal;
        public SpriteUV trayOverlay;
        public SpriteUV burnerOverlay;
        public SpriteUV burnerOn;
        public SpriteUV burnerOff;
        public SpriteTile draggableSprite;

        /// <summary>
        /// Keeps the game-over burner animation to one run until Reset clears it.
        /// </summary>
        bool animationRun;

        public CarouselLayer (GameScene game) : base (game)
        {
            grid = Game.GridLayer;
            Initialize ();
        }

        public void Initialize ()
        {
            // Only these two game types build the carousel; any other type leaves it inactive and
            // creates none of its sprites.
            if (Game.gameType == GameType.Clear || Game.gameType == GameType.Challenge) {
                CarouselLayer.carouselActive = true;
                trayOverlay = TextureCache.createWithSpriteFrameName ("carousel_overlay.png");
                trayOverlay.CenterSprite ();
                trayOverlay.Position = CarouselLayer.BURNER_POSITION;
				
				burnerOverlay = TextureCache.createWithSpriteFrameName ("burner_overlay.png");
                burnerOverlay.CenterSprite (TRS.Local.BottomCenter);
                burnerOverlay.Rotation = new Vector2 (0, 1);
                burnerOverlay.Position = new Vector2 (CIConfig.DESIGN_RESOLUTION.X, CIConfig.DESIGN_RESOLUTION.Y / 2);
				
                burnerOn = TextureCache.createWithSpriteFrameName ("carousel_burner_off.png");
                burnerOn.CenterSprite ();
                burnerOn.Position = DraggableCrystal.BURNER_POSITION;
                // Created once and rerun by Start, Reset and SetBurnerEnabled.
                myBurnerAnim = new UVAnimation ("anim_Burner", 1f, true);

                burnerOff = TextureCache.createWithSpriteFrameName ("carousel_burner_off.png");
                burnerOff.CenterSprite ();
                burnerOff.Position = DraggableCrystal.BURNER_POSITION;
                burnerOff.Visible = false;

                // Grid block size plus padding, so the draggable crystal matches the crystals on
                // the grid.
                float crystalSide = grid.blockSize + IceBlock.SPRITE_PADDING_BLOCK;
                Vector2 crystalSize = new Vector2 (crystalSide);
                draggableSprite = TextureCache.SpriteFromFile ("game_atlas_objects.png");
                draggableCrystal = new DraggableCrystal (draggableSprite, crystalSize, this);
                // Parked offscreen until FeedCrystalFromTray gives it a type.
                draggableCrystal.Position = EffectsPlayer.POS_OFFSCREEN;

                RenderLayer.AddChild (trayOverlay, CIRenderLayer.LAYER_FOREGROUND_TOP);
                RenderLayer.AddChild (burnerOverlay, CIRenderLayer.LAYER_FOREGROUND_TOP);
                RenderLayer.AddChild (burnerOn, CIRenderLayer.LAYER_FOREGROUND_TOP);
                RenderLayer.AddChild (burnerOff, CIRenderLayer.LAYER_FOREGROUND_TOP);
                RenderLayer.AddChild (draggableCrystal, CIRenderLayer.LAYER_FLOATING_SCORE);

                // The gas loop stops again in OnExit, OnPause and OnGameOver.
                CarouselSetup ();
                AudioCache.PlayEffect ("gas_loop.wav");
                AudioCache.SetEffectLoop ("gas_loop.wav");
            } else {
                CarouselLayer.carouselActive = false;
            }
            this.RegisterDisposeOnExitRecursive();
        }

        public void CarouselSetup ()
        {
            // Sets the burner bounds and schedules Update before the tray exists.
            StartDraggableCrystal ();
            // The atlas must already be cached under this key, or the lookup throws.
            textureInfo = TextureCache.cachedInfos ["game_atlas_objects.png"];
            crystalSpriteList = new SpriteList (textureInfo);
            float crystalSide = grid.blockSize + IceBlock.SPRITE_PADDING_BLOCK;
            Vector2 crystalSize = new Vector2 (crystalSide);

            // With the burner at Y 455 and a spacing of 100, this is 155, giving slots at 155, 255
            // and so on up to 755; slot 3 lands at 455, level with the burner.
            float spriteOffset = CarouselLayer.BURNER_POSITION.Y - (crystalOffset * 3f);
            for (int i = 0; i < crystalTrayLength; i++) {
                SpriteTile s = TextureCache.SpriteFromFile ("game_atlas_objects.png");
                Crystal c = new Crystal (s, crystalSize);
                c.Position = new Vector2 (CarouselLayer.BURNER_POSITION.X, spriteOffset + (crystalOffset * i));
                // The sprite is drawn through the shared SpriteList, so it is kept at the
                // crystal's position.
                s.Position = c.Position;
                crystalTray [i] = c;
                // Batching every tray sprite in one list lets OnGameOver and Reset tint the whole
                // tray at once.
                crystalSpriteList.AddChild (s);
            }
            this.RenderLayer.AddChild (crystalSpriteList, CIRenderLayer.LAYER_FOREGROUND_MID);
        }

        /// <summary>
        /// Start first added crystal action
        /// </summary>
        public void Start ()
        {
            // Puzzle games never feed crystals, even when the carousel exists.
            if (Game.gameType != GameType.Puzzle) {
                if (burnerEnabled) {
                    burnerOn.RunAction (myBurnerAnim);
                }
                FeedCrystalFromTray ();
            }
        }

        public override void OnExit ()
        {
            base.OnExit ();
            // Clears the shared flag and stops the gas loop only if this carousel had set it.
            if (carouselActive) {
                CarouselLayer.carouselActive = false;
                AudioCache.StopEffect ("gas_loop.wav");
            }
        }

        public override void Update (float dt)
        {
            // Pausing stops both touch tracking and heating.
            if (SchedulerPaused)
                return;
            if (Input2.Touch00.Down) {
                Vector2 touchPos = ((GameScene)Director.Instance.CurrentScene).Camera.GetTouchPos (0, false);
                // Press is true only on the frame the touch begins, so a pick-up needs the finger
                // to start inside the burner bounds.
                if (Input2.Touch00.Press && !crystal_dragged && isTouchInCrystalHolder (touchPos)) {
                    // Keeps the grab point under the finger; for example, a crystal at (1215, 455)
                    // touched at (1200, 440) gives an offset of (15, 15), and the crystal then
                    // follows at the touch point plus 15.
                    touchOffset = draggableCrystal.Position - touchPos;
                    draggableCrystal.Position += touchOffset;
                    crystal_dragged = true;
                    AudioCache.PlayEffectWithRandomPitch ("gem-pickup.wav", 1.0f, 1.5f);
                }
                if (crystal_dragged) {
                    draggableCrystal.Position = touchPos + touchOffset;
                    // Heat builds only while the finger stays inside the burner bounds, and only
                    // when the burner is enabled.
                    if (isTouchInCrystalHolder (touchPos)) {
                        draggableCrystal.StartHeatDistortAnimation ();
                        if (burnerEnabled) {
                            // The whoosh and steam play only on frames where AddHeat returns true.
                            if (draggableCrystal.AddHeat (dt)) {
                                AudioCache.PlayEffect ("Flame-whoosh.wav");
                                Game.Effects.PlayCrystalDropSteam (draggableCrystal.Position, CrystalType.None);
                            }
                        }
                    } else {
                        draggableCrystal.StopHeatDistortAnimation ();
                    }
                }
            } else {
                // Runs once, on the first frame after the finger lifts while dragging.
                if (crystal_dragged) {
                    crystal_dragged = false;
                    Vector2 touchPos = ((GameScene)Director.Instance.CurrentScene).Camera.GetTouchPos (0, false);
                    // The grid decides whether to take the drop, given the crystal's type and
                    // whether it is on fire; a taken drop feeds the next crystal.
                    if (grid.OnCrystalDroppedOnGrid (touchPos, draggableCrystal._crystalType, draggableCrystal.isOnFire)) {
                        AudioCache.StopEffect ("fire.wav");
                        FeedCrystalFromTray ();
                    } else {
                        draggableCrystal.StartHeatDistortAnimation ();
                        // A refused drop slides the crystal back to its base over 0.25 seconds and
                        // removes its fire effect.
                        draggableCrystal.RunAction (new MoveTo (DraggableCrystal.BASE_POSITION, 0.25f));
                        draggableCrystal.RemoveFireParticleEffect ();
                        AudioCache.PlayEffect ("gem-putback.wav");
                    }
                }
            }
        }

        public override void OnPause ()
        {
            if (carouselActive) {
                // A crystal held by the finger keeps its position; otherwise it snaps back to the
                // base.
                if (!crystal_dragged)
                    draggableCrystal.Position = DraggableCrystal.BASE_POSITION;
                PauseAllSchedules ();
                draggableCrystal.OnPause ();
                AudioCache.StopEffect ("gas_loop.wav");
            }
        }

        public override void OnResume ()
        {
            if (carouselActive) {
                if (!crystal_dragged) {
                    // Cancels pending sprite actions so nothing moves the crystal away from the
                    // base after resuming.
                    draggableSprite.StopAllActions ();
                    draggableCrystal.Position = DraggableCrystal.BASE_POSITION;
                }
                draggableCrystal.PosReset ();
                ResumeAllSchedules ();
                draggableCrystal.OnResume ();
                draggableCrystal.StartHeatDistortAnimation ();
                AudioCache.PlayEffect ("gas_loop.wav");
                AudioCache.SetEffectLoop ("gas_loop.wav");
            }
        }

        public void StartDraggableCrystal ()
        {
            Vector2 draggableMin, draggableMax;
            // The box reaches CRYSTAL_SIZE / 1.3, about 0.77 of the crystal size, each way from
            // the burner centre, so it is about 1.54 crystal sizes across.
            draggableMin = new Vector2 (
                DraggableCrystal.BURNER_POSITION.X - (Crystal.CRYSTAL_SIZE.X / 1.3f),
                DraggableCrystal.BURNER_POSITION.Y - (Crystal.CRYSTAL_SIZE.Y / 1.3f)
            );
            draggableMax = new Vector2 (
                DraggableCrystal.BURNER_POSITION.X + (Crystal.CRYSTAL_SIZE.X / 1.3f),
                DraggableCrystal.BURNER_POSITION.Y + (Crystal.CRYSTAL_SIZE.Y / 1.3f)
            );
            CarouselLayer.BURNER_BOUNDS = new Bounds2 (draggableMin, draggableMax);
            // Paired with the unschedule in StopDraggableCrystal; Reset calls Stop before Start,
            // so the update is removed before it is scheduled again.
            Scheduler.Instance.ScheduleUpdateForTarget (this, 0, false);
        }

        public void StopDraggableCrystal ()
        {
            CarouselLayer.BURNER_BOUNDS = new Bounds2 (new Vector2 (1000000f, 1000000f));
            Scheduler.Instance.UnscheduleUpdateForTarget (this);
        }

        public void FeedCrystalFromTray ()
        {
            int direction = (feedSide) ? -1 : 1;
            int index = (feedSide) ? 0 : crystalTray.Length - 1;
            // With feedSide false, the direction is 1 and the end is 6, so slots 3, 4 and 5 each
            // take the position and type of the slot above, in that order, so slot 3 takes its
            // type before slot 4 is overwritten. With feedSide true, slots 3, 2 and 1 take from
            // the slot below.
            for (int i = 3; i != index; i += direction) {
                crystalTray [i].MoveFrom (crystalTray [i + direction].Position, direction);
                crystalTray [i].SetCrystalType (crystalTray [i + direction]._crystalType);
            }
            draggableCrystal.Reset ();
            // Slot 3 now holds the crystal shifted in, and that crystal becomes the draggable one.
            draggableCrystal.SetCrystalType (crystalTray [3]._crystalType);
            draggableCrystal.StartHeatDistortAnimation ();
            AudioCache.PlayEffect ("gemrise.wav");
            // The emptied end slot is reset and slides in from one spacing further out, above the
            // tray for slot 6 and below it for slot 0.
            Crystal c = crystalTray [index];
            c.Reset ();
            c.MoveFrom (new Vector2 (c.Position.X, c.Position.Y + (crystalOffset * direction)), direction);
            feedSide = !feedSide;
        }

        public override void OnGameOver (bool success = false)
        {
            if (Game.gameType == GameType.Puzzle) {
                return;
            }
            AudioCache.StopEffect ("gas_loop.wav");
            // Six rounds of a 0.1 second hide and a 0.1 second show make a 1.2 second flicker that
            // ends with burnerOff visible.
            if (!animationRun) {
                DelayTime delay = new DelayTime (0.1f);
                Sequence fadeSeq = new Sequence ();
                for (int i = 0; i < 6; i++) {
                    fadeSeq.Add (delay);
                    fadeSeq.Add (new CallFunc (() => { burnerOff.Visible = false; }));
                    fadeSeq.Add (delay);
                    fadeSeq.Add (new CallFunc (() => { burnerOff.Visible = true; }));
                }
                draggableCrystal.Position = DraggableCrystal.BASE_POSITION;
                // Disabling the bounds and the update stops any further pick-up after game over.
                StopDraggableCrystal ();
                burnerOff.RunAction (fadeSeq);
                crystalSpriteList.Color = Colors.Grey50;
                draggableCrystal.StopHeatDistortAnimation ();
                // The draggable crystal fades to grey over 2 seconds while the tray is greyed at
                // once.
                draggableCrystal._sprite.RunAction (new TintTo (Sce.PlayStation.HighLevel.GameEngine2D.Base.Math.SetAlpha (Colors.Grey50, 1f), 2));
                burnerOn.StopAllActions ();
                animationRun = true;
            }
        }

        public void CarouselOffMode ()
        {
            StopDraggableCrystal ();
        }

        public override void Reset ()
        {
            // Puzzle games have no carousel state to reset.
            if (Game.gameType == GameType.Puzzle)
                return;
			
            // Undoes the game-over changes: the run flag, burner visibility, tints and scheduling.
            animationRun = false;
            burnerOn.Visible = true;
            burnerOff.Visible = false;
            this.StopAllActions ();
            if (burnerEnabled) {
                burnerOn.RunAction (myBurnerAnim);
            }
            crystalSpriteList.Color = Colors.White;
            draggableCrystal._sprite.Color = Colors.White;
            for (int i = 0; i < crystalTrayLength; i++) {
                // Each tray crystal is reset, and the draggable crystal then takes the middle
                // slot's new type.
                crystalTray [i].Reset ();
            }
            draggableCrystal.pauseReset ();
            draggableCrystal.SetCrystalType (crystalTray [3]._crystalType);
            StopDraggableCrystal ();
            StartDraggableCrystal ();
            draggableCrystal.StartHeatDistortAnimation ();
        }

        public static bool isTouchInCrystalHolder (Vector2 touchPos)
        {
            // Always false while no carousel is active, so other callers need no game-type check.
            if (!CarouselLayer.carouselActive) {
                return false;
            }
            // The comparisons are strict, so a touch exactly on an edge counts as outside.
            return (touchPos.Y > CarouselLayer.BURNER_BOUNDS.Min.Y) &&
                (touchPos.Y < CarouselLayer.BURNER_BOUNDS.Max.Y) &&
                (touchPos.X > CarouselLayer.BURNER_BOUNDS.Min.X) &&
                (touchPos.X < CarouselLayer.BURNER_BOUNDS.Max.X);
        }

        public void SetBurnerEnabled (bool isEnabled)
        {
            // Acts only on a change, so the burner animation is not restarted when the state stays
            // the same.
            if (isEnabled != burnerEnabled) {
                burnerEnabled = isEnabled;
                if (burnerEnabled) {
                    burnerOn.RunAction (myBurnerAnim);
                } else {
                    burnerOn.StopAllActions ();
                }
            }
        }
    }
}
