/*
 * Base node for game layers. It keeps the owning GameScene and its render layer, and gives
 * subclasses virtual hooks for reset, pause, resume and game over. On exit it exits and cleans up
 * each direct child before removing them all. The pause and resume helpers reach only this node
 * and its direct children, not deeper descendants.
 */
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;

namespace VelbeNix
{
    public class CILayer : Node
    {
        public CIRenderLayer RenderLayer;
        public GameScene Game;

        public CILayer(GameScene game)
        {
            // Read at construction, so the scene's RenderLayer must already be set before any
            // layer is built.
            this.RenderLayer = game.RenderLayer;
            this.Game = game;
            this.RegisterDisposeOnExitRecursive();
        }

        /// <Summary>
        /// Clean up schedules and child nodes
        /// </Summary>
        public override void OnExit ()
        {
            base.OnExit ();
            foreach (Node child in Children) {
                child.OnExit ();
                child.Cleanup ();
            }
            RemoveAllChildren (true);
        }

        public virtual void Reset ()
        {
        }

        public virtual void OnPause ()
        {
        }

        public virtual void OnResume ()
        {
        }

        public virtual void OnGameOver (bool success = false)
        {
            // The default game-over hook shows the Unlucky reward text whatever the success flag
            // is.
            Game.rewardText.PlayRewardText (RewardText.RewardWord.Unlucky, false);
        }

        protected void PauseAllSchedules ()
        {
            this.PauseSchedulerAndActions ();
            foreach (Node child in this.Children) {
                child.PauseSchedulerAndActions ();
            }
        }

        protected void ResumeAllSchedules ()
        {
            this.ResumeSchedulerAndActions ();
            foreach (Node child in this.Children) {
                child.ResumeSchedulerAndActions ();
            }
        }


    }
}
