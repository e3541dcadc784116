/*
 * Game host that drives the engine's singleton subsystems from the framework's update and draw
 * loop. Create initializes graphics, sets up the window and default scene graphs, then builds one
 * render target, three cameras, four viewports and their paired update and draw passes. Each
 * Update ticks UI, input, the optional free camera, tasks, traversal, graphics, passes and
 * post-processing in a fixed order, and each Draw runs the draw passes, the logger overlay and the
 * frame counter. OutOfBodyExperience swaps in a cloned free camera whose input handlers add to
 * translation and rotation, which UpdateKey applies and clears once per update.
 */
using ExEngine.Animation;
using ExEngine.Graphics;
using ExEngine.Helper;
using ExEngine.SceneGraph;
using ExEngine.UI;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ExEngine
{
    public class ExGame : Game
    {
        #region Fields
        /// <summary>
        /// Created in Initialize and used only by DrawFPS, so DrawFPS depends on Initialize having
        /// run.
        /// </summary>
        protected ExSpriteText text;
        private bool showFPS;
        private float fps;
        /// <summary>
        /// Length in seconds of the window over which frames are counted before fps is recomputed.
        /// </summary>
        private float updateInterval = 1.0f;
        private float timeSinceLastUpdate = 0f;
        private float frameCount = 0;
        /// <summary>
        /// Movement added by the free-camera handlers during a frame; UpdateKey scales it, applies
        /// it and resets it to zero.
        /// </summary>
        private Vector3 translation = Vector3.Zero;
        /// <summary>
        /// Rotation added by the free-camera handlers; X feeds AddLocalRotateX and Y feeds
        /// AddLocalRotateY, and UpdateKey resets both after use.
        /// </summary>
        private Vector3 rotation = Vector3.Zero;

        /// <summary>
        /// The "renderCamera" that was active when the free camera was switched on, restored when
        /// it is switched off.
        /// </summary>
        ExCamera savedCamera;
        ExCamera oobeCamera;

        /// <summary>
        /// Gates the UpdateKey call in Update and picks which branch OutOfBodyExperience takes.
        /// </summary>
        private bool oobeEnable = false;
        #endregion Fields

        #region Property
        public bool ShowFPS
        {
            get { return showFPS; }
            set { showFPS = value; }
        }

        /// <summary>
        /// Last computed rate; it stays 0 until the first counting window has passed.
        /// </summary>
        public float Fps
        {
            get { return fps; }
        }
        #endregion Property

        #region Methods

        protected override void Initialize()
        {
            ExSingleton<ExLogger>.Instance.Log("ExGame::Initialize()");
            text = new ExSpriteText();
            base.Initialize();
        }

        protected override void Update(GameTime gameTime)
        {
            ExSingleton<UI.ExUI>.Instance.Update(gameTime);
            ExSingleton<ExInput>.Instance.Update();
            // UpdateKey is called directly, not scheduled as a task, and its return value is
            // discarded. It runs after the input update and before tasks, traversal and graphics,
            // so the camera has already moved when those steps run this frame.
            if (oobeEnable)
            {
                UpdateKey(gameTime);
            }
            ExSingleton<ExTask>.Instance.Update(gameTime);
            ExSingleton<ExTraverser>.Instance.Update(gameTime);
            ExSingleton<ExGraphics>.Instance.Update(gameTime);
            ExSingleton<ExFunction>.Instance.Update(gameTime);
            ExSingleton<PostProcessor.ExPostProcessManager>.Instance.Update(gameTime);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            ExSingleton<ExFunction>.Instance.Draw(gameTime);
            ExSingleton<ExLogger>.Instance.Draw();
            // The counter runs in Draw, so fps reports drawn frames rather than update calls.
            UpdateFPS(gameTime);
            DrawFPS();
            base.Draw(gameTime);
        }

        public virtual void Create(string title, int width, int height, bool fullscreen, bool allowResizing)
        {
            // Graphics is initialized first because SetupWindow calls UpdateGraphicsBuffer and
            // UpdateViewport on the same singleton.
            ExSingleton<ExGraphics>.Instance.Initialize(this);
            if (allowResizing)
            {
                Window.AllowUserResizing = true;
            }
            // The handler is added on every call, so calling Create twice makes each resize run it
            // twice.
            Window.ClientSizeChanged += new EventHandler(OnWindowSizeChanged);
            SetupWindow(title, width, height, fullscreen);
            // Scene graphs are set up before InitializeRenderSystem, which gives ExScene.Render,
            // Render2d and RenderPx to the three cameras.
            ExSingleton<ExScene>.Instance.InitializeDefaultSceneGraphs();
            InitializeRenderSystem(width, height);
            ExSingleton<ExContent>.Instance.Initialize(this);
            // Variable timestep with vertical sync off lets Update and Draw run as often as
            // possible, so the FPS counter shows the uncapped rate.
            IsFixedTimeStep = false;
            ExSingleton<ExGraphics>.Instance.SynchronizeWithVerticalRetrace = false;
        }


        public void ToggleFullscreen()
        {
            ExSingleton<ExGraphics>.Instance.ToggleFullScreen();
        }

        protected void SetupWindow(string title, int width, int height, bool fullscreen)
        {
            ExSingleton<ExGraphics>.Instance.UpdateGraphicsBuffer(width, height, fullscreen);
            ExSingleton<ExGraphics>.Instance.UpdateViewport();
            Window.Title = title;
        }

        /// <summary>
        /// Refreshes the graphics viewport whenever the window's client area changes size.
        /// </summary>
        protected void OnWindowSizeChanged(Object sender, EventArgs e)
        {
            int newWidth = Window.ClientBounds.Width;
            int newHeight = Window.ClientBounds.Height;
            ExSingleton<ExGraphics>.Instance.UpdateViewport();
        }

        /// <summary>
        /// Builds the default rendering setup: a clear pass plus a 3D, a 2D and a pixel-space
        /// scene, each with its own camera and viewport on one shared render window.
        /// </summary>
        private void InitializeRenderSystem(int width, int height)
        {
            ExRenderWindow rt = new ExRenderWindow("screenRT", width, height, 128);
            ExSingleton<ExGraphics>.Instance.AddRenderTarget(rt);

            // Casting both values avoids integer division; 1280 by 720 gives about 1.778, where
            // integer division would give 1.
            float aspectRatio = (float)width / (float)height;
            ExPerspectiveCamera camera3d = new ExPerspectiveCamera("renderCamera", 60, aspectRatio, 0.1f, 10000.0f);
            // Puts the 3D camera 30 units along +Z from its parent's origin.
            camera3d.SetLocalTranslate(new Vector3(0, 0, 30));
            camera3d.Scene = ExScene.Render;

            // The 2D camera spans -1 to 1 on every axis, so 2D content uses the same normalized
            // coordinates at any window size.
            ExOrthographicCamera camera2d = new ExOrthographicCamera("render2dCamera", -1, 1, -1, 1, -1, 1);
            camera2d.Scene = ExScene.Render2d;

            ExPixelCamera cameraPx = new ExPixelCamera("renderPxCamera", width, height);
            cameraPx.Scene = ExScene.RenderPx;

            ExSingleton<ExGraphics>.Instance.AddCamera(camera3d);
            ExSingleton<ExGraphics>.Instance.AddCamera(camera2d);
            ExSingleton<ExGraphics>.Instance.AddCamera(cameraPx);

            // The clear viewport has no camera; only the clear pass uses it.
            ExViewport vpGroupClear = new ExViewport(null, rt, 0, 0, width, height);
            ExViewport vp3d = new ExViewport(camera3d, rt, 0, 0, width, height);
            ExViewport vp2d = new ExViewport(camera2d, rt, 0, 0, width, height);
            ExViewport vpPx = new ExViewport(cameraPx, rt, 0, 0, width, height);

            // Each viewport, camera and the render target subscribe, so one viewport change
            // reaches all of them; the orthographic camera's handler does nothing.
            ExSingleton<ExGraphics>.Instance.ViewportChanged += new ExDelegates.ViewportChangedEventHandler(vpGroupClear.UpdateViewport);
            ExSingleton<ExGraphics>.Instance.ViewportChanged += new ExDelegates.ViewportChangedEventHandler(vp3d.UpdateViewport);
            ExSingleton<ExGraphics>.Instance.ViewportChanged += new ExDelegates.ViewportChangedEventHandler(vp2d.UpdateViewport);
            ExSingleton<ExGraphics>.Instance.ViewportChanged += new ExDelegates.ViewportChangedEventHandler(vpPx.UpdateViewport);
            ExSingleton<ExGraphics>.Instance.ViewportChanged += new ExDelegates.ViewportChangedEventHandler(camera3d.UpdateViewport);
            ExSingleton<ExGraphics>.Instance.ViewportChanged += new ExDelegates.ViewportChangedEventHandler(camera2d.UpdateViewport);
            ExSingleton<ExGraphics>.Instance.ViewportChanged += new ExDelegates.ViewportChangedEventHandler(cameraPx.UpdateViewport);
            ExSingleton<ExGraphics>.Instance.ViewportChanged += new ExDelegates.ViewportChangedEventHandler(rt.UpdateRenderTarget);

            // Each traversal instance is handed to both its update pass and its draw renderer, so
            // updating and drawing a scene work on the same traversal object.
            ExDefaultSgTraversal rendertask3dTraversal = new ExDefaultSgTraversal();
            ExDefaultSgTraversal rendertask2dTraversal = new ExDefaultSgTraversal();
            ExDefaultSgTraversal rendertaskPxTraveral = new ExDefaultSgTraversal();

            // The 3D, 2D and pixel passes use 3000, 2000 and 1000 in both the update and draw
            // lists, and the clear pass uses 4000, so each draw pass carries the same number as
            // its update pass.
            ExFunctionPass pass3dUpdate = new ExFunctionPass("render3dTraversal", 3000, vp3d, rendertask3dTraversal);
            ExFunctionPass pass2dUpdate = new ExFunctionPass("render2dTraversal", 2000, vp2d, rendertask2dTraversal);
            ExFunctionPass passPxUpdate = new ExFunctionPass("renderPxTraveral", 1000, vpPx, rendertaskPxTraveral);
            ExSingleton<ExFunction>.Instance.AddUpdatePass(pass3dUpdate);
            ExSingleton<ExFunction>.Instance.AddUpdatePass(pass2dUpdate);
            ExSingleton<ExFunction>.Instance.AddUpdatePass(passPxUpdate);

            ExFunctionPass passGroupClearDraw = new ExFunctionPass("groupClear", 4000, vpGroupClear, new ExClearFunctor());
            ExFunctionPass pass3dDraw = new ExFunctionPass("group3dScene", 3000, vp3d, new ExDefaultSgRenderer(rendertask3dTraversal));
            ExFunctionPass pass2dDraw = new ExFunctionPass("group2dScene", 2000, vp2d, new ExDefaultSgRenderer(rendertask2dTraversal));
            ExFunctionPass passPxDraw = new ExFunctionPass("groupPxScene", 1000, vpPx, new ExDefaultSgRenderer(rendertaskPxTraveral));
            ExSingleton<ExFunction>.Instance.AddDrawPass(passGroupClearDraw);
            ExSingleton<ExFunction>.Instance.AddDrawPass(pass3dDraw);
            ExSingleton<ExFunction>.Instance.AddDrawPass(pass2dDraw);
            ExSingleton<ExFunction>.Instance.AddDrawPass(passPxDraw);

        }

        /// <summary>
        /// Toggles the free camera. Switching on clones the current "renderCamera", swaps the clone
        /// in and registers the stick and key handlers. Switching off unregisters the same handlers
        /// with the same arguments and swaps the saved camera back.
        /// </summary>
        public void OutOfBodyExperience()
        {
            oobeEnable = !oobeEnable;
            if (oobeEnable)
            {
                savedCamera = ExSingleton<ExGraphics>.Instance.GetCamera("renderCamera");
                // The clone starts at the saved camera's transform, so free flight begins from the
                // current view, and moving the clone does not move the saved camera.
                oobeCamera = savedCamera.Clone();
                ExSingleton<ExGraphics>.Instance.SwitchCamera(savedCamera, oobeCamera);
                ExSingleton<ExInput>.Instance.Register(PlayerIndex.One, Buttons.LeftStick, ExInput.HandlerType.Update, HandleOOBELeftThumbstick);
                ExSingleton<ExInput>.Instance.Register(PlayerIndex.One, Buttons.RightStick, ExInput.HandlerType.Update, HandleOOBERightThumbstick);
                ExSingleton<ExInput>.Instance.Register(Keys.A, ExInput.HandlerType.Update, HandleKeyboardA);
                ExSingleton<ExInput>.Instance.Register(Keys.D, ExInput.HandlerType.Update, HandleKeyboardD);
                ExSingleton<ExInput>.Instance.Register(Keys.W, ExInput.HandlerType.Update, HandleKeyboardW);
                ExSingleton<ExInput>.Instance.Register(Keys.S, ExInput.HandlerType.Update, HandleKeyboardS);
                ExSingleton<ExInput>.Instance.Register(Keys.Up, ExInput.HandlerType.Update, HandleKeyboardUp);
                ExSingleton<ExInput>.Instance.Register(Keys.Down, ExInput.HandlerType.Update, HandleKeyboardDown);
                ExSingleton<ExInput>.Instance.Register(Keys.Left, ExInput.HandlerType.Update, HandleKeyboardLeft);
                ExSingleton<ExInput>.Instance.Register(Keys.Right, ExInput.HandlerType.Update, HandleKeyboardRight);
                ExSingleton<ExLogger>.Instance.Log("OutOfBodyExperience On");
            }
            else
            {
                ExSingleton<ExInput>.Instance.UnRegister(PlayerIndex.One, Buttons.LeftStick, ExInput.HandlerType.Update, HandleOOBELeftThumbstick);
                ExSingleton<ExInput>.Instance.UnRegister(PlayerIndex.One, Buttons.RightStick, ExInput.HandlerType.Update, HandleOOBERightThumbstick);
                ExSingleton<ExInput>.Instance.UnRegister(Keys.A, ExInput.HandlerType.Update, HandleKeyboardA);
                ExSingleton<ExInput>.Instance.UnRegister(Keys.D, ExInput.HandlerType.Update, HandleKeyboardD);
                ExSingleton<ExInput>.Instance.UnRegister(Keys.W, ExInput.HandlerType.Update, HandleKeyboardW);
                ExSingleton<ExInput>.Instance.UnRegister(Keys.S, ExInput.HandlerType.Update, HandleKeyboardS);
                ExSingleton<ExInput>.Instance.UnRegister(Keys.Up, ExInput.HandlerType.Update, HandleKeyboardUp);
                ExSingleton<ExInput>.Instance.UnRegister(Keys.Down, ExInput.HandlerType.Update, HandleKeyboardDown);
                ExSingleton<ExInput>.Instance.UnRegister(Keys.Left, ExInput.HandlerType.Update, HandleKeyboardLeft);
                ExSingleton<ExInput>.Instance.UnRegister(Keys.Right, ExInput.HandlerType.Update, HandleKeyboardRight);
                // Unregistering before the swap back stops handlers from adding movement after the
                // free camera is gone.
                ExSingleton<ExGraphics>.Instance.SwitchCamera(oobeCamera, savedCamera);
                ExSingleton<ExLogger>.Instance.Log("OutOfBodyExperience Off");
            }
        }

        /// <summary>
        /// Each key handler adds one unit per call while its key is down. With W held at 60 frames
        /// per second and one call per frame, Z gets -1, which UpdateKey turns into -1 × 30 × 1/60
        /// = -0.5 units a frame, or 30 units a second.
        /// </summary>
        private void HandleKeyboardLeft(KeyState state)
        {
            if (state == KeyState.Down)
            {
                rotation.Y += 1f;
            }
        }

        private void HandleKeyboardRight(KeyState state)
        {
            if (state == KeyState.Down)
            {
                rotation.Y -= 1f;
            }
        }
        private void HandleKeyboardUp(KeyState state)
        {
            if (state == KeyState.Down)
            {
                rotation.X += 1f;
            }
        }

        private void HandleKeyboardDown(KeyState state)
        {
            if (state == KeyState.Down)
            {
                rotation.X -= 1f;
            }
        }

        private void HandleKeyboardW(KeyState state)
        {
            if (state == KeyState.Down)
            {
                translation.Z -= 1.0f;
            }
        }

        private void HandleKeyboardS(KeyState state)
        {
            if (state == KeyState.Down)
            {
                translation.Z += 1.0f;
            }
        }

        private void HandleKeyboardA(KeyState state)
        {
            if (state == KeyState.Down)
            {
                translation.X -= 1.0f;
            }
        }

        private void HandleKeyboardD(KeyState state)
        {
            if (state == KeyState.Down)
            {
                translation.X += 1.0f;
            }
        }

        /// <summary>
        /// A zero stick vector is skipped. Pushing the stick forward lowers Z, moving the camera
        /// the same way as W.
        /// </summary>
        private void HandleOOBELeftThumbstick(Vector2 direction)
        {
            if (!ExMathHelper.Equals(direction, Vector2.Zero))
            {
                Matrix local = oobeCamera.GetLocalTransform();
                translation.X += direction.X;
                translation.Z -= direction.Y;
            }
        }

        /// <summary>
        /// There is no zero check here, and a zero vector simply adds nothing. Pushing the stick
        /// right lowers Y rotation, the same direction as the Right key.
        /// </summary>
        private void HandleOOBERightThumbstick(Vector2 direction)
        {
            rotation.Y -= direction.X;
            rotation.X += direction.Y;
        }

        /// <summary>
        /// Scales the accumulated input by 30 times the frame's seconds, so speed does not depend
        /// on frame rate, then clears the accumulators so each frame's input is applied once.
        /// </summary>
        private ExTask.ReturnType UpdateKey(GameTime gameTime)
        {
            float deltatime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            oobeCamera.Translate(translation * 30.0f * deltatime);
            oobeCamera.AddLocalRotateX(rotation.X * 30.0f * deltatime);
            oobeCamera.AddLocalRotateY(rotation.Y * 30.0f * deltatime);
            translation = Vector3.Zero;
            rotation = Vector3.Zero;
            return ExTask.ReturnType.Continue;
        }

        /// <summary>
        /// Counts frames and real elapsed time, and recomputes fps only once the total passes
        /// updateInterval. Example: 61 frames over 1.01 s gives about 60.4, and the extra 0.01 s is
        /// carried into the next window while the frame count restarts at 0.
        /// </summary>
        private void UpdateFPS(GameTime gameTime)
        {
            if (gameTime != null)
            {
                float deltatime = (float)gameTime.ElapsedRealTime.TotalSeconds;
                frameCount++;
                timeSinceLastUpdate += deltatime;

                if (timeSinceLastUpdate > updateInterval)
                {
                    fps = frameCount / timeSinceLastUpdate;
                    frameCount = 0;
                    timeSinceLastUpdate = timeSinceLastUpdate - updateInterval;
                }
            }
        }

        /// <summary>
        /// Draws the rate near the top-left corner only when ShowFPS is on; fps is still counted
        /// while it is hidden.
        /// </summary>
        private void DrawFPS()
        {
            if (showFPS)
            {
                text.DrawText(new Vector2(10.0f, 10.0f), Color.White, "FPS: {0}", fps);
            }
        }

        /// <summary>
        /// The option name is not examined; only optValue chooses wireframe or solid fill.
        /// </summary>
        private void SetWireframe(string option, bool optValue)
        {
            if (optValue)
            {
                ExSingleton<ExLogger>.Instance.Log("Fillmode: Wireframe");
                ExSingleton<ExGraphics>.Instance.FillMode = FillMode.WireFrame;
            }
            else
            {
                ExSingleton<ExLogger>.Instance.Log("Fillmode: Solid");
                ExSingleton<ExGraphics>.Instance.FillMode = FillMode.Solid;
            }
        }

        private void SetShowFPS(string option, bool optValue)
        {
            ShowFPS = optValue;
        }

        /// <summary>
        /// Calls Toggle only when the current state differs, so the toggle acts as a set to
        /// optValue and repeated calls change nothing.
        /// </summary>
        private void SetLogger(string option, bool optValue)
        {
            if (ExSingleton<ExLogger>.Instance.Show != optValue)
            {
                ExSingleton<ExLogger>.Instance.Toggle();
            }
        }

        #endregion Methods

    }
}
