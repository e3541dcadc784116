/*
 * Runs the game's front-end menu as one state of an outer ExFSM, with its own inner ExFSM that
 * switches between the main carousel and sub-screens such as level select, scoreboard, options,
 * credits and exit confirmation. LoadContent builds the 3D scene, menu slice, character models,
 * title cards and prompt cards, then wires the delegates and the ExSequence and ExLerp intervals
 * that animate them; it must run before Enter, which uses the FSM and intervals it creates. Enter
 * fades the scene in and starts the menu music, Leave takes it all down again, and Update keeps
 * the camera in place, shows the arrow cards and turns mouse clicks into the same handlers the pad
 * and keyboard use. Selections flow through SetNextState, which either switches the inner FSM or
 * fades out and sends a message that moves the outer game to another screen or into play.
 */
#region Using Statements

using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

using ExEngine;
using ExEngine.Graphics;
using ExEngine.Helper;
using ExEngine.SceneGraph;


#endregion

namespace GarteRio
{
    /// <summary>
    /// Front end class for Trino.
    /// </summary>
    class MainMenu : ExFSM.IState
    {
        #region Constant Strings
        // FSM States
        internal const string STATE_MAIN = "STATE_MAIN";
        internal const string STATE_LEVELSELECT = "STATE_LEVELSELECT";
        internal const string STATE_HOWTOPLAY = "STATE_HOWTOPLAY";
        internal const string STATE_SCOREBOARD = "STATE_SCOREBOARD";
        internal const string STATE_CREDITS = "STATE_CREDITS";
        internal const string STATE_OPTIONS = "STATE_OPTIONS";
        internal const string STATE_EXITCONFIRM = "STATE_EXITCONFIRM";

        // Main menu selections
        internal const string MAINMENU_START_GAME = "MAINMENU_START_GAME";
        internal const string MAINMENU_HOW_TO_PLAY = "MAINMENU_HOW_TO_PLAY";
        internal const string MAINMENU_LEVEL_SELECT = "MAINMENU_LEVEL_SELECT";
        internal const string MAINMENU_SCOREBOARD = "MAINMENU_SCOREBOARD";
        internal const string MAINMENU_OPTIONS = "MAINMENU_OPTIONS";
        internal const string MAINMENU_CREDITS = "MAINMENU_CREDITS";
        internal const string MAINMENU_UNLOCKFULLGAME = "MAINMENU_UNLOCKFULLGAME";
        /// <summary>
        /// Chosen by the Escape handler as well as by its menu item; in trial mode it leads to the
        /// STATE_BUYTHISGAME screen instead of the exit confirmation.
        /// </summary>
        internal const string MAINMENU_BACK_TO_ARCADE = "MAINMENU_BACK_TO_ARCADE";

        // cam
        internal const float CAMERA_DISTANCE = 18f;

        // Fade delay
        private const float FADE_TIME = 1f;
        #endregion

        #region Structures
        /// <summary>
        /// Position, rotation and scale triple; the methods here read only Translate from
        /// LOCATION_MARKER entries.
        /// </summary>
        internal struct Transform
        {
            public Vector3 Translate;
            public Vector3 Rotate;
            public Vector3 Scale;

            public Transform(Vector3 translate, Vector3 rotate, Vector3 scale)
            {
                this.Translate = translate;
                this.Rotate = rotate;
                this.Scale = scale;
            }		
        }

        /// <summary>
        /// Display entry for one charDict key: the node to show plus the local transform applied to
        /// it each time SetCurrentCharacter selects it. As a struct it is copied into the
        /// dictionary on assignment, so LoadCharacters can reuse one local variable for all five
        /// entries without them sharing state.
        /// </summary>
        private struct Character
        {
            public ExRenderNode Actor;
            public Vector3 Translate;
            public Vector3 Rotate;
            public Vector3 Scale;
        }


        /// <summary>
        /// Represents a transform state for the character or the trino logo piece
        /// Has the transform information for the camera.
        /// </summary>
        static readonly internal Transform[] LOCATION_MARKER;

        /// <summary>
        /// Index 0 is where the menu slice starts when flying in (y = 20), index 2 is its resting
        /// spot at the origin and index 4 is where it flies to when leaving (y = -15); EnterMain
        /// and LeaveMain read entries 0, 2 and 4.
        /// </summary>
        static MainMenu()
        {
            LOCATION_MARKER = new Transform[]
            {
                // X marker
                new Transform(new Vector3(0f, 20f, 0f), new Vector3(0f, 0f, 0f), new Vector3(1f, 1f, 1f)),
                
                // O marker
                new Transform(new Vector3(0f, 14, 0f), new Vector3(0f, 0f, 0f), new Vector3(1f, 1f, 1f)),
                
                // menu slice
                new Transform(new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 0f), new Vector3(1f, 1f, 1f)),

                // left/right marker
                new Transform(new Vector3(0f, -10f, 0f), new Vector3(0f, 0f, 0f), new Vector3(1f, 1f, 1f)),

                // panel off screen
                new Transform(new Vector3(0f, -15f, 0f), new Vector3(0f, 0f, 0f), new Vector3(1f, 1f, 1f)),
            };
        }
        #endregion

        #region Member variables
        #region FSM
        /// <summary>
        /// FSM for main menu state
        /// </summary>
        protected ExFSM m_FSM;

        /// <summary>
        /// Attaches the scene (AttachCards true), starts the screen fade-in and then waits
        /// FADE_TIME; played by Enter, stopped by Leave and by either fade-out.
        /// </summary>
        private ExSequence m_FadeInInv;
        /// <summary>
        /// Fade-out that ends by messaging another game screen; its last step is m_GoToScreenInv,
        /// whose Arg FadeOutAndLeave sets just before playing.
        /// </summary>
        private ExSequence m_FadeOutInv1;
        /// <summary>
        /// Same fade-out as m_FadeOutInv1, but ending in m_GoToGameInv so the game starts at the
        /// level held in its Arg.
        /// </summary>
        private ExSequence m_FadeOutInv2;

        /// <summary>
        /// The final steps of the two fade-outs are kept as fields so callers can change their
        /// argument for each transition instead of rebuilding the sequences.
        /// </summary>
        private ExFuncInterval<string> m_GoToScreenInv = null;
        private ExFuncInterval<int> m_GoToGameInv = null;

        /// <summary>
        /// One fly interval is shared by the enter and leave sequences; EnterMain and LeaveMain
        /// rewrite its Start and End before each play and stop the other sequence first.
        /// </summary>
        private ExGenInterval<Vector3> m_FlyMenuSliceInv = null;
        private ExSequence m_MenuSliceEnterInv = null;
        private ExSequence m_MenuSliceLeaveInv = null;

        // actions
        private Action<Vector3, Vector3, float> m_OnMenuSliceFly;
        /// <summary>
        /// Delegates are created once in LoadActions and kept here so the same instances are handed
        /// to every Register and UnRegister call and to the intervals.
        /// </summary>
        private Action<Vector2> m_HandleLeftThumbstick;
        private Action m_OnLeftDpad;
        private Action m_OnRightDpad;
        private Action m_OnAButton;
        private Action m_OnEscButton;
        private Action<bool> m_OnTrialModeChanged;
        private Action<string> m_OnSetState;
        #endregion

        #region Screens
        /// <summary>
        /// Sub-screen objects built in LoadFSM, each given this menu and registered as a state of
        /// m_FSM.
        /// </summary>
        private LevelSelect levelSelect;
        private Instruction howToPlay;
        private ScoreBoard scoreBoard;
        private Credits credits;
        private Options options;
        private ExitConfirm exitConfirm;
        #endregion

        #region Loaded Assets
        /// <summary>
        /// Root of the 3D menu scene, attached to ExScene.Render by AttachCards; it holds
        /// mainMenuScene (background and characters), menuSliceNode and the vinette.
        /// </summary>
        private ExNode mainMenuRootNode;
		private ExNode mainMenuScene;
        private ExNode menuSliceNode;

		private ExTextureCardNode backgroundNode;
		private ExTextureCardNode vinetteNode;
        /// <summary>
        /// 2D label that shows the trial-mode text, or an empty string in the full game; BuildScene
        /// sets it first and OnTrialModeChanged updates it.
        /// </summary>
        private ExTextNode textNode;
        #endregion

        #region Buttons
        /// <summary>
        /// Arrow cards placed in pixel space, attached to ExScene.RenderPx only while displayUI is
        /// asked to show them.
        /// </summary>
        private ExTextureCardNode m_prevmenu;
        private ExTextureCardNode m_nextmenu;
        private ExTextureCardNode m_updown;
        #endregion

        // menu slice object
        private MenuSlice menuSlice;

        // last selected item
        private string lastSelected;

        // Texture atlas for the menu cards
        private ExTextureAtlas atlas;

        // A delay when pressing the left/right to only allow it every 400 milliseconds
        TimeSpan m_TimeDelay = TimeSpan.Zero;

        // Flag to indicate if the menu slice should fly? For now, the only case where
        // it shouldn't fly is when the player exits the level select screen.
        bool flyMenuSlice = true;

        /// <summary>
        /// Fades the menu music over FADE_TIME, waits that long, then stops it; played alongside
        /// each screen fade-out.
        /// </summary>
        ExSequence m_MenuBGMFadeInv;
        #endregion

        #region Characters
        /// <summary>
        /// Keyed by the TRINO_* constants below; filled once in LoadCharacters and read by
        /// SetCurrentCharacter, whose Dictionary indexer throws KeyNotFoundException for any other
        /// key.
        /// </summary>
        private Dictionary<string, Character> charDict = 
            new Dictionary<string, Character>();
 
        /// <summary>
        /// prevCharNode is the node fading out and currCharNode the one shown or fading in; either
        /// may be null.
        /// </summary>
        private ExRenderNode prevCharNode;
        private ExRenderNode currCharNode;
        private ExSequence m_PrevCharacterInv;

        /// <summary>
        /// Alpha fades whose per-step values are written by OnFadeOutCharacter and
        /// OnFadeInCharacter.
        /// </summary>
        private ExLerpVector4 m_FadeOutPrevCharInv;
        private ExLerpVector4 m_FadeInCurrCharInv;
        
        private Action<Vector4> m_OnFadeInCharacter;
        private Action<Vector4> m_OnFadeOutCharacter;

        #region Constant Strings

        /// <summary>
        /// Keys into charDict; EnterMain selects chapter 0, and the other keys are available to
        /// callers of SetCurrentCharacter.
        /// </summary>
        internal const string TRINO_CHAPTER_0 = "TRINO_CHAPTER_0";
        internal const string TRINO_CHAPTER_1 = "TRINO_CHAPTER_1";
        internal const string TRINO_CHAPTER_2 = "TRINO_CHAPTER_2";
        internal const string TRINO_CHAPTER_3 = "TRINO_CHAPTER_3";
        internal const string TRINO_QUESTION = "TRINO_QUESTION";

        #endregion

        private const float CHARACTER_FADE_TIME = 0.5f;
        #endregion

        #region Buttons
        /// <summary>
        /// Prompt cards in Render2d space, faded in and out by ShowButtonA and ShowButtonB.
        /// </summary>
        private ExAtlasCardNode buttonANode;
        private ExAtlasCardNode buttonBNode;

        /// <summary>
        /// Start and End are rewritten before every play, because the fade direction depends on
        /// whether the card is being shown or hidden.
        /// </summary>
        private ExLerpVector4 m_FadeButtonAInv;
        private ExLerpVector4 m_FadeButtonBInv;
        /// <summary>
        /// Hide sequences: fade the card to transparent, then set its Hide flag.
        /// </summary>
        private ExSequence m_ButtonAInv;
        private ExSequence m_ButtonBInv;

        private Action<Vector4> m_OnFadeButtonA;
        private Action<Vector4> m_OnFadeButtonB;

        /// <summary>
        /// Seconds; also used as the duration of the character fade-out in LoadIntervals.
        /// </summary>
        private const float BUTTON_FADE_TIME = 0.25f;
        #endregion

        #region Titles
        /// <summary>
        /// Keyed by the TITLE_* constants; every card hangs under titleRootNode, and only the
        /// current card and a fading previous one are visible at a time.
        /// </summary>
        private Dictionary<string, ExAtlasCardNode> titleDict =
            new Dictionary<string, ExAtlasCardNode>();

        private ExTextureCardNode prevTitleNode;
        private ExTextureCardNode currTitleNode;
        private ExNode titleRootNode;

        private ExLerpVector4 m_FadeOutPrevTitleInv;
        private ExLerpVector4 m_FadeInCurrTitleInv;
        private ExSequence m_PrevTitleInv;

        private Action<Vector4> m_OnFadeOutTitle;
        private Action<Vector4> m_OnFadeInTitle;

        #region Constant Strings

        /// <summary>
        /// EnterMain shows TITLE_MAINMENU; the chapter titles are available to callers of
        /// SetCurrentTitle.
        /// </summary>
        internal const string TITLE_MAINMENU = "TITLE_MAINMENU";
        internal const string TITLE_LEVELSELECT_CHAPTER1 = "TITLE_LEVELSELECT_CHAPTER1";
        internal const string TITLE_LEVELSELECT_CHAPTER2 = "TITLE_LEVELSELECT_CHAPTER2";
        internal const string TITLE_LEVELSELECT_CHAPTER3 = "TITLE_LEVELSELECT_CHAPTER3";

        #endregion

        private const float TITLE_FADE_TIME = 0.5f;
        #endregion

        #region Public Properties
        public ExNode MenuSliceRoot
        {
            get { return this.menuSliceNode; }
        }

        public ExTextureAtlas Atlas
        {
            get { return atlas; }
        }
        #endregion

        #region Initialize and Load Functions
        /// <summary>
        /// Main constructor
        /// </summary>
        public MainMenu()
        {
            // Start Game is highlighted the first time the main state is entered; later entries
            // restore whatever OnAButton or OnEscButton last stored.
            lastSelected = MAINMENU_START_GAME;
        }

        /// <summary>
        /// Load level content
        /// </summary>
        public void LoadContent()
        {
            // Must come first: it loads the atlas and creates mainMenuScene, menuSlice and
            // textNode, which the later loaders and intervals use.
            BuildScene();

            LoadFSM();
            // Must precede LoadIntervals, which passes the delegate fields into its intervals, and
            // the Register call below; before this call those fields are still null.
            LoadActions();
            LoadCharacters();
            LoadTitle();
            LoadButtons();
            // Runs after LoadButtons and BuildScene because the hide steps built there take
            // buttonANode, buttonBNode and menuSlice as they are at that moment.
            LoadIntervals();

            // Register some messages
            ExMessenger.Instance.Register<bool>("MSG_GAME_TRIALMODE_CHANGE", m_OnTrialModeChanged);
        }

        /// <summary>
        /// Loads four swimming character models and one question-mark card, attaches each one
        /// hidden under mainMenuScene and stores it with its display transform. Models get linear
        /// interpolation and translucent blending, which lets the fade callbacks change their
        /// ColorScale alpha.
        /// </summary>
        private void LoadCharacters()
        {
            Character character;

            character = new Character();
            ExActorNode actor = ExContent.Instance.Load<ExActorNode>(@"Models\ev_0\ev_0swim");
            actor.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            actor.Interpolation = ExInterpolationMode.Linear;
            actor.Hide = true;
            character.Actor = actor;
            character.Translate = new Vector3(-7.033299f, -1.016f, 0f);
            character.Rotate = new Vector3(15f, -315f, 5f);
            character.Scale = new Vector3(1.9f, 1.9f, 1.9f);
            this.mainMenuScene.AttachChild(character.Actor);
            this.charDict[MainMenu.TRINO_CHAPTER_0] = character;

            actor = ExContent.Instance.Load<ExActorNode>(@"Models\ev_1\ev_1swim");
            actor.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            actor.Interpolation = ExInterpolationMode.Linear;
            actor.Hide = true;
            character.Actor = actor;
            character.Translate = new Vector3(-7.033299f, -1.016f, 0f);
            character.Rotate = new Vector3(15f, -315f, 5f);
            character.Scale = new Vector3(1.9f, 1.9f, 1.9f);
            this.mainMenuScene.AttachChild(character.Actor);
            this.charDict[MainMenu.TRINO_CHAPTER_1] = character;

            actor = ExContent.Instance.Load<ExActorNode>(@"Models\ev_2\ev_2swim");
            actor.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            actor.Interpolation = ExInterpolationMode.Linear;
            actor.Hide = true;
            character.Actor = actor;
            character.Translate = new Vector3(-7.033299f, -1.016f, 0f);
            character.Rotate = new Vector3(110f, -305f, 5f);
            character.Scale = new Vector3(1.7f, 1.7f, 1.7f);
            this.mainMenuScene.AttachChild(character.Actor);
            this.charDict[MainMenu.TRINO_CHAPTER_2] = character;

            actor = ExContent.Instance.Load<ExActorNode>(@"Models\ev_3\ev_3swim");
            actor.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            actor.Interpolation = ExInterpolationMode.Linear;
            actor.Hide = true;
            character.Actor = actor;
            character.Translate = new Vector3(-7.033299f, -0.016f, 0f);
            character.Rotate = new Vector3(110f, -305f, 5f);
            character.Scale = new Vector3(1.6f, 1.6f, 1.6f);
            this.mainMenuScene.AttachChild(character.Actor);
            this.charDict[MainMenu.TRINO_CHAPTER_3] = character;

            // The question entry is a flat atlas card rather than an ExActorNode, so
            // SetCurrentCharacter and the fade callbacks take their ExTextureCardNode branch for
            // it.
            var card = new ExAtlasCardNode(this.atlas);
            card.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            card.Hide = true;
            card.SelectTexture("mainMenu_question");
            character.Actor = card;
            character.Translate = new Vector3(-7, 0, 0);
            character.Rotate = new Vector3(0, 0, 0);
            character.Scale = new Vector3(5f, 5f,  1f);
            this.mainMenuScene.AttachChild(character.Actor);
            this.charDict[MainMenu.TRINO_QUESTION] = character;
        }

        /// <summary>
        /// Cross-fades from the shown character to charName's, or fades the shown one out and
        /// leaves none when charName is null or empty. Asking for the character that is already
        /// current returns at once without restarting any fade.
        /// </summary>
        public void SetCurrentCharacter(string charName)
        {
            if (!string.IsNullOrEmpty(charName) && ReferenceEquals(this.currCharNode, this.charDict[charName].Actor))
                return;

            // Stopping both fades freezes any half-done swap: its older node is hidden outright
            // below, and the current node's present color becomes the fade-out start. Example: a
            // switch made while the current model is at alpha 0.4 fades it from 0.4 to 0 rather
            // than from 1.
            m_FadeInCurrCharInv.Stop();
            m_PrevCharacterInv.Stop();

            if (this.prevCharNode != null)
                this.HideCharacter(this.prevCharNode, true);

            if (this.currCharNode != null)
            {
                this.prevCharNode = this.currCharNode;
                this.HideCharacter(this.prevCharNode, false);
                // The outgoing node stays visible but draws without depth testing or depth writes
                // while it fades.
                this.EnableDepthBuffer(this.prevCharNode, false);

                // The casts pick the type that carries ColorScale: actors are read as ExModelNode,
                // anything else as ExTextureCardNode.
                if (this.prevCharNode is ExActorNode)
                    m_FadeOutPrevCharInv.Start = (this.prevCharNode as ExModelNode).ColorScale;
                else
                    m_FadeOutPrevCharInv.Start = (this.prevCharNode as ExTextureCardNode).ColorScale;

                m_PrevCharacterInv.Play();
            }

            if (!string.IsNullOrEmpty(charName))
            {
                Character newChar = this.charDict[charName];

                // HideCharacter(false) also starts an actor's looping "menu" animation before the
                // stored transform is applied.
                this.currCharNode = newChar.Actor;
                this.HideCharacter(this.currCharNode, false);
                this.currCharNode.SetLocalTranslate(newChar.Translate);
                this.currCharNode.SetLocalRotate(newChar.Rotate);
                this.currCharNode.SetLocalScale(newChar.Scale);

                // Models keep depth testing while the flat card draws without it; both start fully
                // transparent so the fade-in runs from alpha 0 to 1 over CHARACTER_FADE_TIME.
                if (this.currCharNode is ExActorNode)
                {
                    this.EnableDepthBuffer(this.currCharNode, true);
                    (this.currCharNode as ExModelNode).ColorScale = new Vector4(1, 1, 1, 0);
                }
                else
                {
                    this.EnableDepthBuffer(this.currCharNode, false);
                    (this.currCharNode as ExTextureCardNode).ColorScale = new Vector4(1, 1, 1, 0);
                }

                m_FadeInCurrCharInv.Play();
            }
            else
                this.currCharNode = null;
        }		

        /// <summary>
        /// Depth test and depth write are always switched together.
        /// </summary>
        private void EnableDepthBuffer(ExRenderNode actor, bool enable)
        {
            actor.SetRenderState(ExRenderState.DepthBufferWriteEnable, enable);
            actor.SetRenderState(ExRenderState.DepthBufferEnable, enable);
        }

        /// <summary>
        /// Null-safe show or hide; actors also have their animation stopped when hidden and
        /// restarted on the looping "menu" clip when shown.
        /// </summary>
        private void HideCharacter(ExRenderNode actor, bool hide)
        {
            if (actor == null)
                return;

            if (hide)
            {
                if (actor is ExActorNode)
                    (actor as ExActorNode).Stop();

                actor.Hide = true;
            }
            else
            {
                if (actor is ExActorNode)
                    (actor as ExActorNode).Play("menu", true);

                actor.Hide = false;
            }
        }

        /// <summary>
        /// Creates the A and B prompt cards in Render2d coordinates and the arrow cards in pixel
        /// coordinates; the prompts start hidden. This only builds the nodes: AttachCards attaches
        /// the prompts and displayUI the arrows.
        /// </summary>
        public void LoadButtons()
        {
            // A button
            this.buttonANode = new ExAtlasCardNode(atlas, "mainMenu_Abutton",
                ExTextureCardHint.KeepSizeRender2d, ExPivotHint.TopLeft);
            this.buttonANode.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            this.buttonANode.SetLocalTranslate(new Vector3(0.6f, -0.85f, 0));
            this.buttonANode.Hide = true;

            // B button
            this.buttonBNode = new ExAtlasCardNode(atlas, "mainMenu_Bbutton",
                ExTextureCardHint.KeepSizeRender2d, ExPivotHint.TopLeft);
            this.buttonBNode.SelectTexture("mainMenu_Bbutton");
            this.buttonBNode.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            this.buttonBNode.SetLocalTranslate(new Vector3(0.8f, -0.85f, 0));

            // A/D PC keys
            m_prevmenu = new ExTextureCardNode(ExContent.Instance.Load<Texture2D>
                ("Images/UI/MainMenu/ui_mainmenu_arrow_l"), ExTextureCardHint.KeepSizeRenderPx, ExPivotHint.Center);
            m_prevmenu.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            // Pixel positions of the arrow cards; the clickable regions in Update come from
            // Config, not from these positions.
            m_prevmenu.SetLocalTranslate(new Vector3(640, 280, 0));

            m_nextmenu = new ExTextureCardNode(ExContent.Instance.Load<Texture2D>
                ("Images/UI/MainMenu/ui_mainmenu_arrow_r"), ExTextureCardHint.KeepSizeRenderPx, ExPivotHint.Center);
            m_nextmenu.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            m_nextmenu.SetLocalTranslate(new Vector3(840, 285, 0));

            m_updown = new ExTextureCardNode(ExContent.Instance.Load<Texture2D>
                ("Images/UI/MainMenu/ui_mainmenu_arrow_updown"));

            this.buttonBNode.Hide = true;
        }

        /// <summary>
        /// Each fade starts from the card's current ColorScale, so reversing mid-fade continues
        /// from where it is: if hiding has reached alpha 0.6 and show is requested, the hide
        /// sequence stops and the fade runs from 0.6 to 1.
        /// </summary>
        public void ShowButtonA(bool show)
        {
            // The show branch applies while the hide sequence is playing or the button is already
            // hidden. The hide branch applies while the button is visible. A repeated request in
            // the same direction does nothing.
            if (this.m_ButtonAInv.GetStatus() == ExInterval.Status.Play || this.buttonANode.Hide)
            {
                if (show)
                {
                    // Stopping the hide sequence before its HideCard step keeps the card from
                    // being hidden after it has been shown again.
                    this.m_ButtonAInv.Stop();

                    this.buttonANode.Hide = false;
                    this.m_FadeButtonAInv.Start = this.buttonANode.ColorScale;
                    this.m_FadeButtonAInv.End = new Vector4(1, 1, 1, 1);
                    this.m_FadeButtonAInv.Play();
                }
            }
            else if (this.m_FadeButtonAInv.GetStatus() == ExInterval.Status.Play || !this.buttonANode.Hide)
            {
                if (!show)
                {
                    // Stops a running fade-in; m_ButtonAInv then reuses the same lerp with the new
                    // end alpha and hides the card once it reaches 0.
                    this.m_FadeButtonAInv.Stop();

                    this.m_FadeButtonAInv.Start = this.buttonANode.ColorScale;
                    this.m_FadeButtonAInv.End = new Vector4(1, 1, 1, 0);
                    this.m_ButtonAInv.Play();
                }
            }
        }

        /// <summary>
        /// Same show and hide rules as ShowButtonA, applied to the B card and its intervals.
        /// </summary>
        public void ShowButtonB(bool show)
        {
            if (this.m_ButtonBInv.GetStatus() == ExInterval.Status.Play || this.buttonBNode.Hide)
            {
                if (show)
                {
                    this.m_ButtonBInv.Stop();

                    this.buttonBNode.Hide = false;
                    this.m_FadeButtonBInv.Start = this.buttonBNode.ColorScale;
                    this.m_FadeButtonBInv.End = new Vector4(1, 1, 1, 1);
                    this.m_FadeButtonBInv.Play();
                }
            }
            else if (this.m_FadeButtonBInv.GetStatus() == ExInterval.Status.Play || !this.buttonBNode.Hide)
            {
                if (!show)
                {
                    this.m_FadeButtonBInv.Stop();

                    this.m_FadeButtonBInv.Start = this.buttonBNode.ColorScale;
                    this.m_FadeButtonBInv.End = new Vector4(1, 1, 1, 0);
                    this.m_ButtonBInv.Play();
                }
            }
        }

        /// <summary>
        /// Per-step callback of m_FadeButtonAInv that writes the interpolated color onto the A
        /// card.
        /// </summary>
        private void OnFadeButtonA(Vector4 colorScale)
        {
            if (this.buttonANode != null)
                this.buttonANode.ColorScale = colorScale;
        }

        private void OnFadeButtonB(Vector4 colorScale)
        {
            if (this.buttonBNode != null)
                this.buttonBNode.ColorScale = colorScale;
        }

        /// <summary>
        /// Builds the four title cards under one 2D root placed at (0.3, 0.5) and scaled to 0.8,
        /// all hidden until SetCurrentTitle picks one.
        /// </summary>
        private void LoadTitle()
        {
            this.titleRootNode = new ExNode("titleRootNode");
            this.titleRootNode.SetLocalTranslate(new Vector3(0.3f, 0.5f, 0f));
            this.titleRootNode.SetLocalScale(0.8f);

            var card = new ExAtlasCardNode(this.atlas, "mainMenu_trino",
               ExTextureCardHint.KeepSizeRender2d, ExPivotHint.TopLeft);
            card.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            card.Hide = true;
            this.titleRootNode.AttachChild(card);
            this.titleDict[MainMenu.TITLE_MAINMENU] = card;

            card = new ExAtlasCardNode(this.atlas, "mainMenu_chapter1",
               ExTextureCardHint.KeepSizeRender2d, ExPivotHint.TopLeft);
            card.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            card.Hide = true;
            this.titleRootNode.AttachChild(card);
            this.titleDict[MainMenu.TITLE_LEVELSELECT_CHAPTER1] = card;

            card = new ExAtlasCardNode(this.atlas, "mainMenu_chapter2",
               ExTextureCardHint.KeepSizeRender2d, ExPivotHint.TopLeft);
            card.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            card.Hide = true;
            this.titleRootNode.AttachChild(card);
            this.titleDict[MainMenu.TITLE_LEVELSELECT_CHAPTER2] = card;

            card = new ExAtlasCardNode(this.atlas, "mainMenu_chapter3",
               ExTextureCardHint.KeepSizeRender2d, ExPivotHint.TopLeft);
            card.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            card.Hide = true;
            this.titleRootNode.AttachChild(card);
            this.titleDict[MainMenu.TITLE_LEVELSELECT_CHAPTER3] = card;
        }

        /// <summary>
        /// Null-safe Hide setter used as the last step of the title and button hide sequences.
        /// </summary>
        private void HideCard(ExTextureCardNode node, bool hide)
        {
            if (node != null)
                node.Hide = hide;
        }

        /// <summary>
        /// Swaps title cards the way SetCurrentCharacter swaps characters, without transforms or
        /// depth changes: a previous card still fading is hidden, the current card fades out from
        /// its present alpha, and the new one fades in from 0. Null or empty fades the current
        /// title out and leaves none; asking for the current title returns at once.
        /// </summary>
        public void SetCurrentTitle(string title)
        {
            if (!string.IsNullOrEmpty(title) && ReferenceEquals(this.currTitleNode, this.titleDict[title]))
                return;

            m_PrevTitleInv.Stop();
            m_FadeInCurrTitleInv.Stop();

            if (prevTitleNode != null)
                prevTitleNode.Hide = true;

            if (this.currTitleNode != null)
            {
                this.prevTitleNode = this.currTitleNode;
                this.prevTitleNode.Hide = false;
                
                m_FadeOutPrevTitleInv.Start = this.prevTitleNode.ColorScale;
                
                m_PrevTitleInv.Play();
            }

            if (!string.IsNullOrEmpty(title))
            {
                this.currTitleNode = this.titleDict[title];
                this.currTitleNode.Hide = false;
                this.currTitleNode.ColorScale = new Vector4(1, 1, 1, 0);

                m_FadeInCurrTitleInv.Play();
            }
            else
                this.currTitleNode = null;
        }		
        

        /// <summary>
        /// Loads the atlas, then builds the 3D tree: mainMenuRootNode holds mainMenuScene
        /// (background now, characters later), menuSliceNode with the menu slice, and the vinette
        /// attached last. The title, text and prompt cards live in 2D scenes instead and are
        /// attached separately by AttachCards.
        /// </summary>
        void BuildScene()
        {
            atlas = ExContent.Instance.Load<ExTextureAtlas>(@"Images\UI\MainMenu\mainMenuAtlas");

            this.mainMenuScene = new ExNode("mainMenuScene");

            // background
            Texture2D bgNode = ExContent.Instance.Load<Texture2D>(@"Images\UI\MainMenu\background");
            Vector3[] corners;
            // The background and vinette are scaled by the X and Y of corners[2] from the plane at
            // CAMERA_DISTANCE, the same Z that Enter and Update force on the camera; both cards
            // draw with depth test and depth write off.
            Camera.Instance.Cam.GetPlaneExtremes(CAMERA_DISTANCE, out corners, 1f);

            this.backgroundNode = new ExTextureCardNode(bgNode);
            this.backgroundNode.SetRenderState(ExRenderState.DepthBufferEnable, false);
            this.backgroundNode.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
            this.backgroundNode.SetLocalScaleX(corners[2].X);
            this.backgroundNode.SetLocalScaleY(corners[2].Y);
            this.mainMenuScene.AttachChild(backgroundNode);

            // vinette
            Texture2D vin = ExContent.Instance.Load<Texture2D>(@"Images\UI\MainMenu\vinette");
            Camera.Instance.Cam.GetPlaneExtremes(CAMERA_DISTANCE, out corners, 1f);

            this.vinetteNode = new ExTextureCardNode(vin);
            // Multiply blending darkens whatever is drawn beneath the vinette.
            this.vinetteNode.SetAlphaBlending(ExAlphaBlendingMode.Multiply, true);
            this.vinetteNode.SetRenderState(ExRenderState.DepthBufferEnable, false);
            this.vinetteNode.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
            this.vinetteNode.SetLocalScaleX(corners[2].X);
            this.vinetteNode.SetLocalScaleY(corners[2].Y);


            this.mainMenuRootNode = new ExNode("mainMenuRootNode");
            this.mainMenuRootNode.AttachChild(this.mainMenuScene);

            this.menuSliceNode = new ExNode("menuSliceNode");
            this.mainMenuRootNode.AttachChild(menuSliceNode);

            // menu stuff
            this.menuSlice = this.CreateMainMenuSlice(this.menuSliceNode);

            // attach last -- seems to work nicely
            this.mainMenuRootNode.AttachChild(vinetteNode);

            // instructions
            this.textNode = new ExTextNode(ExSpriteFont.DefaultFont, "",
                true, ExTextHint.Text2D, ExPivotHint.BottomLeft);
            this.textNode.SetLocalTranslate(new Vector3(-0.95f, -0.95f, 0f));

            // full game
            if (Main.IsTrialMode)
                this.textNode.SetText("Trino Trial Mode");
            else
                this.textNode.SetText("");
        }

        /// <summary>
        /// Lays out the menu items under parent in a fixed order, Back to Arcade first and Start
        /// Game last, with 3 units of empty space before the first item and 1 after each item. In
        /// trial mode an Unlock Full Game item and its spacer follow Start Game. Each item's UVs
        /// run from the atlas entry's StartUV to StartUV plus DimUV.
        /// </summary>
        private MenuSlice CreateMainMenuSlice(ExNode parent)
        {
            ExTextureAtlas.CoordData labelBGCoord = this.atlas.GetCoord("mainMenu_labelBG");
            ExTextureAtlas.CoordData startgameCoord = this.atlas.GetCoord("mainMenu_startgame");
            ExTextureAtlas.CoordData howtoplayCoord = this.atlas.GetCoord("mainMenu_howtoplay");
            ExTextureAtlas.CoordData levelselectCoord = this.atlas.GetCoord("mainMenu_levelselect");
            ExTextureAtlas.CoordData scoreboardCoord = this.atlas.GetCoord("mainMenu_scoreboard");
            ExTextureAtlas.CoordData optionsCoord = this.atlas.GetCoord("mainMenu_options");
            ExTextureAtlas.CoordData creditsCoord = this.atlas.GetCoord("mainMenu_credits");
            ExTextureAtlas.CoordData unlockCoord = this.atlas.GetCoord("mainMenu_unlock");
            ExTextureAtlas.CoordData backToArcadeCoord = this.atlas.GetCoord("mainMenu_backtoarcade");

            MenuSlice instance = new MenuSlice(parent, MainMenu.CAMERA_DISTANCE, 70f);

            MenuItem item = instance.AddDecorations("MenuItemBg",
                this.atlas.Texture, labelBGCoord.StartUV, labelBGCoord.StartUV + labelBGCoord.DimUV,
                113.097336f, 2f);
            item.Node.SetRenderState(ExRenderState.DepthBufferEnable, false);

            instance.AddEmptySpace(3f);
            instance.AddMenuItem(MainMenu.MAINMENU_BACK_TO_ARCADE, this.atlas.Texture, 
                backToArcadeCoord.StartUV, backToArcadeCoord.StartUV + backToArcadeCoord.DimUV,
                3f, 2f);
            instance.AddEmptySpace(1f);
            instance.AddMenuItem(MainMenu.MAINMENU_CREDITS, this.atlas.Texture, creditsCoord.StartUV, creditsCoord.StartUV + creditsCoord.DimUV,
                3f, 2f);
            instance.AddEmptySpace(1f);
            instance.AddMenuItem(MainMenu.MAINMENU_OPTIONS, this.atlas.Texture, optionsCoord.StartUV, optionsCoord.StartUV + optionsCoord.DimUV,
                3f, 2f);
            instance.AddEmptySpace(1f);
            instance.AddMenuItem(MainMenu.MAINMENU_SCOREBOARD, this.atlas.Texture, scoreboardCoord.StartUV, scoreboardCoord.StartUV + scoreboardCoord.DimUV,
                3f, 2f);
            instance.AddEmptySpace(1f);
            instance.AddMenuItem(MainMenu.MAINMENU_LEVEL_SELECT, this.atlas.Texture, levelselectCoord.StartUV, levelselectCoord.StartUV + levelselectCoord.DimUV,
                3f, 2f);
            instance.AddEmptySpace(1f);
            instance.AddMenuItem(MainMenu.MAINMENU_HOW_TO_PLAY, this.atlas.Texture, howtoplayCoord.StartUV, howtoplayCoord.StartUV + howtoplayCoord.DimUV,
                3f, 2f);
            instance.AddEmptySpace(1f);
            instance.AddMenuItem(MainMenu.MAINMENU_START_GAME, this.atlas.Texture, startgameCoord.StartUV, startgameCoord.StartUV + startgameCoord.DimUV,
                3f, 2f);
            instance.AddEmptySpace(1f);

            if (Main.IsTrialMode)
            {
                instance.AddMenuItem(MainMenu.MAINMENU_UNLOCKFULLGAME, this.atlas.Texture, unlockCoord.StartUV, unlockCoord.StartUV + unlockCoord.DimUV,
                    3f, 2f);
                instance.AddEmptySpace(1f);
            }

            // The finished slice root is lowered by 2.6 and scaled to 0.8 in X and 0.4 in Z.
            instance.Root.SetLocalTranslate(new Vector3(0f, -2.6f, 0f));
            instance.Root.SetLocalRotate(new Vector3(0f, 0f, 0f));
            instance.Root.SetLocalScale(new Vector3(0.8f, 1f, 0.4f));

            return instance;
        }

        /// <summary>
        /// Unload level content
        /// </summary>
        public void UnloadContent()
		{                      
		}


		#region FSM functions
		/// <summary>
		/// Load FSM
		/// </summary>
		private void LoadFSM()
		{
            // Sub-screens are created before the FSM and registered under the STATE_* names; only
            // STATE_MAIN uses this class's own enter, update and leave methods.
            this.levelSelect = new LevelSelect(this);
            this.howToPlay = new MainMenuInstruction(this);
            this.scoreBoard = new MainMenuScoreBoard(this);
            this.credits = new Credits(this);
            this.options = new MainMenuOptions(this);
            this.exitConfirm = new MainMenuExitConfirm(this);

			m_FSM = new ExFSM(true);
		
            // Main menu state management
            m_FSM.AddState(MainMenu.STATE_MAIN, EnterMain, UpdateMain, LeaveMain);
            m_FSM.AddState(MainMenu.STATE_LEVELSELECT, this.levelSelect);
            m_FSM.AddState(MainMenu.STATE_HOWTOPLAY, this.howToPlay);
            m_FSM.AddState(MainMenu.STATE_SCOREBOARD, this.scoreBoard);
            m_FSM.AddState(MainMenu.STATE_CREDITS, this.credits);
            m_FSM.AddState(MainMenu.STATE_OPTIONS, this.options);
            m_FSM.AddState(MainMenu.STATE_EXITCONFIRM, this.exitConfirm);
        }
		#endregion
		#endregion

		#region Intervals
		/// <summary>
		/// Builds every animation interval. It relies on LoadActions, BuildScene and LoadButtons
		/// having run, since delegate fields, menuSlice and the button nodes are passed in here by
		/// value.
		/// </summary>
		private void LoadIntervals()
		{
            m_FadeInInv = new ExSequence(
                // show everything
                new ExFuncInterval<bool>(AttachCards, true),

                // fade in
                new ExFuncInterval<float>(ExSingleton<ScreenFaderEffect>.Instance.FadeIn, FADE_TIME),

                // wait 
                new ExWaitInterval(FADE_TIME));

            // Placeholder argument; FadeOutAndLeave overwrites Arg before m_FadeOutInv1 plays.
            m_GoToScreenInv = new ExFuncInterval<string>(GoToScreen, "");
			
			// Keys are disabled first, then the screen fades, the scene is detached, and only
			// after that is the next screen requested, so input is already off for the whole fade.
			m_FadeOutInv1 = new ExSequence(
                new ExFuncInterval(DisableKeys),

                // fade out
                new ExFuncInterval<float>(ExSingleton<ScreenFaderEffect>.Instance.FadeOut, FADE_TIME),

                // wait 
                new ExWaitInterval(FADE_TIME),

                // hide everything
                new ExFuncInterval<bool>(AttachCards, false),

                // go to the next screen
                m_GoToScreenInv);

            // Level 0 placeholder; FadeOutAndLeaveToGame overwrites Arg before m_FadeOutInv2
            // plays.
            m_GoToGameInv = new ExFuncInterval<int>(GoToGame, 0);

            m_FadeOutInv2 = new ExSequence(
                new ExFuncInterval(DisableKeys),

                // fade out
                new ExFuncInterval<float>(ExSingleton<ScreenFaderEffect>.Instance.FadeOut, FADE_TIME),

                // wait 
                new ExWaitInterval(FADE_TIME),

                // hide everything
                new ExFuncInterval<bool>(AttachCards, false),

                // go to the game
                this.m_GoToGameInv);

			// One-second tween whose callback OnMenuSliceFly receives start, end and a progress
			// value; EnterMain or LeaveMain sets Start and End before each use.
			m_FlyMenuSliceInv = new ExGenInterval<Vector3>(OnMenuSliceFly, 
                1.0f, Vector3.Zero, Vector3.Zero);

			// Keys are enabled only after the slice has finished flying in.
			m_MenuSliceEnterInv = new ExSequence(
                this.m_FlyMenuSliceInv,

                // allow keys
                new ExFuncInterval(EnableKeys));

            // After flying out, menuSlice.Hide runs; the delegate is bound to the menuSlice
            // created in BuildScene.
            m_MenuSliceLeaveInv = new ExSequence(
                this.m_FlyMenuSliceInv,

                // hide, clear geometry
                new ExFuncInterval(this.menuSlice.Hide));

            // character, fade out
            this.m_FadeOutPrevCharInv = new ExLerpVector4(this.m_OnFadeOutCharacter, 
                BUTTON_FADE_TIME, new Vector4(1, 1, 1, 1), new Vector4(1, 1, 1, 0));
            // The character fade-out runs for BUTTON_FADE_TIME (0.25 s) while the fade-in runs for
            // CHARACTER_FADE_TIME (0.5 s); SetCurrentCharacter overwrites the fade-out Start
            // before each play.
            this.m_FadeInCurrCharInv = new ExLerpVector4(this.m_OnFadeInCharacter,
                CHARACTER_FADE_TIME, new Vector4(1, 1, 1, 0), new Vector4(1, 1, 1, 1));

            // Fades the previous character, then runs a hide step; SetCurrentCharacter stops this
            // sequence before starting a new swap.
            this.m_PrevCharacterInv = new ExSequence(this.m_FadeOutPrevCharInv,
                new ExFuncInterval<ExRenderNode, bool>(this.HideCharacter, this.prevCharNode, true));

            // title, fade out
            this.m_FadeOutPrevTitleInv = new ExLerpVector4(this.m_OnFadeOutTitle,
                TITLE_FADE_TIME, new Vector4(1, 1, 1, 1), new Vector4(1, 1, 1, 0));
            this.m_FadeInCurrTitleInv = new ExLerpVector4(this.m_OnFadeInTitle,
                TITLE_FADE_TIME, new Vector4(1, 1, 1, 0), new Vector4(1, 1, 1, 1));

            // Title counterpart of m_PrevCharacterInv: fade the previous card, then a HideCard
            // step.
            this.m_PrevTitleInv = new ExSequence(this.m_FadeOutPrevTitleInv,
                new ExFuncInterval<ExTextureCardNode, bool>(this.HideCard, this.prevTitleNode, true));

            // buttons, fade in/out
            this.m_FadeButtonAInv = new ExLerpVector4(this.m_OnFadeButtonA,
                BUTTON_FADE_TIME, Vector4.Zero, Vector4.Zero);
            // Start and End are zero placeholders; ShowButtonA and ShowButtonB set both before
            // every play.
            this.m_FadeButtonBInv = new ExLerpVector4(this.m_OnFadeButtonB,
                BUTTON_FADE_TIME, Vector4.Zero, Vector4.Zero);

            // The card passed here is buttonANode as it was when this line ran, so LoadButtons
            // must already have built it.
            this.m_ButtonAInv = new ExSequence(this.m_FadeButtonAInv,
                new ExFuncInterval<ExTextureCardNode, bool>(this.HideCard, this.buttonANode, true));
            this.m_ButtonBInv = new ExSequence(this.m_FadeButtonBInv,
                new ExFuncInterval<ExTextureCardNode, bool>(this.HideCard, this.buttonBNode, true));

            // Music fade, a FADE_TIME wait, then a stop, matching the length of the screen
            // fade-out that plays with it.
            this.m_MenuBGMFadeInv = new ExSequence();
            this.m_MenuBGMFadeInv.Add(new ExFuncInterval(this.FadeMenuBGM));
            this.m_MenuBGMFadeInv.Add(new ExWaitInterval(FADE_TIME));
            this.m_MenuBGMFadeInv.Add(new ExFuncInterval(this.StopMenuBGM));
            
		}
		#endregion

        #region Actions
		/// <summary>
		/// Binds each handler once; these stored instances are what EnableKeys, DisableKeys and the
		/// messenger register and unregister.
		/// </summary>
		private void LoadActions()
		{
			// Actions
            this.m_HandleLeftThumbstick = this.HandleLeftThumbstick;
            this.m_OnLeftDpad = this.OnLeftDpad;
            this.m_OnRightDpad = this.OnRightDpad;
			this.m_OnAButton = this.OnAButton;
            this.m_OnEscButton = this.OnEscButton;
			this.m_OnMenuSliceFly = this.OnMenuSliceFly;

            this.m_OnFadeInCharacter = this.OnFadeInCharacter;
            this.m_OnFadeOutCharacter = this.OnFadeOutCharacter;

            this.m_OnFadeInTitle = this.OnFadeInTitle;
            this.m_OnFadeOutTitle = this.OnFadeOutTitle;

            this.m_OnTrialModeChanged = this.OnTrialModeChanged;

            this.m_OnFadeButtonA = this.OnFadeButtonA;
            this.m_OnFadeButtonB = this.OnFadeButtonB;

            this.m_OnSetState = this.OnSetState;
		}		
		#endregion		
		
		#region State Functions
        /// <summary>
        /// Entry point when the game switches to the menu. Forces the camera Z to CAMERA_DISTANCE,
        /// enters STATE_MAIN so EnterMain flies the slice in, plays the fade-in that attaches the
        /// scene, and starts listening for MSG_SET_STATE_MENU, whose names are routed through
        /// SetNextState.
        /// </summary>
        public void Enter()
        {
            User.SetRichPresence(GamerPresenceMode.AtMenu);

            ExNode cam = Camera.Instance.Cam;
            cam.SetLocalTranslateZ(CAMERA_DISTANCE);

            this.m_FSM.SetState(MainMenu.STATE_MAIN);
            this.m_FadeInInv.Play();

            ExMessenger.Instance.Register<string>("MSG_SET_STATE_MENU", this.m_OnSetState);

            ExMessenger.Instance.Send("MSG_MENU_START");
            
            // Menu theme
            SoundMan.Instance.PlayOtherBGM(SoundMan.Other_BGM_Type.MENU_BGM);
        }

        /// <summary>
        /// Undoes Enter: starts fading out the character, prompts and title, resets the inner FSM,
        /// stops any pending fade sequence so its final step cannot request another screen,
        /// releases input, detaches the scene and arrows, and stops listening for
        /// MSG_SET_STATE_MENU.
        /// </summary>
        public void Leave()
        {
            User.SetRichPresence(GamerPresenceMode.None);

            this.SetCurrentCharacter(null);
            this.ShowButtonA(false);
            this.ShowButtonB(false);
            this.SetCurrentTitle(null);

            this.m_FSM.ResetState();
            this.m_FadeInInv.Stop();
            this.m_FadeOutInv1.Stop();
            this.m_FadeOutInv2.Stop();

            this.DisableKeys();
            this.AttachCards(false);

            displayUI(false);

            ExMessenger.Instance.UnRegister<string>("MSG_SET_STATE_MENU", this.m_OnSetState);

            ExMessenger.Instance.Send("MSG_MENU_END");
        }

        /// <summary>
        /// Attaching only when Parent is null keeps the per-frame call from adding the arrows
        /// twice; while they are hidden, the detach runs every frame.
        /// </summary>
        private void displayUI(bool display)
        {
            if (display)
            {
                if (m_prevmenu.Parent == null)
                    ExScene.RenderPx.AttachChild(m_prevmenu);
                if (m_nextmenu.Parent == null)
                    ExScene.RenderPx.AttachChild(m_nextmenu);
            }
            else
            {
                ExScene.RenderPx.DetachChild(m_prevmenu);
                ExScene.RenderPx.DetachChild(m_nextmenu);
            }
        }

        /// <summary>
        /// Each frame: snaps the camera back to CAMERA_DISTANCE if it moved, counts down the input
        /// repeat delay, shows the arrows only in the main and level select states, glows the
        /// cursor over any configured mouse region, and in the main state maps a left click to the
        /// matching input handler.
        /// </summary>
        public void Update(GameTime time)
        {
            if (!ExMathHelper.Equals(Camera.Instance.Cam.GetLocalTranslate().Z, MainMenu.CAMERA_DISTANCE))
            {
                Camera.Instance.Cam.SetLocalTranslateZ(MainMenu.CAMERA_DISTANCE);
            }

            // The countdown stops once it drops below zero; 400 ms at about 16.7 ms per frame
            // falls below zero after about 24 frames, and HandleLeftThumbstick accepts input once
            // it is no longer above zero.
            if (m_TimeDelay >= TimeSpan.Zero)
                m_TimeDelay -= time.ElapsedGameTime;

            displayUI(m_FSM.GetState() == MainMenu.STATE_MAIN || m_FSM.GetState() == MainMenu.STATE_LEVELSELECT);

            //Let's get the location of the mouse on the pc
            MouseState mouseState = Mouse.GetState();
            Microsoft.Xna.Framework.Point mousePosition = new Microsoft.Xna.Framework.Point(mouseState.X, Mouse.GetState().Y);
            // Config supplies this class's regions; the click code below reads indexes 0 to 3 as
            // start game, left arrow, right arrow and buy, so the array needs at least four
            // entries.
            Rectangle[] mouseRects = Config.GetMouseRect(typeof(MainMenu));

            //Go through each mouse rectangle we gotton and handle it
            foreach(Rectangle region in mouseRects)
            {
                if (region.Contains(mousePosition))
                {
                    Main.SetCursorGlow();
                }
            }

            //Mouse clicks on the main screen
            if ((m_FSM.GetState() == MainMenu.STATE_MAIN) && (Main.IsMouseLeftClicked()))
            {
                Rectangle startGame = mouseRects[0];
                Rectangle leftArrow = mouseRects[1];
                Rectangle rightArrow = mouseRects[2];
                Rectangle buyTrino = mouseRects[3];

                // The start and buy regions both act like pressing A, which selects whatever item
                // is currently highlighted.
                if (startGame.Contains(mousePosition) || buyTrino.Contains(mousePosition))
                {
                    m_OnAButton.Invoke();
                }
                else if (leftArrow.Contains(mousePosition))
                {
                    // Clicks call the stored delegates directly rather than through ExInput, so
                    // they act whether or not EnableKeys has run; left and right still pass
                    // through the repeat delay in HandleLeftThumbstick.
                    m_OnLeftDpad.Invoke();
                }
                else if (rightArrow.Contains(mousePosition))
                {
                    m_OnRightDpad.Invoke();
                }
            }
        }

        /// <summary>
        /// Lets a caller request that the next LeaveMain or EnterMain skip the fly animation;
        /// whichever runs first consumes the flag and sets it back to true.
        /// </summary>
        internal void FlyMenuSlice(bool fly)
        {
            this.flyMenuSlice = fly;
        }       

        /// <summary>
        /// Runs when the inner FSM enters STATE_MAIN. Stops a leave flight still running, shows
        /// chapter 0, the A prompt and the main title, restores the last selection without
        /// animation and shows the slice. Normally the slice jumps to LOCATION_MARKER[0] (y = 20)
        /// and flies to the origin, with keys enabled at the end; if flyMenuSlice is false it stays
        /// put, keys enable at once and the flag resets.
        /// </summary>
        private void EnterMain()
        {
            this.m_MenuSliceLeaveInv.Stop();
            this.SetCurrentCharacter(MainMenu.TRINO_CHAPTER_0);
            this.ShowButtonA(true);
            this.ShowButtonB(false);
            this.SetCurrentTitle(MainMenu.TITLE_MAINMENU);
        
            menuSlice.SelectMenuItem(this.lastSelected, false);
            menuSlice.Show();

            if (this.flyMenuSlice)
            {
                this.menuSlice.TranslateRoot.SetLocalTranslate(MainMenu.LOCATION_MARKER[0].Translate);
                this.m_FlyMenuSliceInv.Start = this.menuSlice.TranslateRoot.GetLocalTranslate();
                this.m_FlyMenuSliceInv.End = MainMenu.LOCATION_MARKER[2].Translate;

                this.m_MenuSliceEnterInv.Play();
            }
            else
            {
                this.EnableKeys();
                this.flyMenuSlice = true;
            }
        }

        /// <summary>
        /// No per-frame work in the main state; Update handles the mouse for it.
        /// </summary>
        private void UpdateMain(GameTime time)
        {
        }

        /// <summary>
        /// Runs when the inner FSM leaves STATE_MAIN: input is cut at once, then the slice flies
        /// from wherever it is to LOCATION_MARKER[4] (y = -15) and is hidden. If flyMenuSlice is
        /// false the slice is left in place and the flag is reset instead.
        /// </summary>
        private void LeaveMain()
        {
            this.m_MenuSliceEnterInv.Stop();
            this.DisableKeys();

            if (this.flyMenuSlice)
            {
                this.m_FlyMenuSliceInv.Start = this.menuSlice.TranslateRoot.GetLocalTranslate();
                this.m_FlyMenuSliceInv.End = MainMenu.LOCATION_MARKER[4].Translate;
            
                this.m_MenuSliceLeaveInv.Play();
            }
            else
                this.flyMenuSlice = true;
        }
		#endregion

		#region Input Functions
        /// <summary>
        /// A on the user's pad, Escape on the keyboard, the left stick and D-pad left and right;
        /// each Register is paired with an UnRegister in DisableKeys using the same delegate.
        /// </summary>
        public void EnableKeys()
		{
            ExInput.Instance.Register(User.Index, Buttons.A, ExInput.HandlerType.Down, this.m_OnAButton);
            ExInput.Instance.Register(Keys.Escape, ExInput.HandlerType.Down, this.m_OnEscButton);

            ExInput.Instance.Register(User.Index, Buttons.LeftStick, ExInput.HandlerType.Update, this.m_HandleLeftThumbstick);
            ExInput.Instance.Register(User.Index, Buttons.DPadLeft, ExInput.HandlerType.Down, this.m_OnLeftDpad);
            ExInput.Instance.Register(User.Index, Buttons.DPadRight, ExInput.HandlerType.Down, this.m_OnRightDpad);
        }		
		
		/// <summary>
		/// Called at the start of each fade-out, by LeaveMain and by Leave.
		/// </summary>
		public void DisableKeys()
		{
            ExInput.Instance.UnRegister(User.Index, Buttons.A, ExInput.HandlerType.Down, this.m_OnAButton);
            ExInput.Instance.UnRegister(Keys.Escape, ExInput.HandlerType.Down, this.m_OnEscButton);

            ExInput.Instance.UnRegister(User.Index, Buttons.LeftStick, ExInput.HandlerType.Update, this.m_HandleLeftThumbstick);
            ExInput.Instance.UnRegister(User.Index, Buttons.DPadLeft, ExInput.HandlerType.Down, this.m_OnLeftDpad);
            ExInput.Instance.UnRegister(User.Index, Buttons.DPadRight, ExInput.HandlerType.Down, this.m_OnRightDpad);
        }


        /// <summary>
        /// Handles left
        /// </summary>
        private void OnLeftDpad()
        {
            this.HandleLeftThumbstick(new Vector2(-1, 0));
        }

        private void OnRightDpad()
        {
            this.HandleLeftThumbstick(new Vector2(1, 0));
        }

        /// <summary>
        /// Handles left thumbstick inputs.
        /// </summary>
        /// <param name="direction">Normalized input.</param>
        private void HandleLeftThumbstick(Vector2 direction)
        {
            // still waiting for the repeat delay
            if (m_TimeDelay > TimeSpan.Zero)
                return;

            // A zero vector is rejected before Normalize, which would otherwise produce NaN
            // components.
            if (direction.Length() == 0)
                return;

            if (this.menuSlice == null)
                return;

            // set new direction based on input.
            direction.Normalize();
            
            // Only the sign of X matters: negative X (D-pad left) calls MoveRight and positive X
            // calls MoveLeft. Example: a stick at (0.3, 0.9) normalizes to about (0.32, 0.95) and
            // calls MoveLeft.
            if (direction.X < 0)
            {
                ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_HORIZONTAL);
                this.menuSlice.MoveRight(true);
            }
            else if (direction.X > 0)
            {
                ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_HORIZONTAL);
                this.menuSlice.MoveLeft(true);
            }

            // The 400 ms delay is set for any non-zero input, including a purely vertical one that
            // moves nothing.
            m_TimeDelay = TimeSpan.FromMilliseconds(400);
        }

        /// <summary>
        /// Stores the highlighted item before acting on it so EnterMain reselects it on the next
        /// return to the main state.
        /// </summary>
        private void OnAButton()
        {
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
            this.lastSelected = this.menuSlice.GetSelectedMenuItem();
            SetNextState(this.lastSelected);
        }

        /// <summary>
        /// Escape acts like choosing Back to Arcade whatever item is highlighted, and records it as
        /// the last selection.
        /// </summary>
        private void OnEscButton()
        {
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
            this.lastSelected = MainMenu.MAINMENU_BACK_TO_ARCADE;
            SetNextState(MainMenu.MAINMENU_BACK_TO_ARCADE);
        }

        /// <summary>
        /// Handler for MSG_SET_STATE_MENU, registered only between Enter and Leave; the message
        /// carries a MAINMENU_* name.
        /// </summary>
        private void OnSetState(string state)
        {
            this.SetNextState(state);
        }

        /// <summary>
        /// Maps a MAINMENU_* selection to an action: most switch the inner FSM to a sub-screen,
        /// Start Game fades out into level 0, Unlock opens the marketplace, and in trial mode
        /// Scoreboard and Back to Arcade fade out to the STATE_BUYTHISGAME screen. Unknown names,
        /// including null, fall to default and do nothing.
        /// </summary>
        private void SetNextState(string state)
        {
            switch (state)
            {
                case MainMenu.MAINMENU_START_GAME:
                    this.FadeOutAndLeaveToGame(0);
                    break;

                case MainMenu.MAINMENU_HOW_TO_PLAY:
                    m_FSM.SetState(MainMenu.STATE_HOWTOPLAY);
                    break;

                case MainMenu.MAINMENU_LEVEL_SELECT:
                    m_FSM.SetState(MainMenu.STATE_LEVELSELECT);
                    break;

                case MainMenu.MAINMENU_SCOREBOARD:
                    if (Main.IsTrialMode)
                        this.FadeOutAndLeave("STATE_BUYTHISGAME");
                    else
                        m_FSM.SetState(MainMenu.STATE_SCOREBOARD);
                    break;

                case MainMenu.MAINMENU_OPTIONS:
                    m_FSM.SetState(MainMenu.STATE_OPTIONS);
                    break;

                case MainMenu.MAINMENU_CREDITS:
                    m_FSM.SetState(MainMenu.STATE_CREDITS);
                    break;

                case MainMenu.MAINMENU_UNLOCKFULLGAME:
                    User.ShowMarketplace();
                    break;

                case MainMenu.MAINMENU_BACK_TO_ARCADE:
                    if (Main.IsTrialMode)
                        this.FadeOutAndLeave("STATE_BUYTHISGAME");
                    else
                    {
                        // Set before SetState so LeaveMain, STATE_MAIN's leave handler, keeps the
                        // slice in place behind the exit confirmation.
                        this.flyMenuSlice = false;
                        m_FSM.SetState(MainMenu.STATE_EXITCONFIRM);
                    }
                    break;
                default:
                    break;
            }
        }
		#endregion

		#region Fading Functions
        /// <summary>
        /// Stops a fade-in still in progress, stores the target screen in the shared final step and
        /// starts the screen and music fade-outs together; MSG_SET_STATE goes out about FADE_TIME
        /// later.
        /// </summary>
        public void FadeOutAndLeave(string nextScreen)
        {
            this.m_FadeInInv.Stop();

            this.m_GoToScreenInv.Arg = nextScreen;
            this.m_FadeOutInv1.Play();
            this.m_MenuBGMFadeInv.Play();
        }
		/// <summary>
		/// Same as FadeOutAndLeave but ends with MSG_SET_STATE_GAME carrying nStartLevel;
		/// SetNextState passes 0.
		/// </summary>
		public void FadeOutAndLeaveToGame(int nStartLevel)
        {
			m_FadeInInv.Stop();

			m_GoToGameInv.Arg = nStartLevel;
			m_FadeOutInv2.Play();
            this.m_MenuBGMFadeInv.Play();
		}

        /// <summary>
        /// The 3D root goes to ExScene.Render and the title root, text and prompts to
        /// ExScene.Render2d; the arrow cards are handled by displayUI instead.
        /// </summary>
        private void AttachCards(bool attach)
        {
            if (attach)
            {
                ExScene.Render.AttachChild(this.mainMenuRootNode);
                ExScene.Render2d.AttachChild(this.titleRootNode);
                ExScene.Render2d.AttachChild(this.textNode);
                ExScene.Render2d.AttachChild(this.buttonANode);
                ExScene.Render2d.AttachChild(this.buttonBNode);
            }
            else
            {
                ExScene.Render.DetachChild(this.mainMenuRootNode);
                ExScene.Render2d.DetachChild(this.titleRootNode);
                ExScene.Render2d.DetachChild(this.textNode);
                ExScene.Render2d.DetachChild(this.buttonANode);
                ExScene.Render2d.DetachChild(this.buttonBNode);
            }
        }

		/// <summary>
		/// Last step of m_FadeOutInv1, run after the scene is detached.
		/// </summary>
		private void GoToScreen(string nextScreen)
        {
			ExSingleton<ExMessenger>.Instance.Send<string>("MSG_SET_STATE", nextScreen);
		}

		/// <summary>
		/// Last step of m_FadeOutInv2, run after the scene is detached.
		/// </summary>
		private void GoToGame(int nStartLevel)
        {
			ExSingleton<ExMessenger>.Instance.Send<int>("MSG_SET_STATE_GAME", nStartLevel);
		}

        /// <summary>
        /// The music fade lasts FADE_TIME, matching the screen fade; m_MenuBGMFadeInv stops the
        /// track after it.
        /// </summary>
        private void FadeMenuBGM()
        {
            SoundMan.Instance.FadeOtherBGM(SoundMan.Other_BGM_Type.MENU_BGM, FADE_TIME, false);
        }

        private void StopMenuBGM()
        {
            SoundMan.Instance.StopOtherBGM(SoundMan.Other_BGM_Type.MENU_BGM);
        }
        #endregion

        /// <summary>
        /// Switches the inner FSM directly, bypassing the selection rules in SetNextState.
        /// </summary>
        public void SetState(string state)
        {
            this.m_FSM.SetState(state);
        }

        /// <summary>
        /// Lerp callbacks that write each step's color to the title being faded; they do nothing
        /// while that title is null.
        /// </summary>
        private void OnFadeOutTitle(Vector4 colorScale)
        {
            if (this.prevTitleNode != null)
                this.prevTitleNode.ColorScale = colorScale;
        }

        private void OnFadeInTitle(Vector4 colorScale)
        {
            if (this.currTitleNode != null)
                this.currTitleNode.ColorScale = colorScale;
        }

        /// <summary>
        /// Writes the fade-in color to the current character, using the same actor-or-card type
        /// test as SetCurrentCharacter.
        /// </summary>
        private void OnFadeInCharacter(Vector4 colorScale)
        {
            if (this.currCharNode != null)
            {
                if (this.currCharNode is ExActorNode)
                    (this.currCharNode as ExModelNode).ColorScale = colorScale;
                else
                    (this.currCharNode as ExTextureCardNode).ColorScale = colorScale;
            }
        }

        private void OnFadeOutCharacter(Vector4 colorScale)
        {
            if (this.prevCharNode != null)
            {
                if (this.prevCharNode is ExActorNode)
                    (this.prevCharNode as ExModelNode).ColorScale = colorScale;
                else
                    (this.prevCharNode as ExTextureCardNode).ColorScale = colorScale;
            }
        }

        /// <summary>
        /// Eases the slice position with SmoothStep, which starts and ends slowly; flying in from
        /// (0, 20, 0) to (0, 0, 0), a progress of 0.5 gives (0, 10, 0) and 0.25 gives about (0,
        /// 16.9, 0).
        /// </summary>
        private void OnMenuSliceFly(Vector3 start, Vector3 end, float time)
        {
            Vector3 translate = Vector3.SmoothStep(start, end, time);

            this.menuSlice.TranslateRoot.SetLocalTranslate(translate);
        }
        
        /// <summary>
        /// Handler for MSG_GAME_TRIALMODE_CHANGE. Leaving trial mode removes the Unlock item, moves
        /// the remembered selection to Start Game if it pointed at Unlock, reselects it and clears
        /// the label. Entering trial mode only sets the label; no Unlock item is added back.
        /// </summary>
        private void OnTrialModeChanged(bool trialMode)
        {
            if( !trialMode )
            {
                this.menuSlice.RemoveMenuItem(MainMenu.MAINMENU_UNLOCKFULLGAME);
                if (this.lastSelected == MainMenu.MAINMENU_UNLOCKFULLGAME)
                    this.lastSelected = MainMenu.MAINMENU_START_GAME;
                
                this.menuSlice.SelectMenuItem(this.lastSelected, false);

                this.textNode.SetText("");
            }
            else
                this.textNode.SetText("Trino Trial Mode");
        }
    }
}
