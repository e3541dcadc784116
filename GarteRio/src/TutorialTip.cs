/*
 * Base class for a 2D tutorial card that follows a 3D scene node, using a texture atlas chosen by
 * the current control option. The constructor runs LoadTextures, BuildScene, LoadActions and
 * LoadIntervals in that order; each of these except BuildScene is overridable. Begin attaches the
 * card to the 2D render root, subscribes to the tutorial-end message, registers Update as a task
 * and asks for the current chapter. End undoes the task and message registrations and resets the
 * optional state machine, but detaches the card only when told to end immediately.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using ExEngine.Helper;


namespace GarteRio
{    
    public abstract class TutorialTip
    {
        /// <summary>
        /// Update adds the position's X and Y to the projected screen position and uses its Z
        /// as-is.
        /// </summary>
        public static Vector3 DEFAULT_TIP_SCALE = new Vector3(0.085f, 0.085f, 1f);
        public static Vector3 DEFAULT_TIP_POS = new Vector3(0.1f, 0.01f, 0.5f);

        // Support multiple tips on KnitterTut ------------
        public const string LEFT_THUMBSTICK_0   = "LeftThumbstick0";
        public const string LEFT_THUMBSTICK_1   = "LeftThumbstick1";
        public const string LEFT_THUMBSTICK_2   = "LeftThumbstick2";
        public const string LEFT_THUMBSTICK_3   = "LeftThumbstick3";
        public const string LEFT_THUMBSTICK_4   = "LeftThumbstick4";
        /// <summary>
        /// Subclasses use these names as texture keys; ConvexTip passes EXCLAMATION, CONNECT_US and
        /// others as the near and far textures of its show behavior.
        /// </summary>
        public const string EXCLAMATION         = "Exclamation";
        public const string TRAP_ME             = "TrapMe";
        public const string EAT_ME              = "EatMe";
        public const string A_TO_DROP_POINTS    = "AToDropPoint";
        public const string MAKE_TRIANGLE_0     = "MakeTriangle0";
        public const string MAKE_TRIANGLE_1     = "MakeTriangle1";
        public const string MAKE_TRIANGLE_2     = "MakeTriangle2";

        // Support multiple tips on ConvexTut ------------
        public const string A_TO_CONNECT_ME = "AToConnectMe";
        public const string TOUCH_ME = "TouchMe";
        public const string CONNECT_US = "ConnectUs";

        // Support multiple tips on ShadowTut ------------
        public const string TRIANGLE_POWER      = "TrianglePower";
        public const string LT_SHADOW_TRIANGLE  = "LTShadowTriangle";
        public const string FILL_UP_OTHERS      = "FillUpOthers";
        public const string NEED_ENERGY         = "NeedEnergy";
        
        // Modified for further tutorial effects -restructuring only ----------------
        public const string FILL_ME_UP          = "FillMeUp";
        public const string BONUS               = "Bonus";

        // Support multiple tips on BombTut ------------
        public const string TRIANGLE_AMMO       = "TriangleAmmo";
        public const string RT_BOMB             = "RTBomb";
        
        // Modified for further tutorial effects ---
        public const string ABSORB_ME = "ABSORB_ME";

        /// <summary>Tutorial system</summary>
        protected ExTextureAtlas    textureAtlas;
        protected ExTextureAtlas    textureAtlasMouse;
        protected ExTextureAtlas    textureAtlasPad;
        protected ExTextureAtlas    textureAtlasKeyboard;

        /// <summary>
        /// Holds -1 when no reply to the chapter request arrived; ConvexTip treats 0 as its
        /// tutorial chapter.
        /// </summary>
        protected int           currentTutChapter;
        /// <summary>
        /// Created lazily by AddBehaviorState, so it stays null in subclasses that add no states;
        /// SetState and End check for that.
        /// </summary>
        protected ExFSM         fsm;
        private Vector3         initScale;
        private Vector3         initTranslate;
        
        // Scene graph structure for managing objects
        protected ExNode                m_Root;
        protected ExAtlasCardNode       m_Tip;

        // Messages
        private Action<Vector3, Vector3, float>     onScaleTip;
        private Action<int>                         reqCurrentTutChapter;
        private Action                              onTutorialEnd;

        // task
        private ExTask.TASK                         m_Update;

        internal ExTextureAtlas TextureAtlas { get { return textureAtlas; } }
        internal ExAtlasCardNode Tip { get { return m_Tip; } }
        internal ExNode Root { get { return m_Root; } }        
        
        #region Property Methods       
        public Vector3 InitScale { get { return initScale; } }
        public Vector3 InitTranslate { get { return initTranslate; } }
        #endregion Property Methods


        #region Constructor
        /// <summary>
        /// Overridable steps run before a derived constructor's body, so overrides cannot rely on
        /// fields that the derived constructor sets. LoadTextures must precede BuildScene, which
        /// picks among the loaded atlases.
        /// </summary>
        public TutorialTip(ExNode root, Vector3 scale, Vector3 translate)        
        {
            m_Root = root;
            initScale = scale;
            initTranslate = translate;
            
            LoadTextures();
            BuildScene();
            LoadActions();
            LoadIntervals();

            // The same delegate is passed to Register in Begin and to UnRegister in End.
            m_Update = Update;
        }
        #endregion


        protected virtual void LoadTextures()
        {
            textureAtlasPad = ExSingleton<ExContent>.Instance.Load<ExTextureAtlas>(@"Images\UI\Tutorial\tutorialMapAtlas");
            textureAtlasMouse = ExSingleton<ExContent>.Instance.Load<ExTextureAtlas>(@"Images\UI\Tutorial\tutorialMapMouseAtlas");
            textureAtlasKeyboard = ExSingleton<ExContent>.Instance.Load<ExTextureAtlas>(@"Images\UI\Tutorial\tutorialMapKeyboardAtlas");
        }


        protected void BuildScene()
        {
            // Build 2d tips for the tutorial ------------------------------
            switch(ExSingleton<DataMan>.Instance.ControlConfig)
            {
                // There is no default case: any other option leaves textureAtlas unchanged, which
                // is null on first construction.
                case DataMan.ControlOption.Mouse: textureAtlas = textureAtlasMouse; break;
                case DataMan.ControlOption.Keyboard: textureAtlas = textureAtlasKeyboard; break;
                case DataMan.ControlOption.GamePad: textureAtlas = textureAtlasPad; break;
            }
            m_Tip = new ExAtlasCardNode(textureAtlas);
            // The card starts hidden on the Empty0 entry until something changes its texture or
            // visibility.
            m_Tip.SelectTexture("Empty0");
            m_Tip.SetAlphaBlending(ExAlphaBlendingMode.PremultipliedAlpha, true);
            // Depth testing and depth writes are off, so the overlay is neither hidden by scene
            // geometry nor hides later draws.
            m_Tip.SetRenderState(ExRenderState.DepthBufferEnable, false);
            m_Tip.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
            m_Tip.Hide = true;
        }


        protected virtual void LoadActions()
        {
            reqCurrentTutChapter = ReqCurrentTutChapter;
            onTutorialEnd        = OnTutorialEnd;
        }

        protected virtual void LoadIntervals()
        {

        }


        protected int GetCurrentTutChapter()
        {
            currentTutChapter = -1;
            // The result is whatever the callback stored before Send returned, or -1 if no handler
            // called back; a reply of 0 returns 0.
            ExSingleton<ExMessenger>.Instance.Send("MSG_REQ_TUTORIAL_CHAPTER", reqCurrentTutChapter);
            return currentTutChapter;
        }

        protected void ReqCurrentTutChapter(int currentTutChapter)
        {
            this.currentTutChapter = currentTutChapter;
        }

        

        public void AddBehaviorState(string stateName, ShowBase showBehavior)
        {
            if (fsm == null)
            {
                // Created on the first added state only; later calls reuse it.
                fsm = new ExFSM(true);
            }

            fsm.AddState(stateName, showBehavior);
        }
 
        /// <summary>Begin the tutorial.</summary>
        public virtual void Begin()
        {
            // If the tip is not attached yet, append it onto the 2d render root ---------
            if (m_Tip.Parent == null)
            {
                // Attached only once; a card left attached by End(false) is reused on the next
                // Begin.
                ExScene.Render2d.AttachChild(m_Tip);
            }

            // Append messages -------------------------------
            ExSingleton<ExMessenger>.Instance.Register("MSG_TUTORIAL_END", onTutorialEnd);

            // Append tasks ----------------------------------
            ExSingleton<ExTask>.Instance.Register(m_Update);

            // Load the current tutorial session -------------
            currentTutChapter = GetCurrentTutChapter();
        }
        

        /// <summary>Updates the tips for the following tutorial.</summary>
        /// <param name="time">Game timer reference.</param>
        public ExTask.ReturnType Update(GameTime time)
        {
            Vector3 tipPos = m_Root.GetWorldPosition();
            // Converts the root's world position to screen space with the game camera.
            Vector2 pos2d = ExMathHelper.Convert3dTo2dPos(tipPos, ExSingleton<Camera>.Instance.Cam);

            // Example: a projected position of (0.4, 0.3) with DEFAULT_TIP_POS gives (0.5, 0.31,
            // 0.5).
            m_Tip.SetLocalTranslate(new Vector3(pos2d.X + this.initTranslate.X, pos2d.Y + this.initTranslate.Y, this.initTranslate.Z));

            // Subclass per-frame work runs after the card has been repositioned.
            update(time);
            
            // Always continues, so the task runs every frame until End unregisters it.
            return ExTask.ReturnType.Continue;
        }

        protected virtual void update(GameTime gameTime)
        {

        }

        /// <summary>End the tutorial.</summary>
        public virtual void End(bool endImmediately)
        {
            // Detach tasks ----------------------------------
            ExSingleton<ExTask>.Instance.UnRegister(m_Update);

            // Rest state of the state machine ---------------
            if (fsm != null)
            {
                // Clears the active state, so a later Begin starts with no state selected.
                fsm.ResetState();
            }

            ExSingleton<ExMessenger>.Instance.UnRegister("MSG_TUTORIAL_END", onTutorialEnd);

            // Detach scene graphs ---------------------------
            if (endImmediately && m_Tip.Parent != null)
            {
                // Only an immediate end detaches the card and hides it; End(false) leaves it
                // attached with its visibility unchanged.
                ExScene.Render2d.DetachChild(m_Tip);
                m_Tip.Hide = true;
            }
        }

        private void OnTutorialEnd()
        {
            // The tutorial-end message ends the tip without detaching the card.
            End(false);
        }

        /// <summary>
        /// Unregistering requires the same button and action used at registration, both under
        /// User.Index.
        /// </summary>
        protected void RegisterButtonDown(bool register, Buttons button, Action action)
        {
            if (register)
            {
                ExSingleton<ExInput>.Instance.Register(
                    User.Index, button, ExInput.HandlerType.Down, action);
            }
            else
            {
                ExSingleton<ExInput>.Instance.UnRegister(
                    User.Index, button, ExInput.HandlerType.Down, action);
            }
        }
    }
}
