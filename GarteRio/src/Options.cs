/*
 * Runs an options screen: volume bars for music and sound effects, a choice of gamepad, keyboard
 * or mouse controls, and a fullscreen or windowed toggle. All of it lives in one static scene
 * graph that every instance shares. A subclass has to call SetupAudio, BuildScene, LoadActions and
 * LoadIntervals in that order, because each step reads what the previous one set. Enter slides the
 * panel into place and only then registers the gamepad handlers; Leave unregisters them first,
 * slides the panel away and saves both volumes. Each frame, Update places the check marks and the
 * highlight from the current settings and applies mouse clicks, while the stick and D-pad handlers
 * move the selection and nudge the volumes.
 */
using System;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using SteamWrapper;
namespace GarteRio
{
    /// <summary>
    /// Everything visual, and the selected row, lives in static fields, so every subclass instance
    /// draws and edits the same panel. Per-instance state is only the intervals, the cached input
    /// delegates, the stick cooldown and whether input is live. Subclasses supply AttachCards,
    /// which the enter and leave sequences call with true and false.
    /// </summary>
    internal abstract class Options : ExEngine.ExFSM.IState
    {
        /// <summary>
        /// The values double as indexes: SoundFx and Music are 0 and 1, the two slots of
        /// controlBar. The declaration order is the vertical navigation order that the stick wraps
        /// through.
        /// </summary>
        protected enum BarOption : int
        {
            SoundFx = 0,
            Music = 1,
            FULL_SCREEN = 2,
            WINDOWED = 3,
            XBOX_CONTROLLER = 4,
            KEYBORAD = 5,
            MOUSE = 6
        }
        private const float BAR_SELECTED_ALPHA = 1f;
        private const float BAR_UNSELECTED_ALPHA = 0.3f;
        private const float DEFAULT_BAR_SCALE = 1f;
        private const float MAX_CATEGORY_SCALE = 2f;
        /// <summary>
        /// Must equal the number of BarOption members, since HandleLeftThumbstick wraps the
        /// selection modulo this count; for example, moving down from MOUSE gives (6 + 1) % 7 = 0.
        /// </summary>
        private const int BAR_COUNT = 7;
        /// <summary>
        /// Guards BuildScene so the shared static scene is created once per process, however many
        /// instances call it.
        /// </summary>
        private static bool isSceneBuilt = false;
        /// <summary>
        /// Indexed by (int)BarOption, so only SoundFx (0) and Music (1) are valid indexes; every
        /// caller either passes one of those two or checks for them first.
        /// </summary>
        protected static Options.Bar[] controlBar = new Options.Bar[2];
        protected static ExNode m_Root;
        protected ExGenInterval<Vector3> m_FlyInv;
        protected ExSequence m_EnterInv;
        protected ExSequence m_LeaveInv;
        protected ExLerpSingle m_FadeMusicBarInv;
        protected ExLerpSingle m_FadeSfxBarInv;
        protected Action<Vector3, Vector3, float> m_OnFly;
        protected Action<float> m_OnFadeMusicBar;
        protected Action<float> m_OnFadeSfxBar;
        private Action<Vector2> m_HandleLeftThumbstick;
        private Action m_OnAButtonDown;
        private Action m_OnBButtonDown;
        private Action m_OnLeftDpad;
        private Action m_OnRightDpad;
        private Action m_OnUpDpad;
        private Action m_OnDownDpad;
        /// <summary>
        /// Cooldown for stick and D-pad selection moves: Update counts it down, and
        /// HandleLeftThumbstick acts only once it is at or below zero. Its default is zero, so the
        /// first move is never delayed.
        /// </summary>
        private TimeSpan m_TimeDelay;
        /// <summary>
        /// Static, so the selected row outlives an instance, though Enter resets it to SoundFx.
        /// </summary>
        private static Options.BarOption currentBarOption = Options.BarOption.SoundFx;
        private static AudioCategory musicCategory;
        private static AudioCategory soundFxCategory;
        private static ExAtlasCardNode m_pad;
        private static ExAtlasCardNode m_fullscreen;
        private static ExAtlasCardNode m_selected;
        private static ExAtlasCardNode m_fullscreen_on;
        private static ExAtlasCardNode m_fullscreen_off;
        /// <summary>
        /// True only between EnableKeys, at the end of the enter sequence, and DisableKeys, at the
        /// start of the leave sequence, so mouse clicks are ignored while the panel flies in or
        /// out.
        /// </summary>
        private bool inputEnabled;
        /// <summary>
        /// These two flags form a one-frame edge detector. HandleLeftThumbstick sets the current
        /// flag while it changes the sound-effects volume, and Update plays a sample once the flag
        /// drops, so the sample plays once after a run of adjustments rather than on every step.
        /// </summary>
        private static bool isPrevSfxUpdated = false;
        private static bool isCurrSfxUpdated = false;
        protected abstract void AttachCards(bool attach);
        /// <summary>
        /// SetupAudio has to run first, because the two SetVolumeBarScale calls below push the
        /// saved volumes into its audio categories. Later calls return at once and leave the
        /// existing nodes and their current bar values untouched.
        /// </summary>
        protected void BuildScene()
        {
            if (Options.isSceneBuilt)
            {
                return;
            }
            Options.isSceneBuilt = true;
            Options.m_Root = new ExNode("Root");
            ExTextureAtlas sharedAtlas = ExSingleton<ExContent>.Instance.Load<ExTextureAtlas>("Images\\UI\\pcOptions\\pcOptions");
            ExTextureAtlas.CoordData coord = sharedAtlas.GetCoord("ui_option_bg");
            ExAtlasCardNode background = new ExAtlasCardNode(sharedAtlas);
            background.SelectTexture("ui_option_bg");
            background.SetAlphaBlending(ExAlphaBlendingMode.Overwrite, true);
            background.SetRenderState(ExRenderState.CullClockwiseFace, false);
            background.SetRenderState(ExRenderState.CullCounterClockwiseFace, false);
            // Keeps the atlas region's aspect ratio: the height is fixed at 10 units and the width
            // is 10 times the region's pixel width over its pixel height, so a 1280 by 720 pixel
            // region comes out about 17.8 by 10.
            float barScale = 10f;
            float x = barScale * (sharedAtlas.Texture.Width * coord.DimUV.X) / (sharedAtlas.Texture.Height * coord.DimUV.Y);
            background.SetLocalScaleX(x);
            background.SetLocalScaleY(barScale);
            // Bars are created at full scale (1) and then set right away from the saved volumes
            // below. Slot 0 is the sound-effects bar and slot 1 the music bar, matching the
            // BarOption values.
            Options.controlBar[0] = new Options.Bar(sharedAtlas, "ui_soundBar", 10.5f, 1f);
            Options.controlBar[0].Root.SetLocalTranslate(new Vector3(-5.3f, 1.5f, 0f));
            Options.controlBar[1] = new Options.Bar(sharedAtlas, "ui_soundBar", 10.5f, 1f);
            Options.controlBar[1].Root.SetLocalTranslate(new Vector3(-5.3f, -1.4f, 0f));
            // Seeds both bars and both audio categories from the persisted settings, which Leave
            // writes back.
            this.SetVolumeBarScale(Options.BarOption.Music, ExSingleton<DataMan>.Instance.VolumeBG);
            this.SetVolumeBarScale(Options.BarOption.SoundFx, ExSingleton<DataMan>.Instance.VolumeFX);
            // m_pad and m_fullscreen use the same check-mark texture and get no position here;
            // each frame, Update moves them onto the active control-scheme row and display-mode
            // row.
            Options.m_pad = new ExAtlasCardNode(sharedAtlas);
            Options.m_pad.SelectTexture("ui_option_check");
            Options.m_pad.SetAlphaBlending(ExAlphaBlendingMode.Overwrite, true);
            Options.m_pad.SetRenderState(ExRenderState.CullClockwiseFace, false);
            Options.m_pad.SetRenderState(ExRenderState.CullCounterClockwiseFace, false);
            Options.m_pad.SetLocalScale(1f);
            Options.m_fullscreen = new ExAtlasCardNode(sharedAtlas);
            Options.m_fullscreen.SelectTexture("ui_option_check");
            Options.m_fullscreen.SetAlphaBlending(ExAlphaBlendingMode.Overwrite, true);
            Options.m_fullscreen.SetRenderState(ExRenderState.CullClockwiseFace, false);
            Options.m_fullscreen.SetRenderState(ExRenderState.CullCounterClockwiseFace, false);
            Options.m_fullscreen.SetLocalScale(1f);
            Options.m_selected = new ExAtlasCardNode(sharedAtlas);
            Options.m_selected.SelectTexture("ui_option_selected");
            Options.m_selected.SetAlphaBlending(ExAlphaBlendingMode.Overwrite, true);
            Options.m_selected.SetRenderState(ExRenderState.CullClockwiseFace, false);
            Options.m_selected.SetRenderState(ExRenderState.CullCounterClockwiseFace, false);
            // The on and off labels share size and position; Update hides whichever one does not
            // match fullscreen availability.
            Options.m_fullscreen_on = new ExAtlasCardNode(sharedAtlas);
            Options.m_fullscreen_on.SelectTexture("ui_fullscreen_on");
            Options.m_fullscreen_on.SetAlphaBlending(ExAlphaBlendingMode.Overwrite, true);
            Options.m_fullscreen_on.SetRenderState(ExRenderState.CullClockwiseFace, false);
            Options.m_fullscreen_on.SetRenderState(ExRenderState.CullCounterClockwiseFace, false);
            Options.m_fullscreen_on.SetLocalScaleY(0.63f);
            Options.m_fullscreen_on.SetLocalScaleX(3.5f);
            Options.m_fullscreen_on.SetLocalTranslate(new Vector3(-1.68f, -5.75f, 0f));
            Options.m_fullscreen_off = new ExAtlasCardNode(sharedAtlas);
            Options.m_fullscreen_off.SelectTexture("ui_fullscreen_off");
            Options.m_fullscreen_off.SetAlphaBlending(ExAlphaBlendingMode.Overwrite, true);
            Options.m_fullscreen_off.SetRenderState(ExRenderState.CullClockwiseFace, false);
            Options.m_fullscreen_off.SetRenderState(ExRenderState.CullCounterClockwiseFace, false);
            Options.m_fullscreen_off.SetLocalScaleY(0.63f);
            Options.m_fullscreen_off.SetLocalScaleX(3.5f);
            Options.m_fullscreen_off.SetLocalTranslate(new Vector3(-1.68f, -5.75f, 0f));
            Options.m_Root.AttachChild(background);
            Options.m_Root.AttachChild(Options.controlBar[0].Root);
            Options.m_Root.AttachChild(Options.controlBar[1].Root);
            Options.m_Root.AttachChild(Options.m_pad);
            Options.m_Root.AttachChild(Options.m_fullscreen);
            Options.m_Root.AttachChild(Options.m_selected);
            Options.m_Root.AttachChild(Options.m_fullscreen_on);
            Options.m_Root.AttachChild(Options.m_fullscreen_off);
        }
        /// <summary>
        /// Must run before BuildScene, which pushes the saved volumes through these two categories.
        /// </summary>
        protected void SetupAudio()
        {
            Options.musicCategory = ExSingleton<ExSound>.Instance.AudioEngine.GetCategory("Music");
            Options.soundFxCategory = ExSingleton<ExSound>.Instance.AudioEngine.GetCategory("SoundFX");
        }
        /// <summary>
        /// Must run after LoadActions, because each fly and fade interval receives the delegate
        /// field's value when it is constructed, so fields assigned later would not reach it. Both
        /// sequences reuse the single m_FlyInv, whose start and end Enter and Leave set before
        /// playing. The function steps make the keys go live only after the panel has arrived and
        /// go dead before it starts to leave.
        /// </summary>
        protected virtual void LoadIntervals()
        {
            this.m_FlyInv = new ExGenInterval<Vector3>(this.m_OnFly, 0.8f, Vector3.Zero, Vector3.Zero);
            this.m_EnterInv = new ExSequence(new ExInterval[]
            {
                new ExFuncInterval<bool>(new Action<bool>(this.AttachCards), true),
                this.m_FlyInv,
                new ExFuncInterval(new Action(this.EnableKeys))
            });
            this.m_LeaveInv = new ExSequence(new ExInterval[]
            {
                new ExFuncInterval(new Action(this.DisableKeys)),
                this.m_FlyInv,
                new ExFuncInterval<bool>(new Action<bool>(this.AttachCards), false)
            });
            // Each fade calls the matching bar's SetAlpha with values lerped over 0.2 seconds; per
            // LoadActions, the music fade drives slot 1 and the sound-effects fade slot 0.
            this.m_FadeMusicBarInv = new ExLerpSingle(this.m_OnFadeMusicBar, 0.2f, 0f, 0f);
            this.m_FadeSfxBarInv = new ExLerpSingle(this.m_OnFadeSfxBar, 0.2f, 0f, 0f);
        }
        /// <summary>
        /// Must run after BuildScene, because the two fade delegates are bound to the bars in
        /// controlBar, which stay default structs until BuildScene fills them. Caching each handler
        /// in a field lets EnableKeys and DisableKeys register and unregister the very same
        /// delegate objects.
        /// </summary>
        protected void LoadActions()
        {
            this.m_OnAButtonDown = new Action(this.OnAButtonDown);
            this.m_OnBButtonDown = new Action(this.OnBButtonDown);
            this.m_OnFly = new Action<Vector3, Vector3, float>(this.OnFly);
            this.m_HandleLeftThumbstick = new Action<Vector2>(this.HandleLeftThumbstick);
            this.m_OnLeftDpad = new Action(this.OnLeftDpad);
            this.m_OnRightDpad = new Action(this.OnRightDpad);
            this.m_OnDownDpad = new Action(this.OnDownDpad);
            this.m_OnUpDpad = new Action(this.OnUpDpad);
            this.m_OnFadeMusicBar = new Action<float>(Options.controlBar[1].SetAlpha);
            this.m_OnFadeSfxBar = new Action<float>(Options.controlBar[0].SetAlpha);
        }
        /// <summary>
        /// Clearing both sound flags first keeps a stale adjustment from the last visit from
        /// playing a sample on the first Update. The panel starts 20 units above its resting place
        /// and eases down to the origin, and the sequence then enables input.
        /// </summary>
        public virtual void Enter()
        {
            Options.isPrevSfxUpdated = false;
            Options.isCurrSfxUpdated = false;
            this.m_FlyInv.Stop();
            this.m_FlyInv.Start = new Vector3(0f, 20f, 0f);
            this.m_FlyInv.End = new Vector3(0f, 0f, 0f);
            Options.m_Root.SetLocalTranslate(this.m_FlyInv.Start);
            this.SelectBar(Options.BarOption.SoundFx);
            this.m_EnterInv.Play();
        }
        /// <summary>
        /// Stopping both intervals and starting the fly from the panel's current position lets a
        /// leave interrupt an unfinished entry without a jump; the panel then moves 20 units down
        /// from wherever it is. Volumes are saved from the bars' clamped scales, not from the audio
        /// categories, which hold twice those values.
        /// </summary>
        public virtual void Leave()
        {
            this.m_EnterInv.Stop();
            this.m_FlyInv.Stop();
            this.m_FlyInv.Start = Options.m_Root.GetLocalTranslate();
            this.m_FlyInv.End = this.m_FlyInv.Start + new Vector3(0f, -20f, 0f);
            this.m_LeaveInv.Play();
            ExSingleton<DataMan>.Instance.VolumeBG = Options.controlBar[1].Scale;
            ExSingleton<DataMan>.Instance.VolumeFX = Options.controlBar[0].Scale;
            ExSingleton<DataMan>.Instance.SaveOptions();
        }
        /// <summary>
        /// Places the check marks and the highlight from DataMan and the selected row on every
        /// frame rather than on change, so settings altered elsewhere show up at once. Mouse
        /// handling runs last and may change those settings for the next frame.
        /// </summary>
        public void Update(GameTime time)
        {
            // Counts down only while not yet negative, so the delay ends slightly below zero and
            // stays there until the next selection move resets it.
            if (this.m_TimeDelay >= TimeSpan.Zero)
            {
                this.m_TimeDelay -= time.ElapsedGameTime;
            }
            bool isFullscreenAvailable = TrinoSteamWrapper.IsFullScreenAvailable(Config.WINDOW_WIDTH, Config.WINDOW_HEIGHT);
            // Fires on the falling edge. For example, on a frame where the stick pushed the
            // sound-effects bar, this check sees previous false and current true and stores true.
            // When a later stick call leaves the current flag false, previous is still true, so
            // the sample plays once.
            if (Options.isPrevSfxUpdated && !Options.isCurrSfxUpdated)
            {
                ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
            }
            Options.isPrevSfxUpdated = Options.isCurrSfxUpdated;
            if (ExSingleton<DataMan>.Instance.IsFullScreen)
            {
                // These are hand-placed panel coordinates: the check mark sits on the fullscreen
                // row when fullscreen is on and on the windowed row when it is off.
                Vector3 localTranslate = new Vector3(-4.35f, -5.65f, 0f);
                Options.m_fullscreen.SetLocalTranslate(localTranslate);
            }
            else
            {
                Vector3 localTranslate = new Vector3(-4.35f, -6.9f, 0f);
                Options.m_fullscreen.SetLocalTranslate(localTranslate);
            }
            // Any other ControlConfig value leaves the pad check mark where it was.
            switch (ExSingleton<DataMan>.Instance.ControlConfig)
            {
                case DataMan.ControlOption.GamePad:
                    {
                        Vector3 localTranslate = new Vector3(-4.35f, 7.2f, 0f);
                        Options.m_pad.SetLocalTranslate(localTranslate);
                        break;
                    }
                case DataMan.ControlOption.Keyboard:
                    {
                        Vector3 localTranslate = new Vector3(-4.35f, 6.05f, 0f);
                        Options.m_pad.SetLocalTranslate(localTranslate);
                        break;
                    }
                case DataMan.ControlOption.Mouse:
                    {
                        Vector3 localTranslate = new Vector3(-4.35f, 4.82f, 0f);
                        Options.m_pad.SetLocalTranslate(localTranslate);
                        break;
                    }
            }
            Options.m_selected.SetLocalScaleX(4f);
            Options.m_selected.SetLocalScaleY(0.5f);
            switch (Options.currentBarOption)
            {
                case Options.BarOption.XBOX_CONTROLLER:
                    {
                        Vector3 localTranslate = new Vector3(-1.3f, 6.65f, 0f);
                        Options.m_selected.SetLocalTranslate(localTranslate);
                        break;
                    }
                case Options.BarOption.KEYBORAD:
                    {
                        Vector3 localTranslate = new Vector3(-1.3f, 5.5f, 0f);
                        Options.m_selected.SetLocalTranslate(localTranslate);
                        break;
                    }
                case Options.BarOption.MOUSE:
                    {
                        Vector3 localTranslate = new Vector3(-1.3f, 4.4f, 0f);
                        Options.m_selected.SetLocalTranslate(localTranslate);
                        break;
                    }
                case Options.BarOption.FULL_SCREEN:
                    {
                        Vector3 localTranslate = new Vector3(-1.3f, -6.2f, 0f);
                        Options.m_selected.SetLocalTranslate(localTranslate);
                        break;
                    }
                case Options.BarOption.WINDOWED:
                    {
                        Vector3 localTranslate = new Vector3(-1.3f, -7.4f, 0f);
                        Options.m_selected.SetLocalTranslate(localTranslate);
                        break;
                    }
                // SoundFx and Music show their selection through bar alpha instead (see
                // SelectBar), so the highlight is parked at x = 1000, far outside the panel.
                default:
                    {
                        Vector3 localTranslate = new Vector3(1000f, 0f, 0f);
                        Options.m_selected.SetLocalTranslate(localTranslate);
                        break;
                    }
            }
            // When fullscreen cannot be used at the configured window size, the saved setting is
            // forced back to windowed on every frame, which puts the check mark on the windowed
            // row from the next frame on.
            if (isFullscreenAvailable)
            {
                Options.m_fullscreen_off.Hide = true;
            }
            else
            {
                Options.m_fullscreen_on.Hide = true;
                ExSingleton<DataMan>.Instance.IsFullScreen = false;
            }
            // The rectangles come in a fixed order: 0 to 2 are the gamepad, keyboard and mouse
            // rows, 3 and 4 are fullscreen and windowed, 5 and 6 are the sound-effects and music
            // bars, and 7 is the back button. Only the last three make the cursor glow on hover.
            Rectangle[] mouseRect = Config.GetMouseRect(typeof(Options));
            Rectangle[] locations = new Rectangle[]
            {
                mouseRect[5],
                mouseRect[6],
                mouseRect[7]
            };
            MouseState currentMouseState = Mouse.GetState();
            Microsoft.Xna.Framework.Point point = new Microsoft.Xna.Framework.Point(currentMouseState.X, Mouse.GetState().Y);
            Rectangle[] array = locations;
            // Hover glow is applied even while input is disabled, for example during the fly-in.
            for (int i = 0; i < array.Length; i++)
            {
                Rectangle location = array[i];
                if (location.Contains(point))
                {
                    Main.SetCursorGlow();
                }
            }
            // Tests the rectangles in a fixed priority and acts only on the first match. A click
            // on fullscreen while already fullscreen, or on windowed while already windowed, falls
            // through to the later tests instead of stopping. A click that matches nothing returns
            // before the press sound.
            if (this.inputEnabled && Main.IsMouseLeftClicked())
            {
                Rectangle gamePadRect = mouseRect[0];
                Rectangle keyboardRect = mouseRect[1];
                Rectangle mouseOptionRect = mouseRect[2];
                Rectangle fullScreenRect = mouseRect[3];
                Rectangle windowedRect = mouseRect[4];
                Rectangle soundFxRect = mouseRect[5];
                Rectangle musicRect = mouseRect[6];
                Rectangle backRect = mouseRect[7];
                if (gamePadRect.Contains(point))
                {
                    ExSingleton<DataMan>.Instance.ControlConfig = DataMan.ControlOption.GamePad;
                }
                else
                {
                    if (keyboardRect.Contains(point))
                    {
                        ExSingleton<DataMan>.Instance.ControlConfig = DataMan.ControlOption.Keyboard;
                    }
                    else
                    {
                        if (mouseOptionRect.Contains(point))
                        {
                            ExSingleton<DataMan>.Instance.ControlConfig = DataMan.ControlOption.Mouse;
                        }
                        else
                        {
                            // Switching modes rebuilds the graphics buffer at the configured
                            // window size.
                            if (fullScreenRect.Contains(point) && !ExSingleton<DataMan>.Instance.IsFullScreen && isFullscreenAvailable)
                            {
                                ExSingleton<DataMan>.Instance.IsFullScreen = true;
                                ExSingleton<ExGraphics>.Instance.UpdateGraphicsBuffer(Config.WINDOW_WIDTH, Config.WINDOW_HEIGHT, ExSingleton<DataMan>.Instance.IsFullScreen);
                            }
                            else
                            {
                                if (windowedRect.Contains(point) && ExSingleton<DataMan>.Instance.IsFullScreen)
                                {
                                    ExSingleton<DataMan>.Instance.IsFullScreen = false;
                                    ExSingleton<ExGraphics>.Instance.UpdateGraphicsBuffer(Config.WINDOW_WIDTH, Config.WINDOW_HEIGHT, ExSingleton<DataMan>.Instance.IsFullScreen);
                                }
                                else
                                {
                                    if (backRect.Contains(point))
                                    {
                                        // Goes through the cached delegate, so an override of
                                        // OnBButtonDown handles back clicks as well as the B
                                        // button.
                                        this.m_OnBButtonDown();
                                    }
                                    else
                                    {
                                        if (soundFxRect.Contains(point))
                                        {
                                            // Maps the click's horizontal offset inside the bar's
                                            // rectangle to a volume: with X = 100, Width = 200 and
                                            // a click at x = 250, the scale is 150 / 200 = 0.75.
                                            // Rectangle.Contains excludes the right edge, so a
                                            // click can give 0 but never quite 1.
                                            float barScale = (float)(point.X - soundFxRect.X) / (float)soundFxRect.Width;
                                            this.SetVolumeBarScale(Options.BarOption.SoundFx, barScale);
                                            this.SelectBar(Options.BarOption.SoundFx);
                                        }
                                        else
                                        {
                                            if (musicRect.Contains(point))
                                            {
                                                float barScale = (float)(point.X - musicRect.X) / (float)musicRect.Width;
                                                this.SetVolumeBarScale(Options.BarOption.Music, barScale);
                                                this.SelectBar(Options.BarOption.Music);
                                            }
                                            else
                                            {
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Reached after every handled click, including the back button.
                ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
            }
        }
        /// <summary>
        /// The last step of the enter sequence. Each registration has to be mirrored in DisableKeys
        /// with the same button, handler type and delegate; the stick is registered as Update,
        /// while every button uses Down.
        /// </summary>
        protected void EnableKeys()
        {
            ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.A, ExInput.HandlerType.Down, this.m_OnAButtonDown);
            ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.B, ExInput.HandlerType.Down, this.m_OnBButtonDown);
            ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.LeftStick, ExInput.HandlerType.Update, this.m_HandleLeftThumbstick);
            ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.DPadLeft, ExInput.HandlerType.Down, this.m_OnLeftDpad);
            ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.DPadRight, ExInput.HandlerType.Down, this.m_OnRightDpad);
            ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.DPadUp, ExInput.HandlerType.Down, this.m_OnUpDpad);
            ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.DPadDown, ExInput.HandlerType.Down, this.m_OnDownDpad);
            this.inputEnabled = true;
        }
        /// <summary>
        /// The first step of the leave sequence; clearing inputEnabled here also stops Update from
        /// handling mouse clicks.
        /// </summary>
        protected void DisableKeys()
        {
            ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.A, ExInput.HandlerType.Down, this.m_OnAButtonDown);
            ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.B, ExInput.HandlerType.Down, this.m_OnBButtonDown);
            ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.LeftStick, ExInput.HandlerType.Update, this.m_HandleLeftThumbstick);
            ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.DPadLeft, ExInput.HandlerType.Down, this.m_OnLeftDpad);
            ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.DPadRight, ExInput.HandlerType.Down, this.m_OnRightDpad);
            ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.DPadUp, ExInput.HandlerType.Down, this.m_OnUpDpad);
            ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.DPadDown, ExInput.HandlerType.Down, this.m_OnDownDpad);
            this.inputEnabled = false;
        }
        /// <summary>
        /// Applies the row under the highlight. A does nothing on the volume bars. Fullscreen here
        /// is applied only when the display supports it.
        /// </summary>
        protected virtual void OnAButtonDown()
        {
            switch (Options.currentBarOption)
            {
                case Options.BarOption.XBOX_CONTROLLER:
                    {
                        ExSingleton<DataMan>.Instance.ControlConfig = DataMan.ControlOption.GamePad;
                        return;
                    }
                case Options.BarOption.KEYBORAD:
                    {
                        ExSingleton<DataMan>.Instance.ControlConfig = DataMan.ControlOption.Keyboard;
                        return;
                    }
                case Options.BarOption.MOUSE:
                    {
                        ExSingleton<DataMan>.Instance.ControlConfig = DataMan.ControlOption.Mouse;
                        return;
                    }
                case Options.BarOption.FULL_SCREEN:
                    {
                        // Availability is checked again at press time, so A on the fullscreen row
                        // does nothing when the display cannot run fullscreen at the configured
                        // size; the windowed row has no such check.
                        if (!TrinoSteamWrapper.IsFullScreenAvailable(Config.WINDOW_WIDTH, Config.WINDOW_HEIGHT))
                        {
                            return;
                        }
                        ExSingleton<DataMan>.Instance.IsFullScreen = true;
                        ExSingleton<ExGraphics>.Instance.UpdateGraphicsBuffer(Config.WINDOW_WIDTH, Config.WINDOW_HEIGHT, ExSingleton<DataMan>.Instance.IsFullScreen);
                        return;
                    }
                case Options.BarOption.WINDOWED:
                    {
                        ExSingleton<DataMan>.Instance.IsFullScreen = false;
                        ExSingleton<ExGraphics>.Instance.UpdateGraphicsBuffer(Config.WINDOW_WIDTH, Config.WINDOW_HEIGHT, ExSingleton<DataMan>.Instance.IsFullScreen);
                        return;
                    }
                default:
                    {
                        return;
                    }
            }
        }
        /// <summary>
        /// Virtual; the base version only plays the menu sound. Clicks on the back rectangle also
        /// land here through m_OnBButtonDown.
        /// </summary>
        protected virtual void OnBButtonDown()
        {
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
        }
        /// <summary>
        /// The D-pad reuses the stick logic, so up and down share the 400 ms cooldown.
        /// Normalization discards the magnitude of 50, giving the same 0.01 volume step per press
        /// as a fully tilted stick.
        /// </summary>
        private void OnLeftDpad()
        {
            this.HandleLeftThumbstick(new Vector2(-50f, 0f));
        }
        private void OnRightDpad()
        {
            this.HandleLeftThumbstick(new Vector2(50f, 0f));
        }
        private void OnUpDpad()
        {
            this.HandleLeftThumbstick(new Vector2(0f, 1f));
        }
        private void OnDownDpad()
        {
            this.HandleLeftThumbstick(new Vector2(0f, -1f));
        }
        /// <summary>
        /// The stick is registered as Update, so this runs every frame it is held. Moving up or down
        /// changes the selection at most once per 400 ms. Moving left or right changes the selected
        /// volume by up to 0.01 per call, with no cooldown. A direction counts only when the other
        /// axis is below 0.3 after normalizing.
        /// </summary>
        private void HandleLeftThumbstick(Vector2 direction)
        {
            // Cleared on every call, so the flag stays set only for calls that actually adjust the
            // sound-effects bar.
            Options.isCurrSfxUpdated = false;
            if (this.m_TimeDelay <= TimeSpan.Zero && direction.Length() != 0f)
            {
                direction.Normalize();
                if (direction.Y > 0f && Math.Abs(direction.X) < 0.3f)
                {
                    ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
                    // Up moves to the previous row with wraparound: from Music, (1 - 1 + 7) % 7 =
                    // 0 gives SoundFx. Adding BAR_COUNT before the modulo keeps the operand
                    // non-negative, because C# % keeps the sign of the dividend.
                    this.SelectBar((Options.BarOption)(((int)Options.currentBarOption - 1 + Options.BAR_COUNT) % Options.BAR_COUNT));
                    this.m_TimeDelay = TimeSpan.FromMilliseconds(400.0);
                    return;
                }
                if (direction.Y < 0f && Math.Abs(direction.X) < 0.3f)
                {
                    ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
                    // Down moves to the next row: from WINDOWED, (3 + 1) % 7 = 4 gives
                    // XBOX_CONTROLLER.
                    this.SelectBar((Options.BarOption)(((int)Options.currentBarOption + 1) % Options.BAR_COUNT));
                    this.m_TimeDelay = TimeSpan.FromMilliseconds(400.0);
                    return;
                }
                if (direction.X < 0f && Math.Abs(direction.Y) < 0.3f)
                {
                    // Left and right act only on the two volume rows, which are also the only
                    // valid controlBar indexes.
                    if (Options.currentBarOption != Options.BarOption.Music && Options.currentBarOption != Options.BarOption.SoundFx)
                    {
                        return;
                    }
                    float scale = Options.controlBar[(int)Options.currentBarOption].Scale;
                    // Steps only while above zero. The step scales with the normalized X, and
                    // since |Y| < 0.3 forces |X| above about 0.954, each step is between roughly
                    // 0.0095 and 0.01. A scale of 0.004 pushed fully left would reach -0.006,
                    // which SetVolumeBarScale clamps to 0.
                    if (scale > 0f)
                    {
                        scale += direction.X * 0.01f;
                        this.SetVolumeBarScale(Options.currentBarOption, scale);
                    }
                    // Only the sound-effects bar feeds the falling-edge sample in Update; music
                    // changes play nothing here.
                    if (Options.currentBarOption == Options.BarOption.SoundFx)
                    {
                        Options.isCurrSfxUpdated = true;
                        return;
                    }
                }
                else
                {
                    if (direction.X > 0f && Math.Abs(direction.Y) < 0.3f)
                    {
                        if (Options.currentBarOption != Options.BarOption.Music && Options.currentBarOption != Options.BarOption.SoundFx)
                        {
                            return;
                        }
                        float scale = Options.controlBar[(int)Options.currentBarOption].Scale;
                        // Mirrors the left branch: steps only while below 1, and any overshoot is
                        // clamped back to 1.
                        if (scale < 1f)
                        {
                            scale += direction.X * 0.01f;
                            this.SetVolumeBarScale(Options.currentBarOption, scale);
                        }
                        if (Options.currentBarOption == Options.BarOption.SoundFx)
                        {
                            Options.isCurrSfxUpdated = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clamps to [0, 1] and writes through the array element itself, so the stored scale
        /// persists; writing through a local copy of the struct would update only the copy's scale
        /// field. The audio category gets twice the bar value, so a half-full bar sets volume 1.0
        /// and a full bar 2.0. Only Music and SoundFx are valid here.
        /// </summary>
        private void SetVolumeBarScale(Options.BarOption currentBarOption, float barScale)
        {
            barScale = MathHelper.Clamp(barScale, 0f, 1f);
            Options.controlBar[(int)currentBarOption].Scale = barScale;
            if (currentBarOption == Options.BarOption.Music)
            {
                Options.musicCategory.SetVolume(barScale * 2f);
                return;
            }
            if (currentBarOption != Options.BarOption.SoundFx)
            {
                return;
            }
            Options.soundFxCategory.SetVolume(barScale * 2f);
        }
        /// <summary>
        /// Only the two volume rows carry an alpha highlight: the selected one goes to full opacity
        /// and the other to 0.3. Selecting any other row dims both, and Update places the highlight
        /// card for those rows.
        /// </summary>
        private void SelectBar(Options.BarOption barOption)
        {
            Options.currentBarOption = barOption;
            if (barOption == Options.BarOption.Music)
            {
                this.SetBarStatus(Options.BarOption.Music, true);
                this.SetBarStatus(Options.BarOption.SoundFx, false);
                return;
            }
            if (barOption != Options.BarOption.SoundFx)
            {
                this.SetBarStatus(Options.BarOption.Music, false);
                this.SetBarStatus(Options.BarOption.SoundFx, false);
                return;
            }
            this.SetBarStatus(Options.BarOption.Music, false);
            this.SetBarStatus(Options.BarOption.SoundFx, true);
        }
        private void SetBarStatus(Options.BarOption barOption, bool select)
        {
            Options.Bar bar = Options.controlBar[(int)barOption];
            if (!select)
            {
                bar.SetAlpha(0.3f);
                return;
            }
            bar.SetAlpha(1f);
        }
        private void GoToMainMenuScreen()
        {
            ExSingleton<ExMessenger>.Instance.Send<string>("MSG_SET_STATE", "STATE_MAINMENU");
        }
        /// <summary>
        /// Eases the whole panel between the interval's start and end on a smoothstep curve, so
        /// motion starts and ends slowly; both sequences drive it through m_FlyInv.
        /// </summary>
        private void OnFly(Vector3 start, Vector3 end, float t)
        {
            Options.m_Root.SetLocalTranslate(Vector3.SmoothStep(start, end, t));
        }
        /// <summary>
        /// One slider: a bar card, plus a knob under a separate ScaleControl node, so moving that
        /// node slides the knob without moving the bar. Root is the only public node, and callers
        /// position and attach it.
        /// </summary>
        protected struct Bar
        {
            public ExNode Root;
            private ExNode scaleControl;
            private float maxLength;
            private float scale;
            private ExAtlasCardNode barCard;
            private ExAtlasCardNode knobCard;
            /// <summary>
            /// Setting Scale moves the knob to maxLength times the value along x; with the
            /// maxLength of 10.5 that BuildScene uses, 0.5 puts it at 5.25. No clamping happens
            /// here; SetVolumeBarScale does it.
            /// </summary>
            public float Scale
            {
                get
                {
                    return this.scale;
                }
                set
                {
                    this.scale = value;
                    this.scaleControl.SetLocalTranslateX(this.maxLength * value);
                }
            }
            public float GetAlpha()
            {
                return this.barCard.ColorScale.W;
            }
            /// <summary>
            /// Changes only the alpha channel of both cards and keeps their other colour-scale
            /// components.
            /// </summary>
            public void SetAlpha(float t)
            {
                Vector4 colorScale = this.barCard.ColorScale;
                colorScale.W = t;
                this.barCard.ColorScale = colorScale;
                Vector4 colorScale2 = this.knobCard.ColorScale;
                colorScale2.W = t;
                this.knobCard.ColorScale = colorScale2;
            }
            public Bar(ExTextureAtlas atlas, string barKey, float maxLength, float scale)
            {
                this.barCard = new ExAtlasCardNode(atlas);
                this.barCard.SelectTexture(barKey);
                this.barCard.SetAlphaBlending(ExAlphaBlendingMode.Overwrite, true);
                this.barCard.SetRenderState(ExRenderState.CullClockwiseFace, false);
                this.barCard.SetRenderState(ExRenderState.CullCounterClockwiseFace, false);
                // Centres the bar card at half of maxLength, the middle of the knob's travel from
                // 0 to maxLength.
                this.barCard.SetLocalTranslateX(maxLength / 2f);
                ExTextureAtlas.CoordData coord = atlas.GetCoord(barKey);
                float barScale = 0.9f;
                // Same aspect-preserving sizing as the background: the height is 0.9 and the width
                // is scaled by the region's pixel width over its pixel height, so a 400 by 40
                // pixel region gives a width of 9.
                float x = barScale * (atlas.Texture.Width * coord.DimUV.X) / (atlas.Texture.Height * coord.DimUV.Y);
                this.barCard.SetLocalScaleX(x);
                this.barCard.SetLocalScaleY(barScale);
                this.knobCard = new ExAtlasCardNode(atlas);
                this.knobCard.SelectTexture("ui_volumeNob");
                this.knobCard.SetAlphaBlending(ExAlphaBlendingMode.Overwrite, true);
                this.knobCard.SetRenderState(ExRenderState.CullClockwiseFace, false);
                this.knobCard.SetRenderState(ExRenderState.CullCounterClockwiseFace, false);
                coord = atlas.GetCoord("ui_volumeNob");
                barScale = 0.8f;
                // The knob is sized the same way, at a height of 0.8.
                x = barScale * ((float)atlas.Texture.Width * coord.DimUV.X) / ((float)atlas.Texture.Height * coord.DimUV.Y);
                this.knobCard.SetLocalScaleX(x);
                this.knobCard.SetLocalScaleY(barScale);
                this.Root = new ExNode("Root");
                this.Root.AttachChild(this.barCard);
                this.scaleControl = new ExNode("ScaleControl");
                this.Root.AttachChild(this.scaleControl);
                this.scaleControl.AttachChild(this.knobCard);
                this.maxLength = maxLength;
                // The field is assigned before the property call because a struct constructor has
                // to assign every field before it may use an instance member; the setter then
                // moves the knob to its starting position.
                this.scale = scale;
                this.Scale = scale;
            }
        }
    }
}
