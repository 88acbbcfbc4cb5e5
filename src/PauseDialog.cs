/*
 * A pause dialog with vertical music and effect volume sliders, plus a track picker whose title is
 * rotated. OnEnter builds the sprites, records the bar and slider bounds, and places each slider
 * from the saved volumes. Update then, every frame, clamps both sliders, turns their heights into
 * volumes, and handles dragging and the track buttons. Slider height maps linearly to volume over
 * barRange: Y = 370 × v − 185. The last applied levels are kept in bgmOldVolume and sfxOldVolume
 * and written to UserDefault when the dialog closes.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace VelbeNix
{
	public class PauseDialog : CIDialog
	{
		/// <summary>
		/// Bar edges are stored in dialog space (position plus local bound), while the slider edges
		/// are local offsets that the range checks add to a slider's current Y.
		/// </summary>
		float soundBarBottom;
		float soundBarTop;
		float sliderBottom;
		float sliderTop;
		float sliderXPos;
		float sliderFX_XPos;
		Vector2 offPosition;
		Vector2 onPosition;
		SpriteUV sprite_SoundSlider;
		SpriteUV sprite_SoundSliderBar;
		SpriteUV sprite_SoundFXSlider;
		SpriteUV sprite_SoundFXSliderBar;
		SpriteUV sprite_TrackListBg;
		SpriteUV sprite_BGM_Off;
		SpriteUV sprite_BGM_On;
		SpriteUV sprite_SFX_Off;
		SpriteUV sprite_SFX_Level1;
		SpriteUV sprite_SFX_Level2;
		SpriteUV sprite_SFX_Level3;
		SpriteUV sprite_TrackNext;
		SpriteUV sprite_TrackPrev;
		/// <summary>
		/// The height that spans volume 0 to 1, centred on Y 0, so −185 is silent and 185 is full.
		/// </summary>
		float barRange = 370f;
		float bgmVolume;
		/// <summary>
		/// Holds the last volume applied; SetBGMVolume compares it with the slider value, and
		/// CloseDialog saves it.
		/// </summary>
		float bgmOldVolume;
		float sfxVolume;
		float sfxOldVolume;
		Label label_TrackTitle;
		bool adjustBGM;
		bool adjustSFX;
		
		public PauseDialog (GameScene game) : base(game)
		{

		}

		public override void OnEnter ()
		{
			base.OnEnter ();
			
			// Half of this Y offset is also subtracted from touch Y in Update to bring touches
			// into the sliders' coordinates.
			offPosition = new Vector2(0, CIConfig.DESIGN_RESOLUTION.Y);
			onPosition = new Vector2(0, 0);
			SetOffOnPositions(offPosition, onPosition);
			
			// The reset button moves to the first button column at Y 0, and the share button is
			// moved off screen.
			sprite_ButtonReset.Position = new Vector2(BUTTON_POSITIONS[0].X, 0);
			sprite_ButtonShare.Position =OFFSCREEN_POSITION;
			
			sprite_TrackListBg = TextureCache.createWithSpriteFrameName("slider_background.png");
			sprite_TrackListBg.Position = new Vector2(-110, 0);
			sprite_TrackListBg.CenterSprite(TRS.Local.Center);
			AddChild(sprite_TrackListBg);
			
			sprite_TrackNext = TextureCache.createWithSpriteFrameName("track_right.png");
			// The next-track button is shrunk to 0.84 of its size, and the previous-track button
			// copies that size.
			sprite_TrackNext.Quad.S = new Vector2(sprite_TrackNext.Quad.S.X * .84f, sprite_TrackNext.Quad.S.Y * .84f);
			sprite_TrackNext.CenterSprite();
			sprite_TrackNext.Position = new Vector2(sprite_TrackListBg.Position.X, 220);
			AddChild(sprite_TrackNext);
			
			sprite_TrackPrev = TextureCache.createWithSpriteFrameName("track_left.png");
			sprite_TrackPrev.Quad.S = sprite_TrackNext.Quad.S;
			sprite_TrackPrev.CenterSprite();
			sprite_TrackPrev.Position = new Vector2(sprite_TrackListBg.Position.X - 2, -220);
			AddChild(sprite_TrackPrev);
			
			FontMap font = TextureCache.GetFontMap("font-Crystal.ttf");
			
			label_TrackTitle = new Label();
			label_TrackTitle.FontMap = font;
			label_TrackTitle.Text = AudioCache.GetTrackName();
			float scale = 0.34f;
			label_TrackTitle.Scale = new Vector2(scale);
			float titleWidth;
			Bounds2 labelBounds = label_TrackTitle.GetlContentLocalBounds();
			// The width is the label's right local bound times the 0.34 scale; half of it is used
			// to centre the title along the bar after rotation.
			titleWidth = labelBounds.Point11.X * scale;
			label_TrackTitle.Position = new Vector2(sprite_TrackListBg.Position.X + font.CharPixelHeight * scale / 2, -titleWidth / 2);
			// Rotating to the direction (0, 1) turns the title a quarter turn so that it runs
			// along the vertical bar.
			label_TrackTitle.Rotate(new Vector2(0, 1));
			AddChild(label_TrackTitle);
			
			sprite_SoundSliderBar = TextureCache.createWithSpriteFrameName("slider_background.png");
			sprite_SoundSliderBar.Position = new Vector2(-10f, 0f);
			sprite_SoundSliderBar.CenterSprite (TRS.Local.Center);
			AddChild (sprite_SoundSliderBar);
			
			sprite_SoundSlider = TextureCache.createWithSpriteFrameName ("slider_button.png");
			sprite_SoundSlider.Position = new Vector2 (sprite_SoundSliderBar.Position.X, 0f);
			sprite_SoundSlider.CenterSprite (TRS.Local.Center);
			AddChild (sprite_SoundSlider);
			
			sprite_BGM_Off = TextureCache.createWithSpriteFrameName("music_mute.png");
			sprite_BGM_Off.Position = new Vector2(sprite_SoundSliderBar.Position.X, -220);
			AddChild(sprite_BGM_Off);
			
			sprite_BGM_On = TextureCache.createWithSpriteFrameName("music_on.png");
			sprite_BGM_On.Position = new Vector2(sprite_SoundSliderBar.Position.X, 220);
			AddChild(sprite_BGM_On);
			
			sprite_SoundFXSliderBar = TextureCache.createWithSpriteFrameName("slider_background.png");
			sprite_SoundFXSliderBar.Position = new Vector2(90f, 0f);
			sprite_SoundFXSliderBar.CenterSprite (TRS.Local.Center);
			AddChild (sprite_SoundFXSliderBar);
			
			sprite_SoundFXSlider = TextureCache.createWithSpriteFrameName ("slider_button.png");
			sprite_SoundFXSlider.Position = new Vector2 (sprite_SoundFXSliderBar.Position.X, 0f);
			sprite_SoundFXSlider.CenterSprite (TRS.Local.Center);
			AddChild (sprite_SoundFXSlider);
			
			sprite_SFX_Off = TextureCache.createWithSpriteFrameName("sfx_mute.png");
			sprite_SFX_Off.Position = new Vector2(sprite_SoundFXSliderBar.Position.X, -220);
			AddChild(sprite_SFX_Off);
			
			sprite_SFX_Level1 = TextureCache.createWithSpriteFrameName("sfx_1.png");
			sprite_SFX_Level1.Position = new Vector2(sprite_SoundFXSliderBar.Position.X, 215);
			// The effect level icons start hidden until ManageSoundIcon shows one of them.
			sprite_SFX_Level1.Visible = false;
			AddChild(sprite_SFX_Level1);
			
			sprite_SFX_Level2 = TextureCache.createWithSpriteFrameName("sfx_2.png");
			sprite_SFX_Level2.Position = new Vector2(sprite_SoundFXSliderBar.Position.X, 220);
			sprite_SFX_Level2.Visible = false;
			AddChild(sprite_SFX_Level2);
			
			sprite_SFX_Level3 = TextureCache.createWithSpriteFrameName("sfx_3.png");
			sprite_SFX_Level3.Position = new Vector2(sprite_SoundFXSliderBar.Position.X - 1, 223);
			sprite_SFX_Level3.Visible = false;
			AddChild(sprite_SFX_Level3);
			
			// These bounds are taken before the sliders move to their saved heights.
			// SFXInSlideRange reuses them, since both bars and both sliders use the same frames at
			// Y 0.
			soundBarBottom = sprite_SoundSliderBar.Position.Y + sprite_SoundSliderBar.GetlContentLocalBounds().Point00.Y;
			sliderBottom = sprite_SoundSlider.GetlContentLocalBounds().Point00.Y;
			soundBarTop = sprite_SoundSliderBar.Position.Y + sprite_SoundSliderBar.GetlContentLocalBounds().Point11.Y;
			sliderTop = sprite_SoundSlider.GetlContentLocalBounds().Point11.Y;
			sliderXPos = sprite_SoundSlider.Position.X;
			sliderFX_XPos = sprite_SoundFXSlider.Position.X;
			
			bgmOldVolume = UserDefault.GetFloatForKey(UserDefault.BGM_VOLUME);
			sfxOldVolume = UserDefault.GetFloatForKey(UserDefault.SFX_VOLUME);
			bgmVolume = bgmOldVolume;
			sfxVolume = sfxOldVolume;
			
			// For a saved volume of 0.5, Y = 185 − 185 = 0, the centre of the bar; a volume of 1
			// gives Y 185.
			sprite_SoundSlider.Position = new Vector2(sprite_SoundSlider.Position.X, (barRange * bgmOldVolume) - barRange / 2);
			sprite_SoundFXSlider.Position = new Vector2(sprite_SoundFXSlider.Position.X, (barRange * sfxOldVolume) - barRange / 2);
			
			ManageSoundIcon();
			RegisterDisposeOnExitRecursive();
		}

		public override void OnExit ()
		{
			
			base.OnExit ();
		}

		public override void OpenDialog (bool goodDialog = false)
		{
			base.OpenDialog (goodDialog);
		}

		public override void CloseDialog ()
		{
			
			// The last applied levels are stored and flushed before the base dialog closes.
			UserDefault.SetFloatForKey(UserDefault.BGM_VOLUME, bgmOldVolume);
			UserDefault.SetFloatForKey(UserDefault.SFX_VOLUME, sfxOldVolume);
			UserDefault.Flush();
			
			base.CloseDialog ();
		}

		public override void Update (float dt)
		{
			// Clamping runs first so that the volume read from a slider's height comes from a
			// position inside its bar.
			InSlideRange();
			SFXInSlideRange();
			SetBGMVolume();
			SetSFXVolume();
			
			Vector2 touch = Director.Instance.CurrentScene.Camera.GetTouchPos(0);
			CheckButtonPress(touch);
			if (Input2.Touch00.Down)
            {
                // A drag starts only on a fresh press within 15 units of a slider; after that the
                // slider follows the touch while it is held, even outside that area.
                if (Input2.Touch00.Press && !adjustBGM)
                {
                    if (Support.IsPointInPaddedBounds(sprite_SoundSlider, touch, 15f))
                    {
                        adjustBGM = true;
                        sprite_SoundSlider.Position = new Vector2(sprite_SoundSlider.Position.X, touch.Y - offPosition.Y / 2);
                        // Grabbing the music slider resumes the music if it is paused, so the new
                        // level can be heard.
                        if(AudioCache._bgmPlayer.Status == BgmStatus.Paused)
		        			AudioCache.ResumeBgm();
                    }
                }
                if (adjustBGM)
                {
                    sprite_SoundSlider.Position = new Vector2(sprite_SoundSlider.Position.X, touch.Y - offPosition.Y / 2);
                }
                
                if (Input2.Touch00.Press && !adjustSFX)
                {
                    if (Support.IsPointInPaddedBounds(sprite_SoundFXSlider, touch, 15f))
                    {
                        adjustSFX = true;
                        sprite_SoundFXSlider.Position = new Vector2(sprite_SoundFXSlider.Position.X, touch.Y - offPosition.Y / 2);
                    }
                }
                if (adjustSFX)
                {
                    sprite_SoundFXSlider.Position = new Vector2(sprite_SoundFXSlider.Position.X, touch.Y - offPosition.Y / 2);
                }
                
                if (Input2.Touch00.Press && sprite_TrackNext.IsWorldPointInsideContentLocalBounds(touch))
                {
					// A pressed track button grows to 1.3; on release both buttons return to scale
					// 1.
					sprite_TrackNext.Scale = new Vector2(1.3f);
                }
                if (Input2.Touch00.Press && sprite_TrackPrev.IsWorldPointInsideContentLocalBounds(touch))
                {
					sprite_TrackPrev.Scale = new Vector2(1.3f);
                }
            }
            else
            {
                if (Input2.Touch00.Release)
                {
                    if (Input2.Touch00.Release && sprite_TrackNext.IsWorldPointInsideContentLocalBounds(touch))
                    {
						// Asks for the track one index away from the current one, then refreshes
						// the title from AudioCache.
						AudioCache.GetNextTrack(AudioCache.currentBgm + 1);
						label_TrackTitle.Text = AudioCache.GetTrackName();
                    }
                    if (Input2.Touch00.Release && sprite_TrackPrev.IsWorldPointInsideContentLocalBounds(touch))
                    {
						AudioCache.GetNextTrack(AudioCache.currentBgm - 1);
						label_TrackTitle.Text = AudioCache.GetTrackName();
                    }
					sprite_TrackNext.Scale = new Vector2(1f);
					sprite_TrackPrev.Scale = new Vector2(1f);
                }
                // Any frame without a touch held ends both drags.
                adjustBGM = false;
                adjustSFX = false;
            }
		}
		
		private void SetBGMVolume()
		{
			// For example, a slider at Y −92.5 gives (−92.5 + 185) / 370 = 0.25.
			bgmVolume = (sprite_SoundSlider.Position.Y + barRange / 2) / barRange;
			// Only changed values from 0.05 to 1 are applied. A value such as 0.055 plays at 0.055
			// but is kept as 0, which is the level saved on close.
			if(bgmVolume != bgmOldVolume && (bgmVolume >= .05f && bgmVolume <= 1))
			{
				AudioCache.SetBackGroundVolume(bgmVolume);
				if(bgmVolume < .06f)
					bgmVolume = 0;
				bgmOldVolume = bgmVolume;
				
				
			}
		}
		
		private void SetSFXVolume()
		{
			// Music level was set in BGM method
			// Check if sfx slider is outside threshold to bother with the rest of the processing
			sfxVolume = (sprite_SoundFXSlider.Position.Y + barRange / 2) / barRange;
			if(sfxVolume != sfxOldVolume && (sfxVolume >= .05f && sfxVolume <=1))
			{
				// The effect level is applied the same way as music, and then the icon is updated
				// to match.
				AudioCache.SetEffectVolume(sfxVolume);
				
				if(sfxVolume < .06f)
					sfxVolume = 0;
				sfxOldVolume = sfxVolume;
				
				ManageSoundIcon();
			}
		}
		
		/// <summary>
		/// Returns true when the slider lies fully inside the bar. Otherwise it clamps the slider
		/// 0.01 inside the crossed edge and sets the music volume to 0 or 1. If the slider sits
		/// exactly on an edge, no branch matches and the slider is left where it is.
		/// </summary>
		public bool InSlideRange()
		{
			//if within range
			if( ((sprite_SoundSlider.Position.Y + sliderBottom)  > soundBarBottom) &&
				((sprite_SoundSlider.Position.Y + sliderTop) < soundBarTop))
			{
				return true;
			}
			//if to low of range
			else if( (sprite_SoundSlider.Position.Y + sliderBottom) < soundBarBottom)
			{
				AudioCache.SetBackGroundVolume(0);
				bgmOldVolume = 0;
				// At the bottom the stored level also becomes 0, because SetBGMVolume ignores
				// values under 0.05.
				sprite_SoundSlider.Position = new Vector2(sliderXPos, soundBarBottom - sliderBottom + .01f);
			}
			//if to high of range
			else if( (sprite_SoundSlider.Position.Y + sliderTop) > soundBarTop)
			{
				AudioCache.SetBackGroundVolume(1);
				sprite_SoundSlider.Position = new Vector2(sliderXPos, soundBarTop - sliderTop - .01f);
			}
			
			return false;
		}
		
		
		public void ManageSoundIcon()
		{
			// Thresholds: above 0.7 shows level 3, above 0.4 level 2, and above 0 level 1; for
			// example, 0.5 shows level 2. At exactly 0 no branch runs, so the icons stay as they
			// were.
			if(sfxOldVolume > .7f)
			{
				sprite_SFX_Level3.Visible = true;
				sprite_SFX_Level2.Visible = false;
				sprite_SFX_Level1.Visible = false;
			}
			else if(sfxOldVolume > .4f)
			{
				sprite_SFX_Level2.Visible = true;
				sprite_SFX_Level3.Visible = false;
				sprite_SFX_Level1.Visible = false;
			}
			else if(sfxOldVolume > 0)
			{
				sprite_SFX_Level1.Visible = true;
				sprite_SFX_Level2.Visible = false;
				sprite_SFX_Level3.Visible = false;
			}
		}
		
		
		public bool SFXInSlideRange()
		{
			//if within range
			if( ((sprite_SoundFXSlider.Position.Y + sliderBottom)  > soundBarBottom) &&
				((sprite_SoundFXSlider.Position.Y + sliderTop) < soundBarTop))
			{
				return true;
			}
			//if to low of range
			else if( (sprite_SoundFXSlider.Position.Y + sliderBottom) < soundBarBottom)
			{
				AudioCache.SetEffectVolume(0);
				sfxOldVolume = 0;
				
				// Unlike the music slider, this one is clamped a full unit inside the edge rather
				// than 0.01.
				sprite_SoundFXSlider.Position = new Vector2(sliderFX_XPos, soundBarBottom - sliderBottom + 1);
			}
			//if to high of range
			else if( (sprite_SoundFXSlider.Position.Y + sliderTop) > soundBarTop)
			{
				AudioCache.SetEffectVolume(1);
				
				sprite_SoundFXSlider.Position = new Vector2(sliderFX_XPos, soundBarTop - sliderTop - 1);
			}
			
			return false;
		}

	}
}
