/*
 * Owns the pause and game-over dialogs and routes the game's pause, resume, game-over and reset
 * events to them, dimming or undimming the screen and switching background music. The dialogs are
 * created and added in OnEnter, which also schedules Update. Update opens the pause dialog through
 * the game when a tap is released in the pause corner while neither dialog is showing.
 */
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;

namespace VelbeNix
{
    public class DialogLayer : CILayer
    {
        private CIDialog pauseDialog;
        private CIDialog gameOverDialog;

        /// <summary>
        /// A region in camera touch coordinates, x 10 to 100 and y 700 to 780, that acts as the
        /// pause button.
        /// </summary>
        private Bounds2 pauseRegion = new Bounds2 (new Vector2 (10f, 700f), new Vector2 (100f, 780f));

        public DialogLayer (GameScene game) : base (game)
        {
        }

        public override void OnEnter ()
        {
            pauseDialog = new PauseDialog (Game);
            gameOverDialog = new GameoverDialog (Game);
            this.AddChild (pauseDialog);
            this.AddChild (gameOverDialog);
            // A centred pivot placed at half the design resolution, (640, 450), puts the dialogs
            // in the middle of the screen.
            this.Pivot = new Vector2 (0.5f);
            this.Position = CIConfig.DESIGN_RESOLUTION / 2f;
            base.OnEnter ();
            Scheduler.Instance.ScheduleUpdateForTarget (this, 0, false);
        }

        public override void Update (float dt)
        {
            // Taps are ignored while any dialog is open, so pause cannot be triggered again behind
            // it.
            if (pauseDialog.isShowing || gameOverDialog.isShowing)
                return;
            Vector2 cameraTouchPos = ((GameScene)Director.Instance.CurrentScene).Camera.GetTouchPos (0, false);
            // Release triggers the pause when the finger lifts, not when it lands.
            if (Input2.Touch00.Release && pauseRegion.IsInside (cameraTouchPos)) {
                Game.OnPause ();
            }
        }

        public override void OnPause ()
        {
            Game.DimScreen (true);
            // Closes the game-over dialog so that only the pause dialog shows.
            if (gameOverDialog.isShowing)
                gameOverDialog.CloseDialog ();
            AudioCache.PauseBgm ();
            pauseDialog.OpenDialog (false);
        }

        public override void OnResume ()
        {
            AudioCache.ResumeBgm ();
            // Resuming reuses Reset to undim the screen and close any open dialog.
            Reset ();
        }

        public override void OnGameOver (bool success)
        {
            Game.DimScreen (true);
            // Closes the pause dialog so that only the game-over dialog shows.
            if (pauseDialog.isShowing)
                pauseDialog.CloseDialog ();
            AudioCache.StopBgm ();
            AudioCache.LoadBgm (0);
            if (success) {
                AudioCache.PlayEffect ("sfx_success.wav");
                AudioCache.PlayBgm (AudioCache.BgmFiles [2]);	// Play success music
            } else {
                AudioCache.PlayEffect ("sfx_gameover2.wav");
                AudioCache.PlayBgm (AudioCache.BgmFiles [1]);	// Play game over music
            }
            gameOverDialog.OpenDialog (success);
            // The base call adds the reward text after the dialog opens.
            base.OnGameOver (success);
        }

        public override void Reset ()
        {
            Game.DimScreen (false);
            if (pauseDialog.isShowing)
                pauseDialog.CloseDialog ();
            if (gameOverDialog.isShowing)
                gameOverDialog.CloseDialog ();
        }
    }
}
