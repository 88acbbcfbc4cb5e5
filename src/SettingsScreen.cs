/*
 * Builds and runs the settings menu: two vertical sliders for music and effects volume, a credits
 * button, and a Twitter sign-in flow. OnEnter places the sprites, puts each slider at the height
 * of its saved volume, and registers Update to run each frame. Update turns touches into slider
 * drags and button presses, keeps the sliders on their bars, and converts slider height into a
 * volume; OnExit saves the last accepted volumes. Sign-in fetches a request token on a
 * BackgroundWorker, opens the browser, and swaps the request token and typed PIN for an access
 * token. Worker results return through Twitter_Dispatcher, whose DoEvents runs at the end of every
 * Update.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.HighLevel.UI;

using Sce.PlayStation.Core.Environment;

using Sce.PlayStation.Core.Audio;
using System.ComponentModel;

//Twitter Stuff
using TweetSharp;
using System.Net;

namespace VelbeNix
{
    /// <summary>
    /// A CIMenu screen; the back touch from the base class is checked only while no Twitter dialog
    /// is showing.
    /// </summary>
    public class SettingsScreen : CIMenu
    {
        //Settings Items
        private SpriteUV sprite_SFX_Level3, sprite_SFX_Level2, sprite_SFX_Level1, sprite_BgmBar, sprite_BgmSlider, sprite_SfxBar, sprite_SfxSlider;
        /// <summary>
        /// Last volumes accepted by SetBGMVolume and SetSFXVolume, or 0 when a slider is clamped at
        /// the bottom; these are the values OnExit saves and ManageSoundIcon reads.
        /// </summary>
        private float bgmOldVolume, sfxOldVolume;
        /// <summary>
        /// Volumes worked out from the slider heights on the current frame, before the range checks
        /// in the setters decide whether to keep them.
        /// </summary>
        private float bgmVolume, sfxVolume;
        /// <summary>
        /// Bar edges are in screen coordinates, while the slider edges are local offsets from the
        /// slider's centre. The clamp methods add a slider offset to the slider's Y to get its
        /// actual edge.
        /// </summary>
        private float soundBarBottom, sliderBottom, soundBarTop, sliderTop, sliderXPos, sliderFX_XPos;
        /// <summary>
        /// Height in design units that maps to a volume from 0 to 1.
        /// </summary>
        private float barRange = 512;
        /// <summary>
        /// Y at which volume 0 sits; set in OnEnter so the bar is centred vertically.
        /// </summary>
        private float barOffset;
        private bool stateChanged = true;
        /// <summary>
        /// Set when a touch press lands on a slider and cleared on release, so a drag keeps moving
        /// that slider even after the finger leaves its bounds.
        /// </summary>
        private bool adjustBGM = false;
        private bool adjustSFX = false;

        //More Buttons
        private SpriteUV sprite_Credits, sprite_SignOut, sprite_SignIn, sprite_TwitterDialog, sprite_TextBox, sprite_DimBG, sprite_CloseButton, sprite_SubmitButton;

        //Twitter 
        private TwitterService myTwitterService;
        /// <summary>
        /// Filled from the worker thread and again in the completion handler; ConfirmPin reads the
        /// copy saved in Twitter_Settings instead.
        /// </summary>
        private OAuthRequestToken requestToken;
        /// <summary>
        /// Passed with the consumer secret to the TwitterService constructor in CreateTwitterLogin.
        /// </summary>
        public static readonly string TWITTER_CONSUMER_KEY = "YOUR_TWITTER_CONSUMER_KEY";
        public static readonly string TWITTER_CONSUMER_SECRET = "YOUR_TWITTER_CONSUMER_SECRET";
        /// <summary>
        /// Passed with its secret to AuthenticateWith right after the service is created.
        /// </summary>
        private static readonly string TWITTER_ACCESS_TOKEN = "YOUR_TWITTER_ACCESS_TOKEN";
        private static readonly string TWITTER_ACCESS_TOKEN_SECRET = "YOUR_TWITTER_ACCESS_TOKEN_SECRET";
        /// <summary>
        /// Persists the request and access tokens; it is loaded in OnEnter and cleared on sign-out
        /// or on a failed login.
        /// </summary>
        public Twitter_Settings Twitter_Settings { get; private set; }
        /// <summary>
        /// Closures queued with BeginInvoke here are moved off the worker threads; Update calls
        /// DoEvents on it every frame.
        /// </summary>
        public Twitter_Dispatcher Twitter_Dispatcher { get; private set; }

        //Sce.PlayStation.HighLevel.UI stuff
        private Sce.PlayStation.HighLevel.UI.Scene _uiScene;
        /// <summary>
        /// The PIN entry field. It lives in the separate UI scene, so it is updated in Update and
        /// rendered in Draw, apart from the GameEngine2D node tree.
        /// </summary>
        private EditableText ui_TextBox;
        /// <summary>
        /// Dialog text lines placed by SetLabels; label_Status is shown only with the PIN entry
        /// form.
        /// </summary>
        private Sce.PlayStation.HighLevel.GameEngine2D.Label label_FirstLine, label_Status, label_SecondLine;

        //init the settings screen
        public SettingsScreen()
            : base("")
        {
        }

        /// <summary>
        /// Builds the whole screen each time it is entered. The slider geometry must be cached
        /// before the saved volumes are turned into slider positions, and the sprites Update
        /// touches must all exist before the update is scheduled.
        /// </summary>
        public override void OnEnter()
        {
            // Run the base menu setup first so the scene is ready before children are added.
            base.OnEnter();

            // Shared left shift for the speaker icons, bars and sliders; every X in that group
            // subtracts it.
            float xOffsetLoc = 250f;

            // The saved tokens must be loaded before the sign-in and sign-out alpha check further
            // down.
            this.Twitter_Settings = new Twitter_Settings();
            this.Twitter_Settings.Load();

            //set baseLine
            TextureInfo settingsScreenTextureInfo = TextureCache.cachedInfos["spritesheet_menu"];
            // The speaker icons come from the menu sprite sheet and are drawn through one
            // SpriteList. The effect level sprites are added to the screen directly.
            SpriteList speakerIconSpriteList = new SpriteList(settingsScreenTextureInfo);

            //Settings
            var settingsText = TextureCache.createWithSpriteFrameName("Settings-Text.png");
            settingsText.CenterSprite();
            settingsText.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 10f * .9f, CIConfig.DESIGN_RESOLUTION.Y / 2f);
            AddChild(settingsText);

            SpriteUV musicSpeakerMute = TextureCache.createWithSpriteFrameName("music_mute-menu.png");
            musicSpeakerMute.CenterSprite(TRS.Local.Center);
            musicSpeakerMute.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 10 * 4 - xOffsetLoc, CIConfig.DESIGN_RESOLUTION.Y / 10 * 1.6f);
            speakerIconSpriteList.AddChild(musicSpeakerMute);

            SpriteUV musicSpeakerOn = TextureCache.createWithSpriteFrameName("music_on-menu.png");
            musicSpeakerOn.CenterSprite(TRS.Local.Center);
            musicSpeakerOn.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 10 * 4 - xOffsetLoc, CIConfig.DESIGN_RESOLUTION.Y / 10 * 8.4f);
            speakerIconSpriteList.AddChild(musicSpeakerOn);

            SpriteUV sfxSpeakerMute = TextureCache.createWithSpriteFrameName("sfx_mute-menu.png");
            sfxSpeakerMute.CenterSprite(TRS.Local.Center);
            sfxSpeakerMute.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 10 * 5f - xOffsetLoc, CIConfig.DESIGN_RESOLUTION.Y / 10 * 1.6f);
            speakerIconSpriteList.AddChild(sfxSpeakerMute);

            // Three effect level icons share one spot; all start hidden, and ManageSoundIcon shows
            // at most one.
            this.sprite_SFX_Level1 = TextureCache.createWithSpriteFrameName("sfx_1-menu.png");
            this.sprite_SFX_Level1.CenterSprite(TRS.Local.Center);
            this.sprite_SFX_Level1.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 10 * 5f - xOffsetLoc, CIConfig.DESIGN_RESOLUTION.Y / 10 * 8.4f);
            this.sprite_SFX_Level1.Visible = false;
            this.AddChild(sprite_SFX_Level1);

            this.sprite_SFX_Level2 = TextureCache.createWithSpriteFrameName("sfx_2-menu.png");
            this.sprite_SFX_Level2.CenterSprite(TRS.Local.Center);
            this.sprite_SFX_Level2.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 10 * 5f - xOffsetLoc, CIConfig.DESIGN_RESOLUTION.Y / 10 * 8.4f);
            this.sprite_SFX_Level2.Visible = false;
            this.AddChild(sprite_SFX_Level2);

            this.sprite_SFX_Level3 = TextureCache.createWithSpriteFrameName("sfx_3-menu.png");
            this.sprite_SFX_Level3.CenterSprite(TRS.Local.Center);
            this.sprite_SFX_Level3.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 10 * 5f - xOffsetLoc, CIConfig.DESIGN_RESOLUTION.Y / 10 * 8.4f);
            this.sprite_SFX_Level3.Visible = false;
            this.AddChild(sprite_SFX_Level3);

            this.AddChild(speakerIconSpriteList, -1);

            // Music column: bar and slider share X; the slider is moved to its saved height after
            // the geometry is read.
            this.sprite_BgmBar = TextureCache.createWithSpriteFrameName("settings_slider_white.png");
            sprite_BgmBar.CenterSprite(TRS.Local.Center);
            this.sprite_BgmBar.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 10 * 4 - xOffsetLoc, CIConfig.DESIGN_RESOLUTION.Y / 2f);
            this.AddChild(sprite_BgmBar, -1);

            this.sprite_BgmSlider = TextureCache.createWithSpriteFrameName("settings_slider_block.png");
            sprite_BgmSlider.CenterSprite(TRS.Local.Center);
            this.sprite_BgmSlider.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 10 * 4 - xOffsetLoc, CIConfig.DESIGN_RESOLUTION.Y / 2f);
            this.AddChild(sprite_BgmSlider, -1);

            this.sprite_SfxBar = TextureCache.createWithSpriteFrameName("settings_slider_white.png");
            sprite_SfxBar.CenterSprite(TRS.Local.Center);
            this.sprite_SfxBar.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 10 * 5f - xOffsetLoc, CIConfig.DESIGN_RESOLUTION.Y / 2f);
            this.AddChild(sprite_SfxBar, -1);

            this.sprite_SfxSlider = TextureCache.createWithSpriteFrameName("settings_slider_block.png");
            sprite_SfxSlider.CenterSprite(TRS.Local.Center);
            this.sprite_SfxSlider.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 10 * 5f - xOffsetLoc, CIConfig.DESIGN_RESOLUTION.Y / 2f);
            this.AddChild(sprite_SfxSlider, -1);

            //Cache the pixel geometry of the speaker bar and the slider so we don't have to be passing it over each time
            soundBarBottom = sprite_BgmBar.Position.Y + sprite_BgmBar.GetlContentLocalBounds().Point00.Y;
            sliderBottom = sprite_BgmSlider.GetlContentLocalBounds().Point00.Y;
            soundBarTop = sprite_SfxBar.Position.Y + sprite_BgmBar.GetlContentLocalBounds().Point11.Y;
            sliderTop = sprite_SfxSlider.GetlContentLocalBounds().Point11.Y;

            // Kept so the clamp methods can restore X when they reposition a slider.
            sliderXPos = sprite_BgmSlider.Position.X;
            sliderFX_XPos = sprite_SfxSlider.Position.X;

            // The saved volumes seed both the accepted and the current values, so the setters see
            // no change until a slider moves.
            bgmOldVolume = UserDefault.GetFloatForKey(UserDefault.BGM_VOLUME);
            sfxOldVolume = UserDefault.GetFloatForKey(UserDefault.SFX_VOLUME);
            bgmVolume = bgmOldVolume;
            sfxVolume = sfxOldVolume;
            // The 512-unit bar is centred vertically, and barOffset is the gap below it. With a
            // design height of 900, barOffset = (900 - 512) / 2 = 194, so volume 0.5 puts the
            // slider at 0.5 * 512 + 194 = 450.
            barOffset = (CIConfig.DESIGN_RESOLUTION.Y - barRange) / 2f;

            // Inverse of the setters' formula. With barOffset 194, a saved 0.25 gives Y = 0.25 *
            // 512 + 194 = 322.
            this.sprite_BgmSlider.Position = new Vector2(sprite_BgmSlider.Position.X, barRange * bgmOldVolume + barOffset);
            sprite_SfxSlider.Position = new Vector2(sprite_SfxSlider.Position.X, barRange * sfxOldVolume + barOffset);

            this.sprite_Credits = TextureCache.createWithSpriteFrameName("credits-icon.png");
            // The quad is shrunk to 70% before CenterSprite, so centring works on the reduced
            // size.
            this.sprite_Credits.Quad.S = new Vector2(sprite_Credits.Quad.S.X * 0.7f, sprite_Credits.Quad.S.Y * 0.7f);
            this.sprite_Credits.CenterSprite();
            this.sprite_Credits.Position = new Vector2(850f
                , CIConfig.DESIGN_RESOLUTION.Y / 2f);
            this.AddChild(sprite_Credits, -1);

            // A second horizontal shift, used only by the Twitter block and its two buttons.
            float xOffset = CIConfig.DESIGN_RESOLUTION.X / 10f * 0.6f;

            SpriteUV sprite_twitter_block = TextureCache.createWithSpriteFrameName("twitter_block-menu.png");
            sprite_twitter_block.CenterSprite();
            sprite_twitter_block.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 10 * 5.5f - xOffset, CIConfig.DESIGN_RESOLUTION.Y / 10 * 2.4f);
            sprite_twitter_block.Scale = new Vector2(0.74f);
            this.AddChild(sprite_twitter_block, -1);

            this.sprite_SignIn = TextureCache.createWithSpriteFrameName("sign-in-twitter.png");
            this.sprite_SignIn.CenterSprite();
            this.sprite_SignIn.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 10 * 5.5f - xOffset, CIConfig.DESIGN_RESOLUTION.Y / 10 * 4.2f);
            this.AddChild(sprite_SignIn, -1);

            this.sprite_SignOut = TextureCache.createWithSpriteFrameName("sign-out-twitter.png");
            this.sprite_SignOut.CenterSprite();
            this.sprite_SignOut.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 10 * 5.5f - xOffset, CIConfig.DESIGN_RESOLUTION.Y / 10 * 6.7f);
            this.AddChild(sprite_SignOut, -1);

            //Dim the control which is not needed
            var oAuthAccessToken = this.Twitter_Settings.Model.AccessToken;
            // A token counts as signed in only if it exists and both its token and secret are
            // non-blank. The alpha only hints at the state; both buttons still respond to touches
            // in Update.
            if (oAuthAccessToken != null &&
                !string.IsNullOrWhiteSpace(oAuthAccessToken.Token) &&
                !string.IsNullOrWhiteSpace(oAuthAccessToken.TokenSecret))
            {
                this.sprite_SignIn.Color.A = 0.5f;
                this.sprite_SignOut.Color.A = 1.0f;
            }
            else
            {
                this.sprite_SignIn.Color.A = 1.0f;
                this.sprite_SignOut.Color.A = 0.5f;
            }
            // Picks the effect icon for the saved effect volume; at 0 all three stay hidden.
            ManageSoundIcon();

            // Must run before the update is scheduled, because Update reads the dialog sprites and
            // calls DoEvents on the dispatcher this creates.
            CreateTwitterLogin();
            // Registers this screen's Update to run every frame, at priority 0 and not paused.
            Scheduler.Instance.ScheduleUpdateForTarget(this, 0, false);

            // Child nodes are disposed when the screen exits; the UI scene widgets are disposed
            // separately in OnExit.
            RegisterDisposeOnExitRecursive();
        }

        /// <summary>
        /// Creates the dialog pieces (all hidden), the UI scene with the PIN text field, the
        /// dispatcher and the Twitter service. The Form_ methods later only change visibility and
        /// text.
        /// </summary>
        private void CreateTwitterLogin()
        {
            // A one-pixel black sprite scaled by the design resolution and centred covers the
            // whole screen behind the dialog.
            this.sprite_DimBG = TextureCache.createWithSpriteFrameName("1-px-black-menu.png");
            this.sprite_DimBG.Position = CIConfig.DESIGN_RESOLUTION / 2f;
            this.sprite_DimBG.Scale = CIConfig.DESIGN_RESOLUTION;
            this.sprite_DimBG.Visible = false;
            this.AddChild(sprite_DimBG, -1);

            this.sprite_TwitterDialog = TextureCache.createWithSpriteFrameName("small-dialog.png");
            this.sprite_TwitterDialog.Visible = false;
            this.sprite_TwitterDialog.CenterSprite();
            this.sprite_TwitterDialog.Position = CIConfig.DESIGN_RESOLUTION / 2f;
            // Rotate with the unit vector (0,1) turns the sprite a quarter turn. The dialog pieces
            // and labels all get this turn, to match the portrait UI scene.
            this.sprite_TwitterDialog.Rotate(new Vector2(0, 1));
            this.AddChild(sprite_TwitterDialog, -1);


            this.sprite_TextBox = TextureCache.createWithSpriteFrameName("entry-overlay.png");
            this.sprite_TextBox.CenterSprite();
            this.sprite_TextBox.Visible = false;
            this.sprite_TextBox.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 2f - 8f, CIConfig.DESIGN_RESOLUTION.Y / 2f);
            this.sprite_TextBox.Rotate(new Vector2(0, 1));
            this.AddChild(sprite_TextBox, -1);


            this.sprite_CloseButton = TextureCache.createWithSpriteFrameName("cross-dialog.png");
            this.sprite_CloseButton.CenterSprite();
            this.sprite_CloseButton.Visible = false;
            this.sprite_CloseButton.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 2f - 150f, CIConfig.DESIGN_RESOLUTION.Y / 2f + 250f);
            this.sprite_CloseButton.Rotate(new Vector2(0, 1));
            this.AddChild(sprite_CloseButton, -1);

            this.sprite_SubmitButton = TextureCache.createWithSpriteFrameName("submit-button.png");
            this.sprite_SubmitButton.CenterSprite();
            this.sprite_SubmitButton.Visible = false;
            this.sprite_SubmitButton.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 2f + 130, CIConfig.DESIGN_RESOLUTION.Y / 2f);
            this.sprite_SubmitButton.Rotate(new Vector2(0, 1));
            this.AddChild(sprite_SubmitButton, -1);

            // All three labels share one font map; the status line is drawn at half the height of
            // the other two.
            var fontMap = TextureCache.GetFontMap("font-Crystal.ttf");
            this.label_FirstLine = new Sce.PlayStation.HighLevel.GameEngine2D.Label();
            label_FirstLine.FontMap = fontMap;
            label_FirstLine.HeightScale = 0.4f;
            label_FirstLine.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 2f - 100f, CIConfig.DESIGN_RESOLUTION.Y / 2f);
            label_FirstLine.Rotate(new Vector2(0, 1));
            label_FirstLine.Visible = false;
            this.AddChild(label_FirstLine, -1);

            this.label_SecondLine = new Sce.PlayStation.HighLevel.GameEngine2D.Label();
            label_SecondLine.FontMap = fontMap;
            label_SecondLine.HeightScale = 0.4f;
            label_SecondLine.Rotate(new Vector2(0, 1));
            label_SecondLine.Visible = false;
            this.AddChild(label_SecondLine, -1);

            this.label_Status = new Sce.PlayStation.HighLevel.GameEngine2D.Label();
            label_Status.FontMap = fontMap;
            label_Status.HeightScale = 0.2f;
            label_Status.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 2f + 100f, CIConfig.DESIGN_RESOLUTION.Y / 2f - 260f);
            label_Status.Rotate(new Vector2(0, 1));
            label_Status.Visible = false;
            this.AddChild(label_Status, -1);

            // The UI scene becomes the active UISystem scene; Update feeds it touches and Draw
            // renders it.
            this._uiScene = new Sce.PlayStation.HighLevel.UI.Scene();
            this._uiScene.ScreenOrientation = ScreenOrientation.Portrait;
            UISystem.SetScene(this._uiScene);

            this.ui_TextBox = new EditableText()
            {
                Name = "ui_TextBox",
                DefaultText = "Enter Your Pin...",
                TextColor = new UIColor(1, 1, 1, 1),
                Font = new UIFont(FontAlias.System, 25, FontStyle.Regular),
                LineBreak = LineBreak.Character,
                PivotType = PivotType.MiddleCenter
            };

            // A starting placement scaled by VIEW_SCALE; Form_TwitterPinEntry sets it again from
            // the viewport size each time the form opens.
            this.ui_TextBox.SetPosition(274.0f * CIConfig.VIEW_SCALE, 478.0f * CIConfig.VIEW_SCALE);
            this.ui_TextBox.SetSize(390.0f * CIConfig.VIEW_SCALE, 78.0f * CIConfig.VIEW_SCALE);
            ui_TextBox.Visible = false;

            this._uiScene.RootWidget.AddChildLast(ui_TextBox);


            // The dispatcher and service are created last, so every dialog element already exists
            // before any sign-in can start.
            this.Twitter_Dispatcher = new Twitter_Dispatcher();
            //Twitter code
            myTwitterService = new TwitterService(TWITTER_CONSUMER_KEY, TWITTER_CONSUMER_SECRET);
            myTwitterService.AuthenticateWith(TWITTER_ACCESS_TOKEN, TWITTER_ACCESS_TOKEN_SECRET);
        }

        /// <summary>
        /// Step one of PIN sign-in: a loading dialog, then a request token fetched off the main
        /// thread. On success the token is saved, the authorization page opens in the system
        /// browser, and the PIN form appears; ConfirmPin does the rest.
        /// </summary>
        private void BeginTwitterSignIn()
        {
            Form_ShowGenericLoading("Please Wait", "Retreiving Request Token...");

            BackgroundWorker bw = new BackgroundWorker();

            bw.DoWork += (bw_sender, bw_e) =>
            {
                // With no network the stored tokens are cleared and an error is shown, both on the
                // dispatcher. Result stays null, so the completed handler returns early.
                if (Web.CheckNetworkConnection())
                {
                    // A throw here is caught by BackgroundWorker and shows up as Error in the
                    // completed handler.
                    requestToken = myTwitterService.GetRequestToken();
                    bw_e.Result = requestToken;
                }
                else
                {
                    Twitter_Dispatcher.BeginInvoke(() =>
                    {
                        this.Twitter_Settings.Delete();
                        this.Twitter_Settings.Model.AccessToken = null;
                        this.Twitter_Settings.Model.RequestToken = null;
                        Form_ShowGenericError("Login Failed", "Network Unavailable");
                    });
                }
            };

            bw.RunWorkerCompleted += (bw_sender, bw_e) =>
            {
                // Re-queued on the dispatcher so dialog and settings changes run during Update,
                // not on the worker callback.
                Twitter_Dispatcher.BeginInvoke(() =>
                {

                    // Any error, cancellation or non-token result stops here; an error replaces the
                    // loading dialog with a failed login.
                    if (bw_e.Error != null || bw_e.Cancelled || bw_e.Result is OAuthRequestToken == false)
                    {
                        if (bw_e.Error != null)
                            Form_ShowGenericError("Login Failed", "");
                        return;
                    }

                    // Saved so ConfirmPin can get it back from the settings model.
                    requestToken = bw_e.Result as OAuthRequestToken;

                    this.Twitter_Settings.Model.RequestToken = requestToken;
                    this.Twitter_Settings.Save();

                    Uri uri = myTwitterService.GetAuthorizationUri(requestToken);

                    // Opens the authorization URI with the platform shell; the user reads the PIN
                    // there and types it into ui_TextBox.
                    Shell.Action psAction = Shell.Action.BrowserAction(uri.ToString());
                    Shell.Execute(ref psAction);

                    Form_TwitterPinEntry("Authorization Required", "Please Enter Pin...");

                });
            };

            bw.RunWorkerAsync(); 
        }

        /// <summary>
        /// Step two of sign-in. The request token comes from Twitter_Settings and the PIN from the
        /// text field; the exchange for an access token runs on a worker. A thrown error, a
        /// non-token result or a UserId of 0 or less all clear the stored tokens and show an error.
        /// Otherwise the access token is saved, the form hides, and the sign-out button gets full
        /// alpha.
        /// </summary>
        private void ConfirmPin()
        {
            OAuthRequestToken requestToken = this.Twitter_Settings.Model.RequestToken;

            Form_ShowGenericLoading("Please Wait", "Requesting Access Token...");

            Twitter_Dispatcher.BeginInvoke(() =>
            {

                // The PIN is read inside the dispatched closure, after the loading dialog has
                // replaced the form.
                string twitPIN = this.ui_TextBox.Text;

                BackgroundWorker bw = new BackgroundWorker();

                bw.DoWork += (bw_sender, bw_e) =>
                {
                    OAuthAccessToken accessToken = myTwitterService.GetAccessToken(requestToken, twitPIN);
                    bw_e.Result = accessToken;
                };

                bw.RunWorkerCompleted += (bw_sender, bw_e) =>
                {
                    Twitter_Dispatcher.BeginInvoke(() =>
                    {
                        if (bw_e.Error != null || bw_e.Cancelled || bw_e.Result is OAuthAccessToken == false)
                        {
                            this.Twitter_Settings.Delete();
                            this.Twitter_Settings.Model.AccessToken = null;
                            this.Twitter_Settings.Model.RequestToken = null;

                            Form_ShowGenericError("Submission Failed", "");
                            return;
                        }

                        OAuthAccessToken oAuthAccessToken = bw_e.Result as OAuthAccessToken;

                        // A token object with no positive user id is treated as a failed login,
                        // just like a thrown error.
                        if (oAuthAccessToken.UserId <= 0)
                        {
                            this.Twitter_Settings.Delete();
                            this.Twitter_Settings.Model.AccessToken = null;
                            this.Twitter_Settings.Model.RequestToken = null;

                            Form_ShowGenericError("Submission Failed", "");
                        }
                        else
                        {

                            this.Twitter_Settings.Model.AccessToken = oAuthAccessToken;
                            this.Twitter_Settings.Save();

                            Form_HideTwitter();

                            this.sprite_SignIn.Color.A = 0.5f;
                            this.sprite_SignOut.Color.A = 1.0f;
                        }

                    }
                    );
                };
                bw.RunWorkerAsync();
            });
        }

        /// <summary>
        /// Runs every frame. Touch handling splits on whether the dialog is visible: while held,
        /// touched buttons grow and sliders follow the finger; on release the touched button acts
        /// and every scale resets. The clamps, volume updates and back check run only while the
        /// dialog is hidden, and the dispatcher is pumped on every frame.
        /// </summary>
        public override void Update(float dt)
        {
            base.Update(dt);

            // Passes raw touch data to the UI scene so the PIN field can take focus and text
            // input.
            UISystem.Update(Sce.PlayStation.Core.Input.Touch.GetData(0));
            // Touch position converted into this scene's coordinates, which every hit test below
            // uses.
            Vector2 touchAdjusted = Director.Instance.CurrentScene.Camera.GetTouchPos(0);


            // Down is true every frame the finger is held; Press is true only on the first of
            // those frames.
            if (Input2.Touch00.Down)
            {
                if (sprite_TwitterDialog.Visible == true)
                {
                    if (sprite_SubmitButton.IsWorldPointInsideContentLocalBounds(touchAdjusted))
                    {
                        this.sprite_SubmitButton.Scale = new Vector2(1.1f);
                    }
                    else if (this.sprite_CloseButton.IsWorldPointInsideContentLocalBounds(touchAdjusted))
                    {
                        this.sprite_CloseButton.Scale = new Vector2(1.1f);
                    }
                }
                else
                {
                    if (sprite_SignIn.IsWorldPointInsideContentLocalBounds(touchAdjusted))
                    {
                        this.sprite_SignIn.Scale = new Vector2(1.1f);
                    }
                    else if (sprite_SignOut.IsWorldPointInsideContentLocalBounds(touchAdjusted))
                    {
                        this.sprite_SignOut.Scale = new Vector2(1.1f);
                    }
                    else if (sprite_Credits.IsWorldPointInsideContentLocalBounds(touchAdjusted))
                    {
                        this.sprite_Credits.Scale = new Vector2(1.2f);
                    }

                    //Adjust BGM
                    if (Input2.Touch00.Press && adjustBGM == false && Support.IsPointInPaddedBounds(sprite_BgmSlider, touchAdjusted, 15f))
                    {
                        adjustBGM = true;
                        this.sprite_BgmSlider.Position = new Vector2(sprite_BgmSlider.Position.X, touchAdjusted.Y);
                    }
                    if (adjustBGM)
                    {
                        this.sprite_BgmSlider.Position = new Vector2(sprite_BgmSlider.Position.X, touchAdjusted.Y);
                    }


                    //Adjust SFX
                    if (Input2.Touch00.Press && adjustSFX == false && Support.IsPointInPaddedBounds(sprite_SfxSlider, touchAdjusted, 15f))
                    {
                        adjustSFX = true;
                        this.sprite_SfxSlider.Position = new Vector2(sprite_SfxSlider.Position.X, touchAdjusted.Y);
                    }
                    if (adjustSFX)
                    {
                        this.sprite_SfxSlider.Position = new Vector2(sprite_SfxSlider.Position.X, touchAdjusted.Y);
                    }

                }
            }
            else if (Input2.Touch00.Release)
            {
                if (sprite_TwitterDialog.Visible == true)
                {
                    // Buttons act only when the release also falls inside the dialog sprite's
                    // bounds.
                    if (sprite_TwitterDialog.IsWorldPointInsideContentLocalBounds(touchAdjusted))
                    {
                        if (sprite_SubmitButton.IsWorldPointInsideContentLocalBounds(touchAdjusted) && sprite_SubmitButton.Visible == true)
                        {
                            // Hidden before ConfirmPin so a second tap cannot send the PIN twice.
                            sprite_SubmitButton.Visible = false;
                            ConfirmPin();
                        }
                        else if (this.sprite_CloseButton.IsWorldPointInsideContentLocalBounds(touchAdjusted))
                        {
                            Form_HideTwitter();
                        }
                    }
                    this.sprite_CloseButton.Scale = new Vector2(1f);
                    this.sprite_SubmitButton.Scale = new Vector2(1f);
                }
                else
                {
                    if (sprite_Credits.IsWorldPointInsideContentLocalBounds(touchAdjusted))
                    {
                        // Leaves this screen; the scene change runs OnExit, which saves the
                        // volumes.
                        Director.Instance.ReplaceScene(new TransitionSolidFade(new CreditsScreen("Credits")) { Duration = 1 });
                    }
                    else if (sprite_SignOut.IsWorldPointInsideContentLocalBounds(touchAdjusted))
                    {
                        this.sprite_SignIn.Color.A = 1.0f;
                        this.sprite_SignOut.Color.A = 0.5f;

                        // Signing out clears both stored tokens, whatever the current state.
                        this.Twitter_Settings.Delete();
                        this.Twitter_Settings.Model.AccessToken = null;
                        this.Twitter_Settings.Model.RequestToken = null;
                    }
                    else if (sprite_SignIn.IsWorldPointInsideContentLocalBounds(touchAdjusted) && sprite_DimBG.Visible == false)
                    {
                        BeginTwitterSignIn();
                    }

                    this.sprite_Credits.Scale = new Vector2(1f);
                    this.sprite_SignIn.Scale = new Vector2(1f);
                    this.sprite_SignOut.Scale = new Vector2(1f);

                    // Releasing anywhere ends both drags.
                    this.adjustBGM = false;
                    this.adjustSFX = false;
                }
            }


            if (sprite_TwitterDialog.Visible == false)
            {
                // The clamps must run before the setters, so a slider pushed off the bar is put
                // back and its volume pinned before the height is turned into a volume.
                this.InSlideRange();

                this.SFXInSlideRange();

                SetBGMVolume();
                SetSFXVolume();

                // The back touch is checked only with the dialog hidden, so the dialog cannot be
                // left by backing out of the screen.
                base.CheckBackTouch();
            }

            // Runs every frame, so queued sign-in results are handled even while the dialog is up.
            this.Twitter_Dispatcher.DoEvents();
        }

        /// <summary>
        /// Shows one level icon from sfxOldVolume: above 0.7 level 3, above 0.4 level 2, above 0
        /// level 1. For example, 0.7 exactly shows level 2. At 0 no branch runs and the icons keep
        /// their current visibility.
        /// </summary>
        private void ManageSoundIcon()
        {
            if (sfxOldVolume > 0.7f)
            {
                this.sprite_SFX_Level3.Visible = true;
                this.sprite_SFX_Level2.Visible = false;
                this.sprite_SFX_Level1.Visible = false;
            }
            else if (sfxOldVolume > 0.4f)
            {
                this.sprite_SFX_Level2.Visible = true;
                this.sprite_SFX_Level3.Visible = false;
                this.sprite_SFX_Level1.Visible = false;
            }
            else if (sfxOldVolume > 0f)
            {
                this.sprite_SFX_Level1.Visible = true;
                this.sprite_SFX_Level2.Visible = false;
                this.sprite_SFX_Level3.Visible = false;
            }
        }

        /// <summary>
        /// Returns true while the slider is fully inside the bar. Past the bottom it mutes the
        /// music, records 0 and moves the slider 0.01 back inside. Past the top it sets full volume
        /// and moves it 0.01 inside. Example: if soundBarBottom is 194 and sliderBottom is -20, a
        /// bottom clamp puts Y at 214.01. That maps to about 0.039, under the 0.05 floor in
        /// SetBGMVolume, so the recorded 0 stands.
        /// </summary>
        public bool InSlideRange()
        {

            if (sprite_BgmSlider.Position.Y + sliderBottom > soundBarBottom && sprite_BgmSlider.Position.Y + sliderTop < soundBarTop)
            {
                return true;
            }
            else if (sprite_BgmSlider.Position.Y + sliderBottom < soundBarBottom)
            {

                AudioCache.SetBackGroundVolume(0f);
                this.bgmOldVolume = 0;
                // After this move, the next frame's test finds the slider in range.
                this.sprite_BgmSlider.Position = new Vector2(sliderXPos, soundBarBottom - sliderBottom + 0.01f);
            }
            else if (sprite_BgmSlider.Position.Y + sliderTop > soundBarTop)
            {

                AudioCache.SetBackGroundVolume(1f);
                this.sprite_BgmSlider.Position = new Vector2(sliderXPos, soundBarTop - sliderTop - 0.01f);
            }
            return false;
        }

        /// <summary>
        /// Same clamp as InSlideRange for the effects slider, but the slider is moved 1 unit back
        /// inside the bar instead of 0.01.
        /// </summary>
        private bool SFXInSlideRange()
        {
            if (sprite_SfxSlider.Position.Y + sliderBottom > soundBarBottom && sprite_SfxSlider.Position.Y + sliderTop < soundBarTop)
            {
                return true;
            }
            else if (sprite_SfxSlider.Position.Y + sliderBottom < soundBarBottom)
            {
                AudioCache.SetEffectVolume(0f);
                this.sfxOldVolume = 0;
                this.sprite_SfxSlider.Position = new Vector2(sliderFX_XPos, soundBarBottom - sliderBottom + 1);

            }
            else if (sprite_SfxSlider.Position.Y + sliderTop > soundBarTop)
            {
                AudioCache.SetEffectVolume(1f);
                this.sprite_SfxSlider.Position = new Vector2(sliderFX_XPos, soundBarTop - sliderTop - 1);
            }
            return false;
        }

        private void SetBGMVolume()
        {
            // Converts height to volume with the inverse of the OnEnter placement. Values outside
            // 0.05 to 1, or equal to the last accepted value, are ignored, so bgmOldVolume keeps
            // its value.
            this.bgmVolume = (this.sprite_BgmSlider.Position.Y - barOffset) / barRange;
            if (bgmVolume != bgmOldVolume && bgmVolume >= 0.05f && bgmVolume <= 1f)
            {
                AudioCache.SetBackGroundVolume(bgmVolume);
                // The engine receives the raw value, but anything under 0.07 is kept as 0. That 0
                // is what gets saved, so a slider left near the bottom reopens muted. With
                // barOffset 194, Y = 224.72 gives 0.06, which plays at 0.06 but is saved as 0.
                if (bgmVolume < 0.07f)
                {
                    bgmVolume = 0;
                }
                this.bgmOldVolume = bgmVolume;
            }
        }

        private void SetSFXVolume()
        {
            // Same conversion for effects. Here the snap to 0 uses 0.06, and the icon is refreshed
            // after each accepted change; for example, 0.55 shows the level 2 icon.
            this.sfxVolume = (this.sprite_SfxSlider.Position.Y - barOffset) / barRange;
            if (sfxVolume != sfxOldVolume && sfxVolume >= 0.05f && sfxVolume <= 1f)
            {
                AudioCache.SetEffectVolume(sfxVolume);
                if (sfxVolume < 0.06f)
                {
                    sfxVolume = 0;
                }

                this.sfxOldVolume = sfxVolume;
                ManageSoundIcon();
            }
        }

        /// <summary>
        /// Sets the text first so the measured bounds match it, then places the rotated labels.
        /// Each line's width is centred along Y, and the second line sits one first-line height
        /// further along X. The center flag only chooses between the middle of the screen and 120
        /// units left of it.
        /// </summary>
        private void SetLabels(string lineOne, string lineTwo, bool center)
        {
            this.label_FirstLine.Text = lineOne;
            this.label_SecondLine.Text = lineTwo;

            float lineOneWidth = label_FirstLine.GetlContentLocalBounds().Size.X;
            float lineOneHeight = label_FirstLine.GetlContentLocalBounds().Size.Y;

            float lineTwoWidth = label_SecondLine.GetlContentLocalBounds().Size.X;

            if (center)
            {
                // If lineOneWidth is 200 and half the design height is 450, the first line starts
                // at Y = 450 - 100 = 350.
                this.label_FirstLine.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 2f, (CIConfig.DESIGN_RESOLUTION.Y / 2f) - (lineOneWidth / 2));
                this.label_SecondLine.Position = new Vector2(label_FirstLine.Position.X + lineOneHeight, (CIConfig.DESIGN_RESOLUTION.Y / 2f) - (lineTwoWidth / 2));
            }
            else
            {
                this.label_FirstLine.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 2f - 120, (CIConfig.DESIGN_RESOLUTION.Y / 2f) - (lineOneWidth / 2));
                this.label_SecondLine.Position = new Vector2(label_FirstLine.Position.X + lineOneHeight, (CIConfig.DESIGN_RESOLUTION.Y / 2f) - (lineTwoWidth / 2));
            }
        }

        /// <summary>
        /// Shows the full PIN form: dim background, dialog, close and submit buttons, text box,
        /// labels and status line. The text field is placed in viewport pixels. When the viewport
        /// height is not 544, X scales by height / 544 and Y by width / 960; with height 1088 and
        /// width 1920, both are 2 and X becomes 552.
        /// </summary>
        private void Form_TwitterPinEntry(string lineOne, string lineTwo)
        {
            float screenHeight = CIConfig.GetViewPortHeight();
            float xScale = 1.0f;
            float yScale = 1.0f;

            if (screenHeight != 544f)
            {
                xScale = screenHeight / 544f;
                yScale = CIConfig.GetViewPortWidth() / 960f;
            }

            this.ui_TextBox.SetPosition(276f * xScale, 478.0f * yScale);
            this.ui_TextBox.SetSize(390.0f * yScale, 75.0f * yScale);

            this.sprite_DimBG.Visible = true;
            this.sprite_TwitterDialog.Visible = true;
            this.sprite_CloseButton.Visible = true;
            this.sprite_TextBox.Visible = true;
            this.sprite_SubmitButton.Visible = true;
            this.ui_TextBox.Visible = true;
            this.label_FirstLine.Visible = true;
            this.label_SecondLine.Visible = true;

            // Left-aligned so the lines sit clear of the text box.
            SetLabels(lineOne, lineTwo, false);
            this.label_Status.Position = new Vector2(86f, -250f);
            this.label_Status.Visible = true;
        }

        /// <summary>
        /// Error form: a close button moved back to its default spot and centred text; no text box
        /// and no submit button. The dim background is left as it is.
        /// </summary>
        private void Form_ShowGenericError(string lineOne, string lineTwo)
        {
            this.sprite_CloseButton.Position = new Vector2(CIConfig.DESIGN_RESOLUTION.X / 2f - 150f, CIConfig.DESIGN_RESOLUTION.Y / 2f + 250f);

            this.sprite_TwitterDialog.Visible = true;
            this.sprite_CloseButton.Visible = true;
            this.sprite_TextBox.Visible = false;
            this.sprite_SubmitButton.Visible = false;
            this.ui_TextBox.Visible = false;
            this.label_FirstLine.Visible = true;
            this.label_SecondLine.Visible = true;

            SetLabels(lineOne, lineTwo, true);

        }
        /// <summary>
        /// Loading form: centred text with no buttons, and the dim background is left as it is.
        /// </summary>
        private void Form_ShowGenericLoading(string lineOne, string lineTwo)
        {
            this.sprite_TwitterDialog.Visible = true;
            this.sprite_CloseButton.Visible = false;
            this.sprite_TextBox.Visible = false;
            this.sprite_SubmitButton.Visible = false;
            this.ui_TextBox.Visible = false;
            this.label_FirstLine.Visible = true;
            this.label_SecondLine.Visible = true;

            SetLabels(lineOne, lineTwo, true);
        }

        /// <summary>
        /// Hides every dialog piece, including the dim background, which re-enables sign-in on
        /// release.
        /// </summary>
        private void Form_HideTwitter()
        {
            this.sprite_DimBG.Visible = false;
            this.sprite_TwitterDialog.Visible = false;
            this.sprite_CloseButton.Visible = false;
            this.sprite_TextBox.Visible = false;
            this.sprite_SubmitButton.Visible = false;
            this.ui_TextBox.Visible = false;
            this.label_FirstLine.Visible = false;
            this.label_SecondLine.Visible = false;
            this.label_Status.Visible = false;
        }

        /// <summary>
        /// Disposes the UI scene widgets and then saves both volumes; Flush writes them out before
        /// the base exit runs.
        /// </summary>
        public override void OnExit()
        {
            //clean up the low-level
            this.ui_TextBox.Dispose();
            this._uiScene.RootWidget.Dispose();

            // These are the last values accepted by SetBGMVolume and SetSFXVolume, or 0 from a
            // slider pushed past the bottom. Small values have already been snapped to 0 there.
            UserDefault.SetFloatForKey(UserDefault.BGM_VOLUME, this.bgmOldVolume);
            UserDefault.SetFloatForKey(UserDefault.SFX_VOLUME, this.sfxOldVolume);
            UserDefault.Flush();
            base.OnExit();
        }

        /// <summary>
        /// The UI scene is rendered after the base draw, so the PIN field is drawn on top of the
        /// sprites.
        /// </summary>
        public override void Draw()
        {
            base.Draw();
            UISystem.Render();
        }
    }
}
