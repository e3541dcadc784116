/*
 * Shows a paged leaderboard screen as a state of a finite-state machine. Four pages (game total
 * and three chapters) sit side by side in a scene graph, and a tab selector picks one of three
 * request types. BuildScene creates the nodes, LoadActions caches the delegates, and LoadIntervals
 * wires them into animations; Enter, Leave and Update then drive the screen. Page and tab input
 * start a leaderboard fetch on a worker thread, which writes into the ScoreData singleton and
 * raises a volatile flag that Update polls each frame to refresh the rows on the main thread. One
 * shared set of interval objects serves the enter, leave and page-change animations, and small
 * setup steps reset their start and end values before each run.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Text;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SteamWrapper;

namespace GarteRio
{
    /// <summary>
    /// Base state for the leaderboard screen. Subclasses supply AttachCards and need to call
    /// BuildScene, then LoadActions, then LoadIntervals before Enter runs. LoadIntervals takes the
    /// delegate fields by value, and Enter uses the intervals it builds.
    /// </summary>
    internal abstract class ScoreBoard : ExFSM.IState
    {
        /// <summary>
        /// Atlas region names of the page titles, indexed by page, so its length matches MAX_PAGE.
        /// </summary>
        private string[] SCORE_TITLE = new string[]{
            "gameScore",
            "chapter1",
            "chapter2",
            "chapter3"
        };

        /// <summary>
        /// Local position of every page title relative to its own page root.
        /// </summary>
        private Vector3 SCORE_TITLE_POS = new Vector3(8.75f, -4.75f, 0.0f);

        /// <summary>
        /// Number of leaderboard pages; the page index MAX_PAGE itself is used as a leaving marker
        /// by InitFadeOnLeave.
        /// </summary>
        private const int MAX_PAGE = 4;
        /// <summary>
        /// Number of request types cycled by the bumpers: 0 global, 1 around me, 2 friends,
        /// matching the selector positions below.
        /// </summary>
        private const int MAX_OPTION = 3;

        /// <summary>
        /// Number of name and score rows on the board, and the size of the record buffer that
        /// ScoreData fills.
        /// </summary>
        public const int MAX_SCORE_DATA = 10;
        
        /// <summary>
        /// One root per page, placed 40 units apart on X by BuildScene; flying m_BoardRoot to X =
        /// -40 * page centres that page.
        /// </summary>
        protected ExNode[] m_PageRootNode = new ExNode[MAX_PAGE];
        protected ExNode m_Root;
        protected ExNode m_BoardRoot;
        /// <summary>
        /// Parent of every row text node and of the player's own score; it is moved under the
        /// current page root so the text travels with that page.
        /// </summary>
        protected ExNode m_TextRoot;

        protected ExAtlasCardNode m_leftArrowNode;
        protected ExAtlasCardNode m_rightArrowNode;

        /// <summary>
        /// The two text nodes that make up one leaderboard row.
        /// </summary>
        protected struct ScoreTextCard
        {
            public ExTextNode Name, Score;
        };

        protected ScoreTextCard[] m_scoreTextCards;

        protected ExTextNode m_myScore;
        
        protected ExTextureCardNode m_optionAroundMe;
        protected ExTextureCardNode m_optionGlobal;
        protected ExTextureCardNode m_optionFriends;
        protected ExTextureCardNode m_optionsSelected;
        protected ExTextureCardNode m_optionLeft;
        protected ExTextureCardNode m_optionRight;
        protected ExTextureCardNode m_optionBG;
        /// <summary>
        /// Selector positions for request types 0, 1 and 2; the bumper handlers fly
        /// m_optionsSelected between them.
        /// </summary>
        private Vector3 m_global = new Vector3(-4.85f, 8.8f, 0.0f);
        private Vector3 m_aroundMe = new Vector3(0, 8.8f, 0.0f);
        private Vector3 m_Friends = new Vector3(4.85f, 8.8f, 0.0f);

        /// <summary>
        /// Buffer refilled by ScoreData.FillScoreSheets; only the first m_scoreSheetCount entries
        /// hold data for the current page.
        /// </summary>
        protected ScoreData.TypeRecord[] m_recordList;
        protected int m_scoreSheetCount;

        /// <summary>
        /// Moves m_BoardRoot; it is shared by the enter, leave and page-change animations, with
        /// Start and End reset before each use.
        /// </summary>
        protected ExGenInterval<Vector3> m_FlyInv;
        /// <summary>
        /// Moves the tab selector between the three request-type positions.
        /// </summary>
        protected ExGenInterval<Vector3> m_requestFlyInv;
        /// <summary>
        /// Alpha lerps for the text and arrows. One object appears in several sequences, so the
        /// Init methods rewrite its Start, End and Time before each run.
        /// </summary>
        protected ExLerpSingle m_LerpTextAlphaInv;
        protected ExLerpSingle m_LerpLeftArrowInv;
        protected ExLerpSingle m_LerpRightArrowInv;
        /// <summary>
        /// A page change: the board flight runs in parallel with fade out, fetch, text reparent and
        /// fade in.
        /// </summary>
        protected ExInterval m_ChangePageInv;
        protected ExSequence m_EnterInv, m_LeaveInv;

        /// <summary>
        /// Index of the page shown, from 0 to MAX_PAGE - 1, or MAX_PAGE while leaving; the worker
        /// thread also reads it when fetching.
        /// </summary>
        private int m_currentPage;
        protected int m_requestType;
        /// <summary>
        /// Cached delegates, handed to the intervals and to the input and message registrations, so
        /// the same instance is passed again when unregistering.
        /// </summary>
        protected Action<Vector3, Vector3, float> m_OnFly;
        protected Action<Vector3, Vector3, float> m_OnRequestFly;
        protected Action<float> m_OnFadeText;
        protected Action<float> m_OnFadeLeftArrow;
        protected Action<float> m_OnFadeRightArrow;
        private Action<Vector2> m_HandleLeftThumbstick;
        private Action m_OnBButtonDown;
        private Action m_OnLeftDpad;
        private Action m_OnRightDpad;
        private Action m_OnUpdateScoreBoard;
        private Action m_OnLeftBumper;
        private Action m_OnRightBumper;

        /// <summary>
        /// Only one leaderboard request runs at a time. This is cleared in RequestScoreBoard and
        /// set again on the main thread once the background getScoreBoard has finished. Page, view
        /// and mouse bumper input are ignored while it is false.
        /// </summary>
        private bool requestFinished = true; 

        /// <summary>
        /// Repeat delay for horizontal page input; it counts down in Update and blocks
        /// HandleLeftThumbstick until it reaches zero.
        /// </summary>
        private TimeSpan m_TimeDelay;
        /// <summary>
        /// Set by the worker thread once a fetch has been stored, and cleared by ApplyScoreBoard on
        /// the main thread; volatile so the main thread sees the worker's write.
        /// </summary>
        private volatile bool scoreBoardReady = false;
        /// <summary>
        /// Reused for every text update to build the row, score and own-score strings.
        /// </summary>
        private StringBuilder m_StringBuidler;
        /// <summary>
        /// Selects which arrows the fade callbacks touch; see OnFadeLeftArrow.
        /// </summary>
        protected bool m_fadeOut;
        /// <summary>
        /// Duration of m_FlyInv, read once when LoadIntervals builds it.
        /// </summary>
        protected float m_FlyTime = 0.8f;
        /// <summary>
        /// Tracks whether the controller handlers are registered; Update ignores mouse clicks while
        /// it is false.
        /// </summary>
        private bool inputEnabled = false;

		/// <summary>
		/// Attaches or detaches subclass cards. The enter sequence calls it with true as its first
		/// step, and the leave sequence with false as its last step.
		/// </summary>
		protected abstract void AttachCards(bool attach);

        /// <summary>
        /// Loads a texture into a centred card kept at its pixel size and scaled by 0.03, as used
        /// by every option bar node.
        /// </summary>
        private ExTextureCardNode getTexture(string url)
        {
            ExTextureCardNode node = new ExTextureCardNode(
                ExContent.Instance.Load<Texture2D>(url),
                ExTextureCardHint.KeepSizeRenderPx, ExPivotHint.Center);

            node.SetLocalScale(0.03f);
            node.SetAlphaBlending(ExAlphaBlendingMode.Translucent);
            return node;
        }

        /// <summary>
        /// Creates the whole node tree: the option bar under m_Root, m_BoardRoot with four page
        /// roots and m_TextRoot, the two arrows and the text rows. It must run before the Init fade
        /// methods and Enter, which read the nodes it creates.
        /// </summary>
        protected void BuildScene()
        {
            m_optionBG = getTexture("Images\\UI\\scoreBoard\\ui_scoreboard_option_bg");
            m_optionAroundMe = getTexture("Images\\UI\\scoreBoard\\ui_scoreboard_option_aroundme");
            m_optionGlobal = getTexture("Images\\UI\\scoreBoard\\ui_scoreboard_option_global");
            m_optionFriends = getTexture("Images\\UI\\scoreBoard\\ui_scoreboard_option_friends");
            m_optionsSelected = getTexture("Images\\UI\\scoreBoard\\ui_scoreboard_option_selected");
            m_optionLeft = getTexture("Images\\UI\\scoreBoard\\ui_scoreboard_option_arrow_l");
            m_optionRight = getTexture("Images\\UI\\scoreBoard\\ui_scoreboard_option_arrow_r");

            // The option bar sits near the top at Y about 8.8; the selector starts over the global
            // tab at X -4.85, the same as m_global.
            m_optionBG.SetLocalTranslate(new Vector3(0, 8.8f, 0));
            m_optionGlobal.SetLocalTranslate(new Vector3(-4.7f, 8.75f, 0));
            m_optionAroundMe.SetLocalTranslate(new Vector3(0, 8.78f, 0));
            m_optionFriends.SetLocalTranslate(new Vector3(4.76f, 8.75f, 0));
            m_optionLeft.SetLocalTranslate(new Vector3(-8f, 8.8f, 0));
            m_optionRight.SetLocalTranslate(new Vector3(8, 8.8f, 0));
            m_optionsSelected.SetLocalTranslate(new Vector3(-4.85f, 8.8f, 0));

            m_Root = new ExNode("Root");
            
            m_BoardRoot = new ExNode("BoardRoot");
            m_TextRoot = new ExNode("TextRoot");

            // m_TextRoot starts under m_BoardRoot and is later moved to a page root by
            // ReparentTextNode.
            m_Root.AttachChild(m_BoardRoot);
            m_BoardRoot.AttachChild(m_TextRoot);

            m_Root.AttachChild(m_optionBG);
            m_Root.AttachChild(m_optionAroundMe);
            m_Root.AttachChild(m_optionGlobal);
            m_Root.AttachChild(m_optionFriends);
            m_Root.AttachChild(m_optionsSelected);
            m_Root.AttachChild(m_optionLeft);
            m_Root.AttachChild(m_optionRight);

            ExTextureAtlas atlas = ExContent.Instance.Load<ExTextureAtlas>("Images\\UI\\gameMenus\\gameMenusAtlas");
            ExTextureAtlas.CoordData data;
            float scaleX = 1.0f, scaleY = 1.0f;
            
            for (int i = 0; i < MAX_PAGE; i++)
            {
                m_PageRootNode[i] = new ExNode("PageRootNode");
                // Page i sits at X = 40 * i, so page 3 is at 120 and is centred when m_BoardRoot
                // is at -120.
                m_PageRootNode[i].SetLocalTranslateX(i * 40);
                m_BoardRoot.AttachChild(m_PageRootNode[i]);

                ExAtlasCardNode boardBGNode = new ExAtlasCardNode(atlas);
                boardBGNode.SelectTexture("scoreBoardBG");
                boardBGNode.SetAlphaBlending(ExAlphaBlendingMode.Translucent);
                // Depth testing and depth writing are off, so these translucent cards blend in
                // draw order instead of hiding each other by depth.
                boardBGNode.SetRenderState(ExRenderState.DepthBufferEnable, false);
                boardBGNode.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
                data = atlas.GetCoord("scoreBoardBG");
                // Height is fixed at 8 and width follows the pixel aspect of the atlas region; for
                // example, a 512 by 256 px region gives a width of 8 * 512 / 256 = 16.
                float boardBGY = 8.0f;
                float boardBGX = boardBGY *
                    (atlas.Texture.Width * data.DimUV.X) / (atlas.Texture.Height * data.DimUV.Y);
                boardBGNode.SetLocalScaleX(boardBGX);
                boardBGNode.SetLocalScaleY(boardBGY);
                m_PageRootNode[i].AttachChild(boardBGNode);

                data = atlas.GetCoord(SCORE_TITLE[i]);
                ExAtlasCardNode titleNode = new ExAtlasCardNode(atlas);
                titleNode.SelectTexture(SCORE_TITLE[i]);
                titleNode.SetAlphaBlending(ExAlphaBlendingMode.Translucent);
                titleNode.SetRenderState(ExRenderState.DepthBufferEnable, false);
                titleNode.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
                // The game total title is drawn 2 units tall and the chapter titles 1.3 units,
                // each keeping its region's pixel aspect.
                if (i == 0)
                {
                    scaleX = 2.0f * (atlas.Texture.Width * data.DimUV.X) / (atlas.Texture.Height * data.DimUV.Y);
                    scaleY = 2.0f;
                }
                else
                {
                    scaleX = 1.3f * (atlas.Texture.Width * data.DimUV.X) / (atlas.Texture.Height * data.DimUV.Y);
                    scaleY = 1.3f;
                }

                titleNode.SetLocalTranslateX(SCORE_TITLE_POS.X);
                titleNode.SetLocalTranslateY(SCORE_TITLE_POS.Y);
                titleNode.SetLocalScaleX(scaleX);
                titleNode.SetLocalScaleY(scaleY);
                m_PageRootNode[i].AttachChild(titleNode);
            }

            m_leftArrowNode = new ExAtlasCardNode(atlas);
            m_leftArrowNode.SelectTexture("arrowLeft");
            m_leftArrowNode.SetAlphaBlending(ExAlphaBlendingMode.Translucent);
            m_leftArrowNode.SetRenderState(ExRenderState.DepthBufferEnable, false);
            m_leftArrowNode.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
            // The arrows sit at X -15 and 15 on m_Root, outside the moving board, and start at
            // alpha 0 so the enter fade reveals them.
            m_leftArrowNode.SetLocalTranslateX(-15);
            m_leftArrowNode.ColorScale = new Vector4(1, 1, 1, 0);
            m_Root.AttachChild(m_leftArrowNode);

            m_rightArrowNode = new ExAtlasCardNode(atlas);
            m_rightArrowNode.SelectTexture("arrowRight");
            m_rightArrowNode.SetAlphaBlending(ExAlphaBlendingMode.Translucent);
            m_rightArrowNode.SetRenderState(ExRenderState.DepthBufferEnable, false);
            m_rightArrowNode.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
            m_rightArrowNode.SetLocalTranslateX(15);
            m_rightArrowNode.ColorScale = new Vector4(1, 1, 1, 0);
            m_Root.AttachChild(m_rightArrowNode);

            ExSpriteFont font = ExContent.Instance.Load<ExSpriteFont>("Fonts\\misoBold");
            // Rows start at half alpha, the same level the fade-in lerps end at.
            Vector4 blueTone = new Vector4(1, 1, 1, 0.5f);
            Vector3 textPos = new Vector3(-11f, 4.65f, 0f);
            Vector3 scorePos = new Vector3(-3f, 4.65f, 0f);
            float deltaY = -1.3f;
            float scoreBoardWidth = 8.0f;
            // The X scale is the width divided by the viewport aspect ratio; at 16:9 this is 8 /
            // 1.777, about 4.5, against a Y scale of 8.
            scaleX = scoreBoardWidth / ExGraphics.Instance.Viewport.AspectRatio;
            scaleY = scoreBoardWidth;

            m_scoreTextCards = new ScoreTextCard[MAX_SCORE_DATA];
            m_recordList = new ScoreData.TypeRecord[MAX_SCORE_DATA];

            // Each row is 1.3 units below the previous one, so row 0 is at Y 4.65 and row 9 at
            // 4.65 - 9 * 1.3 = -7.05. Names start at X -11 and scores at X -3, both left-aligned.
            for (int i = 0; i < MAX_SCORE_DATA; ++i)
            {
                // name card:
                m_scoreTextCards[i].Name = new ExTextNode(font, "", true,
                                                ExTextHint.Text3D,
                                                ExPivotHint.Left);
                m_scoreTextCards[i].Name.SetLocalScaleX(scaleX);
                m_scoreTextCards[i].Name.SetLocalScaleY(scaleY);
                m_scoreTextCards[i].Name.SetLocalTranslate(textPos);
                m_scoreTextCards[i].Name.SetRenderState(ExRenderState.DepthBufferEnable, false);
                m_scoreTextCards[i].Name.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
                m_scoreTextCards[i].Name.ColorScale = blueTone;
                m_scoreTextCards[i].Name.Spacing += 0.025f;
                m_TextRoot.AttachChild(m_scoreTextCards[i].Name);

                // score card:
                m_scoreTextCards[i].Score = new ExTextNode(font, "", true,
                                                ExTextHint.Text3D,
                                                ExPivotHint.Left);
                m_scoreTextCards[i].Score.SetLocalScaleX(scaleX);
                m_scoreTextCards[i].Score.SetLocalScaleY(scaleY);
                m_scoreTextCards[i].Score.SetLocalTranslate(scorePos);
                m_scoreTextCards[i].Score.SetRenderState(ExRenderState.DepthBufferEnable, false);
                m_scoreTextCards[i].Score.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
                m_scoreTextCards[i].Score.ColorScale = blueTone;
                m_scoreTextCards[i].Score.Spacing += 0.025f;
                m_TextRoot.AttachChild(m_scoreTextCards[i].Score);

                textPos.Y += deltaY;
                scorePos.Y += deltaY;

            }

            // The player's own score is right-aligned at X 11.3, on the same line as row 0.
            m_myScore = new ExTextNode(font, "", true,
                                                ExTextHint.Text3D,
                                                ExPivotHint.Right);
            m_myScore.SetRenderState(ExRenderState.DepthBufferEnable, false);
            m_myScore.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
            m_myScore.Spacing += 0.025f;

            m_myScore.SetLocalScaleX(scaleX);
            m_myScore.SetLocalScaleY(scaleY);
            m_myScore.SetLocalTranslate(new Vector3(11.3f, 4.65f, 0));
            m_TextRoot.AttachChild(m_myScore);

            m_StringBuidler = new StringBuilder(32);
        }

        /// <summary>
        /// Prepares the shared lerps to fade text and arrows from their current alpha to 0 in 0.2
        /// s. Starting from the current alpha means a fade that was cut off continues without a
        /// jump.
        /// </summary>
        protected void InitFadeOut()
        {
            this.m_fadeOut = true;  
            m_LerpTextAlphaInv.Time = 0.2f;
            m_LerpTextAlphaInv.Start = m_scoreTextCards[0].Name.ColorScale.W;
            m_LerpTextAlphaInv.End = 0f;

            m_LerpLeftArrowInv.Time = 0.2f;
            m_LerpLeftArrowInv.Start = m_leftArrowNode.ColorScale.W;
            m_LerpLeftArrowInv.End = 0f;

            m_LerpRightArrowInv.Time = 0.2f;
            m_LerpRightArrowInv.Start = m_rightArrowNode.ColorScale.W;
            m_LerpRightArrowInv.End = 0f;
        }

        /// <summary>
        /// Same as InitFadeOut but ending at 0.5; with m_fadeOut false, the arrow callbacks now
        /// touch only the arrows that should show on the new page.
        /// </summary>
        protected void InitFadeIn()
        {
            this.m_fadeOut = false;
            m_LerpTextAlphaInv.Time = 0.2f;
            m_LerpTextAlphaInv.Start = m_scoreTextCards[0].Name.ColorScale.W;
            m_LerpTextAlphaInv.End = 0.5f;

            m_LerpLeftArrowInv.Time = 0.2f;
            m_LerpLeftArrowInv.Start = m_leftArrowNode.ColorScale.W;
            m_LerpLeftArrowInv.End = 0.5f;

            m_LerpRightArrowInv.Time = 0.2f;
            m_LerpRightArrowInv.Start = m_rightArrowNode.ColorScale.W;
            m_LerpRightArrowInv.End = 0.5f;
        }

        /// <summary>
        /// Fades only the arrows, since Enter has already set the text alpha directly.
        /// </summary>
        protected void InitFadeOnEnter()
        {
            m_LerpLeftArrowInv.Time = 0.2f;
            m_LerpLeftArrowInv.Start = m_leftArrowNode.ColorScale.W;
            m_LerpLeftArrowInv.End = 0.5f;

            m_LerpRightArrowInv.Time = 0.2f;
            m_LerpRightArrowInv.Start = m_rightArrowNode.ColorScale.W;
            m_LerpRightArrowInv.End = 0.5f;
        }

        protected void InitFadeOnLeave()
        {
            // Page MAX_PAGE makes both arrows count as hidden, so with m_fadeOut true both fade to
            // 0. ReparentTextNodeToBoard cannot be used until Enter resets the page.
            m_currentPage = MAX_PAGE;
            m_LerpLeftArrowInv.Time = 0.2f;
            m_LerpLeftArrowInv.Start = m_leftArrowNode.ColorScale.W;
            m_LerpLeftArrowInv.End = 0f;

            m_LerpRightArrowInv.Time = 0.2f;
            m_LerpRightArrowInv.Start = m_rightArrowNode.ColorScale.W;
            m_LerpRightArrowInv.End = 0f;
        }

        /// <summary>
        /// Builds the animations from the cached delegates, so LoadActions must have run first. The
        /// same m_FlyInv and arrow lerps are shared by m_ChangePageInv, m_EnterInv and m_LeaveInv;
        /// Leave stops the other two before playing m_LeaveInv.
        /// </summary>
        protected virtual void LoadIntervals()
        {
            m_FlyInv = new ExGenInterval<Vector3>(
              m_OnFly, m_FlyTime,
              Vector3.Zero,
              Vector3.Zero);

            m_requestFlyInv = new ExGenInterval<Vector3>(
              m_OnRequestFly, 0.3f,
              Vector3.Zero,
              Vector3.Zero);

            m_LerpTextAlphaInv = new ExLerpSingle(
              m_OnFadeText, 0f, 0f, 0f);

            m_LerpLeftArrowInv = new ExLerpSingle(
              m_OnFadeLeftArrow, 0f, 0f, 0f);

            m_LerpRightArrowInv = new ExLerpSingle(
              m_OnFadeRightArrow, 0f, 0f, 0f);

            // The fetch result arrives later through ApplyScoreBoard, which also sets the text
            // alpha back to 0.5. The RequestScoreBoard step does nothing if an earlier request is
            // still pending.
            m_ChangePageInv = new ExParallel(
                m_FlyInv,
                new ExSequence(
                    new ExFuncInterval(InitFadeOut),
                    new ExParallel(m_LerpTextAlphaInv,
                        m_LerpLeftArrowInv,
                        m_LerpRightArrowInv),
                    new ExFuncInterval(RequestScoreBoard),
                    new ExFuncInterval(ReparentTextNodeToBoard),
                    new ExFuncInterval(InitFadeIn),
                    new ExParallel(m_LerpTextAlphaInv,
                        m_LerpLeftArrowInv,
                        m_LerpRightArrowInv)
                    ));

            // Registers input only after the fly-in, so no page change can start while the board
            // is still arriving.
            m_EnterInv = new ExSequence(
                new ExFuncInterval<bool>(AttachCards, true),
                new ExFuncInterval(InitFadeOnEnter),
                new ExParallel(
                    m_FlyInv,
                    m_LerpLeftArrowInv,
                    m_LerpRightArrowInv),
                new ExFuncInterval(EnableKeys));

            // Input is removed first, then the arrows fade and the board flies down, and the cards
            // are detached only at the end.
            m_LeaveInv = new ExSequence(
                new ExFuncInterval(DisableKeys),
                new ExFuncInterval(InitFadeOnLeave),
                new ExParallel(
                    m_FlyInv,
                    m_LerpLeftArrowInv,
                    m_LerpRightArrowInv),
                new ExFuncInterval<bool>(AttachCards, false));
        }

        /// <summary>
        /// Precondition: m_currentPage is between 0 and MAX_PAGE - 1, because it indexes
        /// m_PageRootNode.
        /// </summary>
        protected void ReparentTextNodeToBoard()
        {
            ReparentTextNode(m_PageRootNode[m_currentPage]);
        }

        /// <summary>
        /// Works whether or not m_TextRoot already has a parent; on its first use the parent is
        /// m_BoardRoot, set by BuildScene.
        /// </summary>
        protected void ReparentTextNode(ExNode newParent)
        {
            if (m_TextRoot.Parent != null)
            {
                m_TextRoot.Parent.DetachChild(m_TextRoot);
            }

            newParent.AttachChild(m_TextRoot);
        }

        /// <summary>
        /// Caches each handler once, so the same delegate instances go to the intervals and to both
        /// Register and UnRegister.
        /// </summary>
        protected void LoadActions()
        {
            m_OnBButtonDown = OnBButtonDown;
            m_OnFly = OnFly;
            m_OnRequestFly = OnRequestFly;
            m_HandleLeftThumbstick = HandleLeftThumbstick;
            m_OnLeftDpad = OnLeftDpad;
            m_OnRightDpad = OnRightDpad;
            m_OnUpdateScoreBoard = OnUpdateScoreBoard;
            m_OnFadeText = OnFadeText;
            m_OnFadeLeftArrow = OnFadeLeftArrow;
            m_OnFadeRightArrow = OnFadeRightArrow;
            m_OnLeftBumper = OnLeftBumper;
            m_OnRightBumper = OnRightBumper;
        }

        /// <summary>
        /// Resets to page 0 and the global tab, places the board 20 units above and flies it down
        /// to the origin. Any finished fetch is applied before a new one is requested;
        /// RequestScoreBoard does nothing if an earlier fetch is still running.
        /// </summary>
        public virtual void Enter()
        {
            m_currentPage = 0;
            m_requestType = 0;

            m_FlyInv.Stop();
            m_FlyInv.Start = new Vector3(0f, 20f, 0f);
            m_FlyInv.End = new Vector3(0f, 0f, 0f);
            m_BoardRoot.SetLocalTranslate(m_FlyInv.Start);

            ReparentTextNodeToBoard();
            this.m_fadeOut = false;
            // The text is shown at 0.5 right away, while the arrows fade in through m_EnterInv.
            OnFadeText(0.5f);

            ExMessenger.Instance.Register("MSG_UPDATE_SCOREBOARD", m_OnUpdateScoreBoard);
            ApplyScoreBoard();
            RequestScoreBoard();

            m_EnterInv.Play();
        }

        /// <summary>
        /// Stops the running animations and flies the board 20 units down from where it currently
        /// is, keeping its X so a later page leaves from its own place.
        /// </summary>
        public virtual void Leave()
        {
            ExMessenger.Instance.UnRegister("MSG_UPDATE_SCOREBOARD", m_OnUpdateScoreBoard);
            m_EnterInv.Stop();
            m_FlyInv.Stop();
            m_FlyInv.Start = m_BoardRoot.GetLocalTranslate();
            m_FlyInv.End = m_FlyInv.Start + new Vector3(0f, -20f, 0f);
            // Must be true before m_LeaveInv runs, so that the arrow callbacks fade both arrows
            // out.
            this.m_fadeOut = true;
            m_ChangePageInv.Stop();

            m_LeaveInv.Play();
        }

        /// <summary>
        /// Runs every frame: first applies any fetch the worker has finished, then ticks the input
        /// delay and handles mouse hover and clicks.
        /// </summary>
        public void Update(GameTime time)
        {
            ApplyScoreBoard();
            // The delay stops decreasing once it is below zero, so it ends at most one frame's
            // elapsed time under zero; HandleLeftThumbstick accepts any value up to zero.
            if (m_TimeDelay >= TimeSpan.Zero)
            {
                m_TimeDelay -= time.ElapsedGameTime;
            }

            MouseState state = Mouse.GetState();
            Microsoft.Xna.Framework.Point p = new Microsoft.Xna.Framework.Point(state.X, Mouse.GetState().Y);

            // Click rectangles in order: previous page, next page, B action, previous tab, next
            // tab. The first one containing the click wins, and Update returns.
            Rectangle[] rects = Config.GetMouseRect(typeof(ScoreBoard));
            foreach (Rectangle rect in rects)
            {
                // Any hovered rectangle lights the cursor, whether or not input is enabled.
                if (rect.Contains(p))
                    Main.SetCursorGlow();
            }
            if (inputEnabled)
                if (Main.IsMouseLeftClicked())
                {
                    if (rects[0].Contains(p)) { OnLeftDpad(); return; }
                    if (rects[1].Contains(p)) { OnRightDpad(); return; }
                    if (rects[2].Contains(p)) { OnBButtonDown(); return; }
                    // The tab rectangles are skipped while a fetch is pending; OnLeftBumper and
                    // OnRightBumper also check this themselves.
                    if (requestFinished && rects[3].Contains(p)) { OnLeftBumper(); return; }
                    if (requestFinished && rects[4].Contains(p)) { OnRightBumper(); return; }
                }
        }

        /// <summary>
        /// The stick is registered as Update, so its handler runs every frame; the button handlers
        /// run on press.
        /// </summary>
        protected void EnableKeys()
        {
            ExInput.Instance.Register(User.Index, Buttons.B, ExInput.HandlerType.Down, m_OnBButtonDown);
            ExInput.Instance.Register(User.Index, Buttons.LeftStick, ExInput.HandlerType.Update, m_HandleLeftThumbstick);
            ExInput.Instance.Register(User.Index, Buttons.DPadLeft, ExInput.HandlerType.Down, m_OnLeftDpad);
            ExInput.Instance.Register(User.Index, Buttons.DPadRight, ExInput.HandlerType.Down, m_OnRightDpad);

            ExInput.Instance.Register(User.Index, Buttons.LeftShoulder, ExInput.HandlerType.Down, m_OnLeftBumper);
            ExInput.Instance.Register(User.Index, Buttons.RightShoulder, ExInput.HandlerType.Down, m_OnRightBumper);

            inputEnabled = true;


        }

        protected void DisableKeys()
        {
            ExInput.Instance.UnRegister(User.Index, Buttons.B, ExInput.HandlerType.Down, m_OnBButtonDown);
            ExInput.Instance.UnRegister(User.Index, Buttons.LeftStick, ExInput.HandlerType.Update, m_HandleLeftThumbstick);
            ExInput.Instance.UnRegister(User.Index, Buttons.DPadLeft, ExInput.HandlerType.Down, m_OnLeftDpad);
            ExInput.Instance.UnRegister(User.Index, Buttons.DPadRight, ExInput.HandlerType.Down, m_OnRightDpad);

            ExInput.Instance.UnRegister(User.Index, Buttons.LeftShoulder, ExInput.HandlerType.Down, m_OnLeftBumper);
            ExInput.Instance.UnRegister(User.Index, Buttons.RightShoulder, ExInput.HandlerType.Down, m_OnRightBumper);

            inputEnabled = false;
        }

        /// <summary>
        /// Plays the press sound and removes the option bar nodes from m_Root; the nodes stay in
        /// their fields.
        /// </summary>
        protected virtual void OnBButtonDown()
        {
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
            m_Root.DetachChild(m_optionAroundMe);
            m_Root.DetachChild(m_optionBG);
            m_Root.DetachChild(m_optionFriends);
            m_Root.DetachChild(m_optionGlobal);
            m_Root.DetachChild(m_optionLeft);
            m_Root.DetachChild(m_optionRight);
            m_Root.DetachChild(m_optionsSelected);
        }

        /// <summary>
        /// The d-pad shares the stick path, so it also obeys the request flag and the repeat delay.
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
        /// Cycles the request type backwards (0 to 2, 1 to 0, 2 to 1), flies the selector from the
        /// old tab to the new one, and fetches again.
        /// </summary>
        private void OnLeftBumper()
        {
            if (!requestFinished) return;
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_HORIZONTAL);

            switch (m_requestType)
            {
                case 0:
                    m_requestFlyInv.Start = m_global;
                    m_requestFlyInv.End = m_Friends;
                    break;
                case 1:
                    m_requestFlyInv.Start = m_aroundMe;
                    m_requestFlyInv.End = m_global;
                    break;
                case 2:
                    m_requestFlyInv.Start = m_Friends;
                    m_requestFlyInv.End = m_aroundMe;
                    break;

            }
            // Adding MAX_OPTION keeps the left operand non-negative, because C# % keeps the sign;
            // for type 0 this gives (3 + 0 - 1) % 3 = 2 instead of -1.
            m_requestType = (MAX_OPTION + m_requestType - 1) % MAX_OPTION;
            // Stop before Play restarts the selector flight from the new Start, even if the
            // previous flight is still running.
            m_requestFlyInv.Stop();
            m_requestFlyInv.Play();
            RequestScoreBoard();
        }

        /// <summary>
        /// Cycles forwards: 0 to 1, 1 to 2, and 2 wraps to 0, with the selector flying from friends
        /// back to global.
        /// </summary>
        private void OnRightBumper()
        {
            if (!requestFinished) return;
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_HORIZONTAL);

            switch (m_requestType)
            {
                case 0:
                    m_requestFlyInv.Start = m_global;
                    m_requestFlyInv.End = m_aroundMe;
                    break;
                case 1:
                    m_requestFlyInv.Start = m_aroundMe;
                    m_requestFlyInv.End = m_Friends;
                    break;
                case 2:
                    m_requestFlyInv.Start = m_Friends;
                    m_requestFlyInv.End = m_global;
                    break;
            }

            m_requestType = (m_requestType + 1) % MAX_OPTION;
            m_requestFlyInv.Stop();
            m_requestFlyInv.Play();
            RequestScoreBoard();
        }

        /// <summary>
        /// Also used by the d-pad and the mouse with unit vectors. The stick is registered as
        /// Update, so the 600 ms delay limits repeats.
        /// </summary>
        private void HandleLeftThumbstick(Vector2 direction)
        {
            if (!requestFinished) return;

            // Any non-zero input after the delay resets it to 600 ms, even on the first or last
            // page where nothing moves.
            if (m_TimeDelay <= TimeSpan.Zero)
            {
                if (direction.Length() == 0f)
                    return;

                direction.Normalize();

                // Only the sign of X matters; a purely vertical push counts as input but changes
                // no page.
                if (direction.X > 0f)
                {
                    if (m_currentPage < MAX_PAGE - 1)
                    {
                        ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_HORIZONTAL);
                        m_currentPage++;
                        m_FlyInv.Stop();
                        // Starting from the current position lets a cut-off flight continue
                        // without a jump.
                        m_FlyInv.Start = m_BoardRoot.GetLocalTranslate();
                        // Example: moving to page 2 flies the board to X = -80, which brings page
                        // root 2 at X 80 to the centre.
                        m_FlyInv.End = new Vector3((float)(m_currentPage * (-40.0)), 0f, 0f);

                        // m_currentPage is already updated, so the fades, fetch and reparent
                        // inside m_ChangePageInv use the new page.
                        m_ChangePageInv.Stop();
                        m_ChangePageInv.Play();
                    }
                }
                else if (direction.X < 0f)
                {
                    if (m_currentPage > 0)
                    {
                        ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_HORIZONTAL);
                        m_currentPage--;
                        m_FlyInv.Stop();
                        m_FlyInv.Start = m_BoardRoot.GetLocalTranslate();
                        m_FlyInv.End = new Vector3((float)(m_currentPage * (-40.0)), 0f, 0f);

                        m_ChangePageInv.Stop();
                        m_ChangePageInv.Play();
                    }
                }

                m_TimeDelay = TimeSpan.FromMilliseconds(600);
            }
        }

        /// <summary>
        /// Maps a page index to its score type; any index outside 0 to 3, such as the leaving value
        /// MAX_PAGE, falls back to GameTotal.
        /// </summary>
        private ScoreData.Type GetScoreType(int page)
        {
            switch (page)
            {
                case 0:
                    return ScoreData.Type.GameTotal;
                case 1:
                    return ScoreData.Type.Chapter1;
                case 2:
                    return ScoreData.Type.Chapter2;
                case 3:
                    return ScoreData.Type.Chapter3;
                default:
                    return ScoreData.Type.GameTotal;
            }
        }

        /// <summary>
        /// Runs on a worker thread. It blocks on the leaderboard fetch, stores each entry for the
        /// page's score type and then marks the result ready for the main thread.
        /// </summary>
        private void getScoreBoard()
        {
            // Reads m_currentPage and m_requestType as they are when the worker runs, not as they
            // were when the request was made.
            List<LeaderboardEntry> entries = TrinoSteamWrapper.getLeaderboardSync(m_currentPage, m_requestType);

            foreach (LeaderboardEntry entry in entries)
            {
                // Entries are stored under the page's score type, which RequestScoreBoard cleared
                // beforehand.
                ExSingleton<ScoreData>.Instance.SetGlobalHiScore(GetScoreType(m_currentPage), entry.name, entry.score, entry.globalRank);
            }
            // Set last, after all entries are stored, so ApplyScoreBoard reads a complete result.
            scoreBoardReady = true;
        }

        /// <summary>
        /// Main thread: refreshes the rows and releases the request flag once a fetch has finished.
        /// </summary>
        private void ApplyScoreBoard()
        {
            // The flag is reset before refreshing, so each finished fetch is applied once.
            if (!scoreBoardReady) return;
            scoreBoardReady = false;
            OnUpdateScoreBoard();
            // Text returns to 0.5, and the player's own row is highlighted again using the new
            // data.
            OnFadeText(0.5f);
            // Only from this point can the next request, page change or tab change start.
            requestFinished = true;
        }

        /// <summary>
        /// Clears ScoreData's global scores for the current page's type, then starts a worker
        /// thread running getScoreBoard. It does nothing while an earlier request is pending.
        /// </summary>
        protected void RequestScoreBoard()
        {
            if(!requestFinished) return;

            requestFinished = false;
            ExSingleton<ScoreData>.Instance.ResetGlobalHiScore(GetScoreType(m_currentPage));
            Thread thread = new Thread(getScoreBoard);
            thread.Start();
        }

        /// <summary>
        /// Fills the rows from ScoreData for the current page; rows past the returned count show
        /// "---" in both columns. The MSG_UPDATE_SCOREBOARD message also reaches it between Enter
        /// and Leave.
        /// </summary>
        protected void OnUpdateScoreBoard()
        {
            UpdateMyScore();
            m_scoreSheetCount =
                ExSingleton<ScoreData>.Instance.FillScoreSheets(m_recordList, GetScoreType(m_currentPage));
            for (int i = 0; i < MAX_SCORE_DATA; ++i)
            {
                if (i < m_scoreSheetCount)
                {
                    m_StringBuidler.Remove(0, m_StringBuidler.Length);
                    // Names are cut to at most 15 characters and copied one character at a time
                    // into the shared builder.
                    for (int j = Math.Min(m_recordList[i].m_Name.Length, 15), k = 0; k < j; ++k)
                        m_StringBuidler.Append(m_recordList[i].m_Name[k]);
                    m_scoreTextCards[i].Name.SetText(m_StringBuidler);

                    m_StringBuidler.Remove(0, m_StringBuidler.Length);
                    StateUtil.AppendNum(m_StringBuidler, m_recordList[i].m_Score);
                    m_scoreTextCards[i].Score.SetText(m_StringBuidler);
                }
                else
                {
                    m_StringBuidler.Remove(0, m_StringBuidler.Length);
                    m_StringBuidler.Append("---");
                    m_scoreTextCards[i].Name.SetText(m_StringBuidler);
                    m_scoreTextCards[i].Score.SetText(m_StringBuidler);
                }
            }
        }

        /// <summary>
        /// Shows the signed-in player's local best for the current page as "(name-score)"; for a
        /// score of 1200 the text ends in "-1200)".
        /// </summary>
        private void UpdateMyScore()
        {
            string userName = User.GetSignedInGamerTag();
            int score = ExSingleton<ScoreData>.Instance.GetLocalHiScore(userName, GetScoreType(m_currentPage));

            m_StringBuidler.Remove(0, m_StringBuidler.Length);
            m_StringBuidler.Append('(');
            m_StringBuidler.Append(userName);
            m_StringBuidler.Append('-');
            StateUtil.AppendNum(m_StringBuidler, score);
            m_StringBuidler.Append(')');

            m_myScore.SetText(m_StringBuidler);
        }

        /// <summary>
        /// Asks the state machine, through ExMessenger, to switch to STATE_MAINMENU.
        /// </summary>
        private void GoToMainMenuScreen()
        {
            ExMessenger.Instance.Send<string>("MSG_SET_STATE", "STATE_MAINMENU");
        }

        /// <summary>
        /// SmoothStep eases in and out, so as t goes from 0 to 1 the board moves slowly at both
        /// ends.
        /// </summary>
        private void OnFly(Vector3 start, Vector3 end, float t)
        {
            m_BoardRoot.SetLocalTranslate(Vector3.SmoothStep(start, end, t));
        }

        private void OnRequestFly(Vector3 start, Vector3 end, float t)
        {
            m_optionsSelected.SetLocalTranslate(Vector3.SmoothStep(start, end, t));
        }

        /// <summary>
        /// Sets alpha t on every text child of m_TextRoot. Unless fading out, it then raises the
        /// row whose name matches the signed-in player to 2t, so 0.5 becomes 1.0.
        /// </summary>
        private void OnFadeText(float t)
        {
            Vector4 color;
            String userName = User.GetSignedInGamerTag();
            for (int i = 0; i < m_TextRoot.ChildCount; ++i)
            {
                ExTextNode node = m_TextRoot.GetChild(i) as ExTextNode;
                if (node != null)
                {
                    color = node.ColorScale;
                    color.W = t;
                    node.ColorScale = color;
                }
            }
            if (m_recordList != null && !this.m_fadeOut)
                for (int i = 0; i < m_recordList.Length; ++i)
                {
                    if (m_recordList[i].m_Name == userName)
                    {
                        color = m_scoreTextCards[i].Name.ColorScale;
                        // Rows past m_scoreSheetCount hold no current data and keep alpha t.
                        color.W = (i < m_scoreSheetCount) ? t * 2 : t;
                        m_scoreTextCards[i].Name.ColorScale = color;
                        color = m_scoreTextCards[i].Score.ColorScale;
                        color.W = (i < m_scoreSheetCount) ? t * 2 : t;
                        m_scoreTextCards[i].Score.ColorScale = color;
                    }
                }
        }

        /// <summary>
        /// Changes alpha only when m_fadeOut differs from shouldShow: fading in touches the arrow
        /// only if it should show, and fading out only if it should not. Example, page 0 to 1: the
        /// left arrow, at 0, is skipped by the fade out and rises to 0.5 with the fade in.
        /// </summary>
        private void OnFadeLeftArrow(float t)
        {
            // The left arrow is hidden on page 0 and while leaving (page MAX_PAGE).
            bool shouldShow = (m_currentPage != 0) && (m_currentPage != MAX_PAGE);
            if (m_fadeOut ^ shouldShow)
            {
                Vector4 color = m_leftArrowNode.ColorScale;
                color.W = t;
                m_leftArrowNode.ColorScale = color;

            }
        }

        /// <summary>
        /// Example, page 2 to 3: the right arrow should hide, so the fade out takes it from 0.5 to
        /// 0 and the fade in skips it.
        /// </summary>
        private void OnFadeRightArrow(float t)
        {
            // The right arrow is hidden on the last page, MAX_PAGE - 1, and while leaving.
            bool shouldShow = (m_currentPage != MAX_PAGE - 1) && (m_currentPage != MAX_PAGE);
            if (m_fadeOut ^ shouldShow)
            {
                Vector4 color = m_rightArrowNode.ColorScale;
                color.W = t;
                m_rightArrowNode.ColorScale = color;
            }
        }

    }
}
