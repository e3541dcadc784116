/*
 * Shows a three-page instruction board as an ExFSM state. The page images depend on the current
 * control option, and the pause and main menu variants differ only in where the board is attached
 * and which extra steps their intervals run. BuildScene creates the node tree, LoadActions caches
 * delegates, and LoadIntervals composes the fly and arrow fade intervals that Enter, Leave and
 * page turns replay. One fly interval and two arrow lerps are shared by all three compositions, so
 * their Start and End are rewritten before each play. Page turns come from the gamepad handlers
 * registered in EnableKeys or from mouse clicks polled in Update, and both go through
 * HandleLeftThumbstick. ItemTip is a separate tutorial tip that asks over the messenger whether
 * its item tutorial should show and ends when that item's end message arrives.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;

namespace GarteRio
{
    #region Behaviour

    /// <summary>
    /// Subclasses supply AttachCards, and must call LoadActions before LoadIntervals and BuildScene
    /// before base.Enter. The intervals are built from the delegate fields, and the fade setup
    /// reads the arrow nodes.
    /// </summary>
    abstract class Instruction : ExEngine.ExFSM.IState
    {
        /// <summary>
        /// Serves as the page count, with pages 0 to 2, so turning right stops at MAX_PAGE - 1. It
        /// is also a sentinel page value that makes both arrow checks false, which is how leaving
        /// fades both arrows out.
        /// </summary>
        protected const int MAX_PAGE = 3;

        /// <summary>
        /// m_Root holds the board and both arrows and is what AttachCards adds or removes;
        /// m_BoardRoot holds only the page cards, so moving it slides the pages while the arrows
        /// stay put.
        /// </summary>
        protected ExNode m_Root;
        protected ExNode m_BoardRoot;

        /// <summary>
        /// Shared by the change-page, enter and leave compositions; each caller stops it and
        /// rewrites Start and End before playing the composition that contains it.
        /// </summary>
        protected ExGenInterval<Vector3> m_FlyInv;

        protected ExSequence m_EnterInv;
        protected ExSequence m_LeaveInv;

        /// <summary>
        /// InitFadeIn or InitFadeOut sets Time, Start and End just before each use; the fade
        /// callbacks decide whether a given arrow actually changes.
        /// </summary>
        protected ExLerpSingle m_LerpLeftArrowInv;
        protected ExLerpSingle m_LerpRightArrowInv;

        protected ExInterval m_ChangePageInv;

        /// <summary>
        /// 0 to MAX_PAGE - 1 while browsing, MAX_PAGE while leaving.
        /// </summary>
        protected int currentPage;
        
        /// <summary>
        /// Delegates are created once in LoadActions and kept, so EnableKeys and DisableKeys pass
        /// the same instances to Register and UnRegister.
        /// </summary>
        protected Action<Vector3, Vector3, float> m_OnFly;
        protected Action<float> m_OnFadeLeftArrow;
        protected Action<float> m_OnFadeRightArrow;
        private Action<Vector2> m_HandleLeftThumbstick;
        private Action m_OnBButtonDown;
        private Action m_OnLeftDpad;
        private Action m_OnRightDpad;

        /// <summary>
        /// Debounce for page turns: set to 600 ms after any non-zero input and counted down in
        /// Update; its default of zero lets the first input through.
        /// </summary>
        private TimeSpan m_TimeDelay;

        protected ExAtlasCardNode leftArrowNode;
        protected ExAtlasCardNode rightArrowNode;

        abstract protected void AttachCards(bool attach);

        /// <summary>
        /// True during the fade-out phase; it flips which arrows the fade callbacks touch.
        /// </summary>
        protected bool fadeOut;

        #region Load

        /// <summary>
        /// Creates a fresh node tree on each call; subclasses call it on every Enter, so the arrow
        /// and board fields then point at the new nodes.
        /// </summary>
        protected void BuildScene()
        {
            m_Root = new ExNode("Root");
            m_BoardRoot = new ExNode("BoardRoot");
            m_Root.AttachChild(m_BoardRoot);

            string[] textures = new string[] { @"Images\UI\instructionScreen0", @"Images\UI\instructionScreen1", @"Images\UI\instructionScreen2" };
            string[] texturesMouse = new string[] { @"Images\UI\instructionScreenMouse0", @"Images\UI\instructionScreenMouse1", @"Images\UI\instructionScreenMouse2" };
            string[] texturesKeyboard = new string[] { @"Images\UI\instructionScreenKeyboard0", @"Images\UI\instructionScreenKeyboard1", @"Images\UI\instructionScreenKeyboard2" };
            string[] currentTextures = new string[] { };

            // Each image set holds three entries, indexed 0 to 2 below.
            switch (ExSingleton<DataMan>.Instance.ControlConfig)
            {
                case DataMan.ControlOption.GamePad:
                    currentTextures = textures;
                    break;

                case DataMan.ControlOption.Keyboard:
                    currentTextures = texturesKeyboard;
                    break;

                case DataMan.ControlOption.Mouse:
                    currentTextures = texturesMouse;
                    break;
            }

            var texture = ExSingleton<ExContent>.Instance.Load<Texture2D>(currentTextures[0]);
            var textureNode = new ExTextureCardNode(texture);
            textureNode.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            textureNode.SetRenderState(ExRenderState.DoubleSided, false);
            textureNode.SetRenderState(ExRenderState.DepthBufferEnable, false);

            // For a 1280 by 720 image the width is 8 * 1280 / 720, about 14.2. Multiplying first
            // keeps the division in float, since heightScale * texture.Width is already a float.
            // All three pages reuse this width.
            float heightScale = 8f;
            float widthScale = heightScale * texture.Width / texture.Height;

            textureNode.SetLocalScaleX(widthScale);
            textureNode.SetLocalScaleY(heightScale);

            m_BoardRoot.AttachChild(textureNode);

            texture = ExSingleton<ExContent>.Instance.Load<Texture2D>(currentTextures[1]);
            textureNode = new ExTextureCardNode(texture);
            textureNode.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            textureNode.SetRenderState(ExRenderState.DoubleSided, false);
            textureNode.SetRenderState(ExRenderState.DepthBufferEnable, false);
            textureNode.SetLocalScaleX(widthScale);
            textureNode.SetLocalScaleY(heightScale);
            // Pages sit 40 units apart (0, 40, 80); the board is later moved to currentPage * -40
            // so the chosen page lands at the origin.
            textureNode.SetLocalTranslateX(40f);

            m_BoardRoot.AttachChild(textureNode);

            texture = ExSingleton<ExContent>.Instance.Load<Texture2D>(currentTextures[2]);
            textureNode = new ExTextureCardNode(texture);
            textureNode.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            textureNode.SetRenderState(ExRenderState.DoubleSided, false);
            textureNode.SetRenderState(ExRenderState.DepthBufferEnable, false);
            textureNode.SetLocalScaleX(widthScale);
            textureNode.SetLocalScaleY(heightScale);
            textureNode.SetLocalTranslateX(80f);

            m_BoardRoot.AttachChild(textureNode);


            //arrows
            ExTextureAtlas gameMenusAtlasTexture = ExSingleton<ExContent>.Instance.Load<ExTextureAtlas>(@"Images\UI\gameMenus\gameMenusAtlas");
            ExTextureAtlas.CoordData arrowLeftCoord = gameMenusAtlasTexture.GetCoord("arrowLeft");
            leftArrowNode = new ExAtlasCardNode(gameMenusAtlasTexture);
            leftArrowNode.SelectTexture("arrowLeft");
            leftArrowNode.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            leftArrowNode.SetRenderState(ExRenderState.DoubleSided, false);
            leftArrowNode.SetRenderState(ExRenderState.DepthBufferEnable, false);
            // Arrows hang off m_Root, so they stay at X = -15 and 15 while the pages slide; they
            // start at alpha 0 and appear only through the fade lerps.
            leftArrowNode.SetLocalTranslateX(-15);
            leftArrowNode.ColorScale = new Vector4(1, 1, 1, 0);

            m_Root.AttachChild(leftArrowNode);

            ExTextureAtlas.CoordData arrowRightCoord = gameMenusAtlasTexture.GetCoord("arrowRight");
            rightArrowNode = new ExAtlasCardNode(gameMenusAtlasTexture);
            rightArrowNode.SelectTexture("arrowRight");
            rightArrowNode.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            rightArrowNode.SetRenderState(ExRenderState.DoubleSided, false);
            rightArrowNode.SetRenderState(ExRenderState.DepthBufferEnable, false);
            rightArrowNode.SetLocalTranslateX(15);
            rightArrowNode.ColorScale = new Vector4(1, 1, 1, 0);

            m_Root.AttachChild(rightArrowNode);
        }

        /// <summary>
        /// Reads the delegate fields and passes their values into the interval constructors, so a
        /// field still null here stays null inside the interval.
        /// </summary>
        protected virtual void LoadIntervals()
        {
            // Zero time and range for now; InitFadeIn and InitFadeOut fill these in before every
            // play.
            m_LerpLeftArrowInv = new ExLerpSingle(m_OnFadeLeftArrow, 0f, 0f, 0f);
            m_LerpRightArrowInv = new ExLerpSingle(m_OnFadeRightArrow, 0f, 0f, 0f);

            // This 0.8-long slide appears in all three compositions. A page turn runs it alongside
            // a two-phase arrow fade: InitFadeOut with fadeOut true, then InitFadeIn with fadeOut
            // false. Enter attaches the cards, slides and fades in, and only then enables input.
            // Leave disables input first and sets currentPage to MAX_PAGE so both arrows fade out
            // before the cards are detached.
            m_FlyInv = new ExGenInterval<Vector3>(m_OnFly, 0.8f, Vector3.Zero, Vector3.Zero);

            // ChangePage
            m_ChangePageInv = new ExParallel(
                m_FlyInv,
                new ExSequence(
                    new ExFuncInterval(InitFadeOut),
                    new ExFuncInterval(() => fadeOut = true),
                    new ExParallel(
                        m_LerpLeftArrowInv,
                        m_LerpRightArrowInv
                    ),
                    new ExFuncInterval(InitFadeIn),
                    new ExFuncInterval(() => fadeOut = false),
                    new ExParallel(
                        m_LerpLeftArrowInv,
                        m_LerpRightArrowInv
                    )
                )
            );

            //Enter
            m_EnterInv = new ExSequence(
                new ExFuncInterval<bool>(AttachCards, true),
                new ExFuncInterval(InitFadeIn),
                new ExParallel(
                    m_FlyInv,
                    m_LerpLeftArrowInv,
                    m_LerpRightArrowInv
                ),
                new ExFuncInterval(EnableKeys)
            );

            //Leave
            m_LeaveInv = new ExSequence(
                new ExFuncInterval(DisableKeys),
                new ExFuncInterval(InitFadeOut),
                new ExFuncInterval(() => currentPage = MAX_PAGE),
                new ExParallel(
                    m_FlyInv,
                    m_LerpLeftArrowInv,
                    m_LerpRightArrowInv
                ),
                new ExFuncInterval<bool>(AttachCards, false)
            );
        }

        /// <summary>
        /// Must run before LoadIntervals and EnableKeys, which read these fields.
        /// </summary>
        protected void LoadActions()
        {
            m_OnBButtonDown = OnBButtonDown;
            m_OnFly = OnFly;
            m_HandleLeftThumbstick = HandleLeftThumbstick;
            m_OnLeftDpad = OnLeftDpad;
            m_OnRightDpad = OnRightDpad;
            m_OnFadeLeftArrow = OnFadeLeftArrow;
            m_OnFadeRightArrow = OnFadeRightArrow;
        }

        /// <summary>
        /// Shows on pages 1 and 2 only. The XOR limits the fade-out phase to arrows that should now
        /// hide, and the fade-in phase to those that should show. For a turn from page 0 to 1,
        /// check is true, so fade-out skips this arrow and fade-in raises it from alpha 0 to 0.5.
        /// </summary>
        void OnFadeLeftArrow(float t)
        {
            bool check = false;

            if (currentPage == 0 || currentPage == MAX_PAGE)
                check = false;
            else
                check = true;

            if (fadeOut ^ check)
            {
                Vector4 color = leftArrowNode.ColorScale;
                color.W = t;
                leftArrowNode.ColorScale = color;
            }
        }

        /// <summary>
        /// Shows on pages 0 and 1. For a turn from page 1 to 2, check is false, so the fade-out
        /// phase lowers it from 0.5 to 0 and the fade-in phase skips it.
        /// </summary>
        void OnFadeRightArrow(float t)
        {
            bool check = false;

            if (currentPage == (MAX_PAGE - 1) || currentPage == MAX_PAGE)
                check = false;
            else
                check = true;

            if (fadeOut ^ check)
            {
                Vector4 color = rightArrowNode.ColorScale;
                color.W = t;
                rightArrowNode.ColorScale = color;
            }
        }
        #endregion

        #region Intervals and Actions
        /// <summary>
        /// Resets to page 0 and puts the board 20 units up before the enter sequence slides it
        /// down; on page 0 only the right arrow fades in.
        /// </summary>
        public virtual void Enter()
        {
            fadeOut = false;

            currentPage = 0;

            // Stopped before Start and End change, since it may still be running from a page turn
            // or a leave.
            m_FlyInv.Stop();
            m_FlyInv.Start = new Vector3(0f, 20f, 0f);
            m_FlyInv.End = new Vector3(0f, 0f, 0f);

            m_BoardRoot.SetLocalTranslate(m_FlyInv.Start);

            m_EnterInv.Play();
        }

        /// <summary>
        /// Slides the board 20 units down from its current position. The enter and change-page
        /// intervals are stopped first so they don't drive the board or arrows alongside the leave
        /// sequence.
        /// </summary>
        public virtual void Leave()
        {
            fadeOut = true;

            m_EnterInv.Stop();
            m_FlyInv.Stop();
            m_FlyInv.Start = m_BoardRoot.GetLocalTranslate();
            m_FlyInv.End = m_FlyInv.Start + new Vector3(0f, -20f, 0f);

            m_ChangePageInv.Stop();

            m_LeaveInv.Play();
        }
        #endregion

        #region USUAL
        /// <summary>
        /// Runs every frame and polls the mouse directly. Config.GetMouseRect must return at least
        /// three rectangles, in the order left, right, back.
        /// </summary>
        public void Update(GameTime time)
        {
            // Counts down only while non-negative, so it settles slightly below zero until the
            // next input.
            if (m_TimeDelay >= TimeSpan.Zero)
            {
                m_TimeDelay -= time.ElapsedGameTime;
            }

            Microsoft.Xna.Framework.Point mousePosition = new Microsoft.Xna.Framework.Point(Mouse.GetState().X, 
                                            Mouse.GetState().Y);

            Rectangle[] mouseRectangleArray = Config.GetMouseRect(typeof(Instruction));

            // Glows the cursor over any rectangle, clicked or not.
            foreach (Rectangle rect in mouseRectangleArray)
            {
                //if rectangle intersects with cursor rectangle
                if (rect.Contains(mousePosition))
                {
                    Main.SetCursorGlow();
                }
            }

            //LEFT BUTTON SCREEN
            if (Main.IsMouseLeftClicked())
            {
                Rectangle LeftBtn = mouseRectangleArray[0];
                Rectangle RightBtn = mouseRectangleArray[1];
                Rectangle BackBtn = mouseRectangleArray[2];

                // Only the first rectangle containing the click acts. Clicks use the same handlers
                // as the D-pad and B button, so they obey the same debounce and page limits.
                if (LeftBtn.Contains(mousePosition))
                {
                    m_OnLeftDpad();
                    return;
                }
            
                if (RightBtn.Contains(mousePosition))
                {
                    m_OnRightDpad();
                    return;
                }

                if (BackBtn.Contains(mousePosition))
                {
                    m_OnBButtonDown();
                    return;
                }
            }
        }

        /// <summary>
        /// Starts each fade from the arrow's current alpha, so an interrupted fade continues
        /// smoothly, and targets 0 over 0.2.
        /// </summary>
        protected void InitFadeOut()
        {
            m_LerpLeftArrowInv.Time = 0.2f;
            m_LerpLeftArrowInv.Start = leftArrowNode.ColorScale.W;
            m_LerpLeftArrowInv.End = 0f;

            m_LerpRightArrowInv.Time = 0.2f;
            m_LerpRightArrowInv.Start = rightArrowNode.ColorScale.W;
            m_LerpRightArrowInv.End = 0f;
        }

        /// <summary>
        /// Like InitFadeOut but targets 0.5, the alpha the arrows are shown at.
        /// </summary>
        protected void InitFadeIn()
        {
            m_LerpLeftArrowInv.Time = 0.2f;
            m_LerpLeftArrowInv.Start = leftArrowNode.ColorScale.W;
            m_LerpLeftArrowInv.End = 0.5f;

            m_LerpRightArrowInv.Time = 0.2f;
            m_LerpRightArrowInv.Start = rightArrowNode.ColorScale.W;
            m_LerpRightArrowInv.End = 0.5f;
        }

        /// <summary>
        /// Runs last in the enter sequence, so input works only once the board has arrived.
        /// </summary>
        protected void EnableKeys()
        {
            ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.B, ExInput.HandlerType.Down, m_OnBButtonDown);
            // The whole left stick is registered as a hold; the handler checks the sign of X, so it
            // acts on either direction it is given.
            ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.LeftStick, ExInput.HandlerType.Update, m_HandleLeftThumbstick);
            ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.DPadLeft, ExInput.HandlerType.Down, m_OnLeftDpad);
            ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.DPadRight, ExInput.HandlerType.Down, m_OnRightDpad);
        }

        /// <summary>
        /// Runs first in the leave sequence, so no page turn can start while leaving.
        /// </summary>
        protected void DisableKeys()
        {
            ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.B, ExInput.HandlerType.Down, m_OnBButtonDown);
            ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.LeftStick, ExInput.HandlerType.Update, m_HandleLeftThumbstick);
            ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.DPadLeft, ExInput.HandlerType.Down, m_OnLeftDpad);
            ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.DPadRight, ExInput.HandlerType.Down, m_OnRightDpad);
        }

        /// <summary>
        /// Base plays only the press sound; subclasses add what B does.
        /// </summary>
        protected virtual void OnBButtonDown()
        {
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
        }

        /// <summary>
        /// Reuses the stick handler with a unit direction, so it shares the debounce.
        /// </summary>
        private void OnLeftDpad()
        {
            HandleLeftThumbstick(new Vector2(-1, 0));
        }

        private void OnRightDpad()
        {
            HandleLeftThumbstick(new Vector2(1, 0));
        }

        /// <summary>
        /// Ignores input while the delay runs or the stick is centred. The page stays within 0 to
        /// MAX_PAGE - 1; at an edge nothing plays or slides, but the delay is still reset.
        /// </summary>
        private void HandleLeftThumbstick(Vector2 direction)
        {
            if (m_TimeDelay <= TimeSpan.Zero && direction.Length() != 0)
            {
                direction.Normalize();

                if (direction.X > 0)
                {
                    if (currentPage < MAX_PAGE - 1)
                    {
                        ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_HORIZONTAL);

                        currentPage++;

                        m_FlyInv.Stop();
                        m_FlyInv.Start = m_BoardRoot.GetLocalTranslate();
                        // For page 2 the target X is -80, which brings the card at 80 to the
                        // origin. Start is read from the node, so a turn that interrupts another
                        // slides on from where the board is.
                        m_FlyInv.End = new Vector3(currentPage * -40, 0, 0);

                        // Restarts the whole turn, including both arrow fade phases, against the
                        // new page.
                        m_ChangePageInv.Stop();
                        m_ChangePageInv.Play();
                    }
                }

                else if (direction.X < 0)
                {
                    if (currentPage > 0)
                    {
                        ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_HORIZONTAL);

                        currentPage--;

                        m_FlyInv.Stop();
                        m_FlyInv.Start = m_BoardRoot.GetLocalTranslate();
                        m_FlyInv.End = new Vector3(currentPage * -40, 0, 0);

                        m_ChangePageInv.Stop();
                        m_ChangePageInv.Play();
                    }
                }

                m_TimeDelay = TimeSpan.FromMilliseconds(600);
            }
        }

        private void GoToMainMenuScreen()
        {
            ExSingleton<ExMessenger>.Instance.Send("MSG_SET_STATE", "STATE_MAINMENU");
        }

        /// <summary>
        /// SmoothStep eases between start and end as t goes from 0 to 1.
        /// </summary>
        private void OnFly(Vector3 start, Vector3 end, float t)
        {
            m_BoardRoot.SetLocalTranslate(Vector3.SmoothStep(start, end, t));
        }
        #endregion
    }
    #endregion

    #region Main Menu
    class MainMenuInstruction : Instruction
    {
        private MainMenu mainMenu;


        /// <summary>
        /// LoadActions first, since LoadIntervals passes these delegate fields on.
        /// </summary>
        public MainMenuInstruction(MainMenu mainMenu)
        {
            this.mainMenu = mainMenu;

            LoadActions();

            LoadIntervals();
        }

        /// <summary>
        /// Builds a fresh scene before base.Enter, whose sequence reads the new arrow nodes; clears
        /// the menu's character and title and shows only the B prompt.
        /// </summary>
        public override void Enter()
        {
            BuildScene();

            mainMenu.SetCurrentCharacter(null);
            mainMenu.SetCurrentTitle(null);

            mainMenu.ShowButtonA(false);
            mainMenu.ShowButtonB(true);

            base.Enter();
        }

        #region Intervals/Actions
        /// <summary>
        /// Hands control back to the main menu's STATE_MAIN.
        /// </summary>
        protected override void OnBButtonDown()
        {
            base.OnBButtonDown();

            mainMenu.SetState("STATE_MAIN");
        }

        protected override void AttachCards(bool attach)
        {
            if (attach)
            {
                mainMenu.MenuSliceRoot.AttachChild(m_Root);
            }
            else
            {
                mainMenu.MenuSliceRoot.DetachChild(m_Root);
            }
        }
        #endregion
    }
    #endregion

    #region Pause Menu
    /// <summary>
    /// Its enter and leave sequences also fade the paused scene and toggle the pause screen's own
    /// keys.
    /// </summary>
    class PauseInstruction : Instruction
    {
        private Pause pause;


        public PauseInstruction(Pause pause)
        {
            this.pause = pause;

            LoadActions();

            LoadIntervals();
        }

        public override void Enter()
        {
            BuildScene();

            base.Enter();
        }

        /// <summary>
        /// Left empty; leaving starts from OnBButtonDown, which plays the leave sequence itself.
        /// </summary>
        public override void Leave()
        {
        }

        #region Intervals/Actions
        /// <summary>
        /// The types used here are assigned to the base fields, so they must derive from the base
        /// interval types.
        /// </summary>
        protected override void LoadIntervals()
        {
            m_LerpLeftArrowInv = new LerpSingleInf(m_OnFadeLeftArrow, 0f, 0f, 0f);
            m_LerpRightArrowInv = new LerpSingleInf(m_OnFadeRightArrow, 0f, 0f, 0f);

            // Enter first turns off the pause screen's keys and shows its B prompt, then runs
            // pause.FadeOutSceneInv with the slide. Leave hides the prompt and runs
            // pause.FadeInSceneInv with the slide. After detaching it calls pause.ResetState and
            // turns the pause keys back on, so they stay off while the board is shown.
            m_FlyInv = new GenInf<Vector3>(m_OnFly, 0.8f, Vector3.Zero, Vector3.Zero);

            // ChangePage
            m_ChangePageInv = new ParallelInf(
                m_FlyInv,
                new SequenceInf(
                    new FuncInf(InitFadeOut),
                    new FuncInf(() => fadeOut = true),
                    new ParallelInf(
                        m_LerpLeftArrowInv,
                        m_LerpRightArrowInv
                    ),
                    new FuncInf(InitFadeIn),
                    new FuncInf(() => fadeOut = false),
                    new ParallelInf(
                        m_LerpLeftArrowInv,
                        m_LerpRightArrowInv
                    )
                )
            );

            //Enter
            m_EnterInv = new SequenceInf(
                new FuncInf<bool>(pause.EnableKeys, false),
                new FuncInf<bool>(AttachCards, true),
                new FuncInf<bool>(pause.ShowButtonB, true),
                new FuncInf(InitFadeIn),
                new ParallelInf(
                    m_FlyInv,
                    pause.FadeOutSceneInv,
                    m_LerpLeftArrowInv,
                    m_LerpRightArrowInv
                ),
                new FuncInf(EnableKeys)
            );

            //Leave
            m_LeaveInv = new SequenceInf(
                new FuncInf(DisableKeys),
                new FuncInf<bool>(pause.ShowButtonB, false),
                new FuncInf(InitFadeOut),
                new FuncInf(() => currentPage = MAX_PAGE),
                new ParallelInf(
                    m_FlyInv,
                    pause.FadeInSceneInv,
                    m_LerpLeftArrowInv,
                    m_LerpRightArrowInv
                ),
                new FuncInf<bool>(AttachCards, false),
                new FuncInf(pause.ResetState),
                new FuncInf<bool>(pause.EnableKeys, true)
            );
        }

        /// <summary>
        /// Attaches to the UI3d node of NextGenUtil.
        /// </summary>
        protected override void AttachCards(bool attach)
        {
            if (attach)
            {
                ExSingleton<NextGenUtil>.Instance.UI3d.AttachChild(m_Root);
            }
            else
            {
                ExSingleton<NextGenUtil>.Instance.UI3d.DetachChild(m_Root);
            }
        }

        /// <summary>
        /// Repeats the base Leave steps, then plays the leave sequence; the pause screen's keys
        /// return only at its final step.
        /// </summary>
        protected override void OnBButtonDown()
        {
            base.OnBButtonDown();

            m_EnterInv.Stop();
            m_FlyInv.Stop();
            m_FlyInv.Start = m_BoardRoot.GetLocalTranslate();
            m_FlyInv.End = m_FlyInv.Start + new Vector3(0f, -20f, 0f);

            fadeOut = true;

            m_ChangePageInv.Stop();

            m_LeaveInv.Play();
        }
        #endregion
    }
    #endregion

    #region Basic Skills
    /// <summary>
    /// Shows only if the tutorial manager answers Show in Begin, and ends itself when the end
    /// message names its item.
    /// </summary>
    public class ItemTip : TutorialTip
    {
        //================================= State Name
        const string STATE_SHOW = "STATE_SHOW";

        /// <summary>
        /// Written by OnReqItemTutState during GetItemTutState.
        /// </summary>
        TutorialMan.TutState itemTutState;

        private Item.Type itemType;

        private Action<TutorialMan.TutState> onReqItemTutState;
        private Action<Item.Type> onTutEnd;

        /// <summary>
        /// Registers the show state under STATE_SHOW; Begin enters it.
        /// </summary>
        public ItemTip(ExNode root, Vector3 scale, Vector3 translate, 
            Item.Type itemType, string textureName)
            : base(root, scale, translate)
        {
            this.itemType = itemType;

            ShowNormal showNormal = 
                new ShowNormal(this, textureName);
            AddBehaviorState(STATE_SHOW, showNormal);
        }

        #region Load

        /// <summary>
        /// Cached so Register and UnRegister get the same delegate instances.
        /// </summary>
        protected override void LoadActions()
        {
            base.LoadActions();

            onReqItemTutState = OnReqItemTutState;
            onTutEnd = OnTutEnd;
        }
        #endregion

        #region Actions

        void OnReqItemTutState(TutorialMan.TutState itemTutState)
        {
            this.itemTutState = itemTutState;
        }

        /// <summary>
        /// Returns Show only if a receiver invokes the callback before Send returns; otherwise the
        /// Hide default stays.
        /// </summary>
        TutorialMan.TutState GetItemTutState(Item.Type itemType)
        {
            itemTutState = TutorialMan.TutState.Hide;

            ExSingleton<ExMessenger>.Instance.Send<Action<TutorialMan.TutState>, Item.Type>
                ("MSG_TUT_REQ_ITEM_STATE", onReqItemTutState, itemType);

            return itemTutState;
        }

        /// <summary>
        /// Ignores end messages for other item types.
        /// </summary>
        void OnTutEnd(Item.Type itemType)
        {
            if (this.itemType == itemType)
            {
                End(false);
            }
        }

        #endregion

        #region USUAL
        /// <summary>
        /// Listens for the end message and switches to the show state only when the answer is Show.
        /// </summary>
        public override void Begin()
        {
            base.Begin();

            if (GetItemTutState(itemType) == TutorialMan.TutState.Show)
            {
                ExSingleton<ExMessenger>.Instance.Register<Item.Type>("MSG_TUT_ITEM_END", onTutEnd);

                fsm.SetState(STATE_SHOW);
            }
        }

        /// <summary>
        /// Unregisters whether or not Begin registered, then lets the base end the tip.
        /// </summary>
        public override void End(bool endImmediately)
        {
            ExSingleton<ExMessenger>.Instance.UnRegister<Item.Type>("MSG_TUT_ITEM_END", onTutEnd);

            base.End(endImmediately);
        }
        #endregion
    }
    #endregion
}
