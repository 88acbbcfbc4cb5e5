/*
 * Builds and drives an in-game dialog: a background, a title and four square buttons in a column,
 * slid on and off screen by move actions. The constructor precomputes the button slots, OnEnter
 * creates the sprites and OnExit removes them again, so the methods that touch sprites only work
 * between those two calls. SetOffOnPositions must run before OpenDialog or CloseDialog, because it
 * is the only place the in and out actions are assigned. CheckButtonPress enlarges a button on
 * touch press and on release acts on the GameScene: it resumes, resets, advances a level or
 * replaces the scene.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace VelbeNix
{
		public class CIDialog : Node
		{
				/// <summary>
				/// Scene that every button action reads or changes, such as its state, game type,
				/// level and score handler.
				/// </summary>
				protected readonly GameScene Game;

				protected ActionBase inAction;
				protected ActionBase outAction;
			
				protected SpriteUV sprite_Background;
				protected SpriteUV sprite_Title;	
				protected SpriteUV sprite_ButtonHome;
				protected SpriteUV sprite_ButtonShare;
				protected SpriteUV sprite_ButtonContinue;
				protected SpriteUV sprite_ButtonReset;
				
				protected SpriteList spriteList_GameDialog;

				/// <summary>
				/// Set only by SetNextButtonEnabled; it decides whether releasing continue retries
				/// the level or moves to the next one.
				/// </summary>
				protected bool nextLevelActive = false;
				protected bool twitterShowing = false;
				protected bool twitterAdded = false;
			
				/// <summary>
				/// Set true by OpenDialog and false by CloseDialog as soon as the move starts, not
				/// when it finishes.
				/// </summary>
				public bool isShowing = false;

				protected readonly float DIALOG_PADDING = 35.0f;
				/// <summary>
				/// Four slots, used in CreateButtons in the order home, share, retry, continue, and
				/// filled once in the constructor.
				/// </summary>
				protected readonly Vector2[] BUTTON_POSITIONS = new Vector2[4];
				protected readonly Vector2 OFFSCREEN_POSITION = new Vector2 (-1000.0f);
				protected readonly Vector2 DIALOG_SIZE = new Vector2 (853.0f, 668.0f);
				protected readonly Vector2 BUTTON_SIZE = new Vector2 (122.0f);
			
				public CIDialog (GameScene game)
				{
						Game = game;
						
						// Buttons sit in a column near the right edge; x is half the width minus
						// one and a half paddings and half a button, measured from the centred pivot.
						float x_pos = DIALOG_SIZE.X / 2.0f - (DIALOG_PADDING * 1.5f + BUTTON_SIZE.X / 2.0f);
						// The first slot sits two paddings plus half a button above the dialog's
						// lower edge: 70 + 61 - 334 = -203, while x works out to 426.5 - 113.5 =
						// 313.
						float y_pos = DIALOG_PADDING * 2 + BUTTON_SIZE.Y / 2.0f - DIALOG_SIZE.Y / 2.0f;
			
						float lengthOfButtonArea = DIALOG_SIZE.Y - DIALOG_PADDING * 4;
						// The 528 units left after four paddings are split evenly, 132 per slot,
						// giving y values -203, -71, 61 and 193.
						float spacing = lengthOfButtonArea / BUTTON_POSITIONS.Length;
						for (int i = 0; i < BUTTON_POSITIONS.Length; i++) {
								BUTTON_POSITIONS [i] = new Vector2 (x_pos, y_pos);
								y_pos += spacing;
						}

				}

				public override void OnEnter ()
				{
						// A centred pivot matches the centred slot and title coordinates, which
						// are offsets from the dialog's middle.
						Pivot = new Vector2 (0.5f);
					
					
						TextureInfo dialog_texture_info = TextureCache.cachedInfos ["game_dialog"];
						spriteList_GameDialog = new SpriteList (dialog_texture_info);
						
						sprite_Background = TextureCache.createWithSpriteFrameName ("dialog_background.png");
						sprite_Background.Quad.S = DIALOG_SIZE;
						sprite_Background.CenterSprite ();
						spriteList_GameDialog.AddChild (sprite_Background, -100);
						
						
						
					
						// The sprite list is added at order -2 and the title at -1, so the
						// background draws beneath the title, and the buttons added later at the
						// default order draw above both.
						AddChild (spriteList_GameDialog, -2);
						
				

						//create main title
						SetTitle ("paused_text.png");

						//create buttons
						CreateButtons ();
						
						
						
						//start the retry button offscreen
						sprite_ButtonReset.Position = OFFSCREEN_POSITION;
					
						
						base.OnEnter ();
				}
			
				/// <summary>
				/// Puts the dialog at its hidden position at once and builds one-second moves to
				/// the shown position and back.
				/// </summary>
				public void SetOffOnPositions (Vector2 offPosition, Vector2 onPosition)
				{
						this.Position = offPosition;
						inAction = new MoveTo (onPosition, 1.0f);
						outAction = new MoveTo (offPosition, 1.0f);		
				}
			
				/// <summary>
				/// Replaces any earlier title and left-aligns the new one a padding in from the
				/// dialog's left edge; for a 300-wide title, x = 150 + 35 - 426.5 = -241.5.
				/// </summary>
				public void SetTitle (string fileName)
				{
						if (this.sprite_Title != null) {
								this.RemoveChild (this.sprite_Title, false); //Don't need to dispose as sprite removed from texture on TextureCache.DisposeAllTextures()
								this.sprite_Title = null;
						}
						
						this.sprite_Title = TextureCache.createWithSpriteFrameName (fileName);
						float title_x = sprite_Title.Quad.S.X / 2.0f + DIALOG_PADDING - DIALOG_SIZE.X / 2.0f;
						sprite_Title.Position = new Vector2 (title_x, 0.0f);
						AddChild (sprite_Title, -1);
				}
			
				/// <summary>
				/// Each button is sized to 122 square, centred on its own pivot and added straight
				/// to the node, outside the sprite list.
				/// </summary>
				public void CreateButtons ()
				{

						sprite_ButtonHome = TextureCache.createWithSpriteFrameName ("home_block.png");
						sprite_ButtonHome.Quad.S = BUTTON_SIZE;
						sprite_ButtonHome.CenterSprite ();
						sprite_ButtonHome.Position = BUTTON_POSITIONS [0];

						sprite_ButtonShare = TextureCache.createWithSpriteFrameName ("twitter_block.png");
						sprite_ButtonShare.Quad.S = BUTTON_SIZE;
						sprite_ButtonShare.CenterSprite ();
						sprite_ButtonShare.Position = BUTTON_POSITIONS [1];

						sprite_ButtonReset = TextureCache.createWithSpriteFrameName ("retry_block.png");
						sprite_ButtonReset.Quad.S = BUTTON_SIZE;
						sprite_ButtonReset.CenterSprite ();
						sprite_ButtonReset.Position = BUTTON_POSITIONS [2];
						
						sprite_ButtonContinue = TextureCache.createWithSpriteFrameName ("resume_block.png");
						sprite_ButtonContinue.Quad.S = BUTTON_SIZE;
						sprite_ButtonContinue.CenterSprite ();
						sprite_ButtonContinue.Position = BUTTON_POSITIONS [3];


						AddChild (sprite_ButtonHome);
						AddChild (sprite_ButtonShare);
						AddChild (sprite_ButtonReset);
						AddChild (sprite_ButtonContinue);
						
				}

				/// <summary>
				/// Both branches place the retry button, because its slot depends on whether
				/// continue is shown.
				/// </summary>
				public void SetNextButtonEnabled (bool isEnabled)
				{
						
						if (isEnabled) {
								sprite_ButtonReset.Position = BUTTON_POSITIONS [2];
								sprite_ButtonContinue.Position = BUTTON_POSITIONS [3];
								sprite_ButtonContinue.UV = FrameCache.frame_TRS ["next_block.png"];
								nextLevelActive = true;
						} else {
								// With no next level, continue is hidden and retry takes slot 3.
								sprite_ButtonContinue.Position = OFFSCREEN_POSITION;
								sprite_ButtonReset.Position = BUTTON_POSITIONS [3];
								nextLevelActive = false;
						}
				}

				public override void OnExit ()
				{
						base.OnExit ();

						// Both the sprite list and the node drop their children with cleanup, so
						// OnEnter has to rebuild every sprite before the dialog is used again.
						spriteList_GameDialog.RemoveAllChildren (true);
						this.RemoveAllChildren (true);
				}
			
			
				public virtual void OpenDialog (bool goodDialog = false)
				{
						RunAction (inAction);
					
						// Updates are scheduled only while the dialog is open; CloseDialog
						// unschedules them.
						Scheduler.Instance.ScheduleUpdateForTarget (this, 0, false);
						isShowing = true;
				}
			
				public virtual void CloseDialog ()
				{
						RunAction (outAction);
						Scheduler.Instance.UnscheduleUpdateForTarget (this);
						isShowing = false;
				}
			
				// Toubch check overideable function for specific dialog scene implementations return boolean to determine response to touch
				public virtual bool CheckButtonPress (
	Vector2 touch_pos)
				{
						bool sceneTransition = false;
					
						// A press only enlarges the button under the touch to 1.2. The action
						// waits for the release, and each release restores all four scales to 1.0
						// whether or not a button was hit.
						if (Input2.Touch00.Down) {
								if (Input2.Touch00.Press) {
										if (sprite_ButtonContinue.IsWorldPointInsideContentLocalBounds (touch_pos)) {
												sprite_ButtonContinue.Scale = new Vector2 (1.2f);
										} else if (sprite_ButtonHome.IsWorldPointInsideContentLocalBounds (touch_pos)) {
												sprite_ButtonHome.Scale = new Vector2 (1.2f);
										} else if (sprite_ButtonShare.IsWorldPointInsideContentLocalBounds (touch_pos)) {
									
												sprite_ButtonShare.Scale = new Vector2 (1.2f);
										} else if (sprite_ButtonReset.IsWorldPointInsideContentLocalBounds (touch_pos)) {
												sprite_ButtonReset.Scale = new Vector2 (1.2f);
										}
								}
						} else if (Input2.Touch00.Release) {
								if (sprite_ButtonContinue.IsWorldPointInsideContentLocalBounds (touch_pos)) {

										// Continue is resolved in order: a paused game resumes;
										// with no next level it retries; in puzzle mode it raises
										// the level, loads that grid and resets; otherwise it
										// opens the challenge screen for the next level, so from
										// challenge level 3 it loads ChallengeScreen(4).
										if (Game.State == GameState.Paused) {
												Game.OnResume ();
										} else if (!nextLevelActive) {
												Game.Reset ();
										} else if (Game.gameType == GameType.Puzzle) {
												Game.level++;
												((PuzzleGridLayer)Game.GridLayer).LoadLevel ();
												Game.Reset ();
										} else { //If game is challenge and we can go to the next level (aka puzzle is completed and we are not on the last level
												Director.Instance.ReplaceScene (new TransitionSolidFade (new LoadingScreen (new ChallengeScreen (Game.level + 1), 1.0f)) { Duration = 1.0f });
										}
								} else if (sprite_ButtonHome.IsWorldPointInsideContentLocalBounds (touch_pos)) {
						
										switch (Game.gameType) {
										case GameType.Challenge:
												Director.Instance.ReplaceScene (new TransitionSolidFade (new LoadingScreen (new ChallengeScreen (Game.level), 1.0f)) { Duration = 1.0f }); //Reload the proper Level ChallengeScreen
												break;
										case GameType.Puzzle:
									
												// Stats are saved only when leaving a paused puzzle.
												// Blocks left is the grid size minus the blocks
												// destroyed, so an 8 by 10 grid with 30 destroyed
												// records 50.
												if (Game.State == GameState.Paused) {
														int totalBlocks = Game.GridLayer.gridRows * Game.GridLayer.gridColumns;
														int blocksLeft = totalBlocks - Game.ScoreHandler.BlocksDestroyed;
														UserDefault.UpdatePuzzleStats (Game.level, Game.ScoreHandler.MovesUsed, blocksLeft, Game.ScoreHandler.SessionTime);	
												}
									
												Director.Instance.ReplaceScene (new TransitionSolidFade (new LoadingScreen (new PuzzleScreen (), 1.0f)) { Duration = 1.0f });
												break;
										default:
												Director.Instance.ReplaceScene (new TransitionSolidFade (new LoadingScreen (new MenuScreen (false), 1.0f)) { Duration = 1.0f });
												break;	
										}

								} else if (sprite_ButtonReset.IsWorldPointInsideContentLocalBounds (touch_pos)) {
										//Update stats
										if (Game.gameType == GameType.Puzzle && Game.State == GameState.Paused) {
												int totalBlocks = Game.GridLayer.gridRows * Game.GridLayer.gridColumns;
												int blocksLeft = totalBlocks - Game.ScoreHandler.BlocksDestroyed;
												UserDefault.UpdatePuzzleStats (Game.level, Game.ScoreHandler.MovesUsed, blocksLeft, Game.ScoreHandler.SessionTime);
										}
										// The retry button resets in every mode; the stats above
										// are saved only for a paused puzzle.
										Game.Reset ();

								} else if (sprite_ButtonShare.IsWorldPointInsideContentLocalBounds (touch_pos)) {								


										// Share behaviour belongs to subclasses, since
										// OnSharePressed is empty here.
										OnSharePressed ();
								}
							
							
								//Reset Buttons Scales
								sprite_ButtonHome.Scale = new Vector2 (1.0f);
								sprite_ButtonReset.Scale = new Vector2 (1.0f);				

								sprite_ButtonShare.Scale = new Vector2 (1.0f);	
								sprite_ButtonContinue.Scale = new Vector2 (1.0f);	
								
						}
						
						return sceneTransition;
				}
			
				protected virtual void OnSharePressed ()
				{
				}
			
				public virtual void OnNextPressed ()
				{
				}

		}

}
