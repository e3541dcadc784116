/*
 * Runs one play session as a state of an outer state machine. LoadContent builds the user,
 * background, HUD, both state machines and the item pools once. Enter then registers the message
 * handlers and starts the play-or-pause machine in PLAY and the level machine at the chapter
 * intro, and Leave undoes this work. The level machine moves from chapter intro to level play,
 * level result and chapter outro, driven by messages (intro end, level clear, outro end) and by
 * GoNextLevel. Gameplay messages update the user and HUD and drop items from dead enemies. The
 * static Pause and Resume freeze and restart the engine's function, task and traverser singletons.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;

namespace GarteRio
{
    class Game : ExFSM.IState
    {
        /// <summary>
        /// State keys for the level machine (the first four) and the play-or-pause machine (the
        /// last two), compared against GetState results.
        /// </summary>
        const String STATE_CHAPTER_INTRO = "STATE_CHAPTER_INTRO";
        const String STATE_LEVEL_PLAY = "STATE_LEVEL_PLAY";
        const String STATE_LEVEL_RESULT = "STATE_LEVEL_RESULT";
        const String STATE_CHAPTER_OUTRO = "STATE_CHAPTER_OUTRO";
        const String GAMESTATE_PLAY = "GAMESTATE_PLAY";
        const String GAMESTATE_PAUSE = "GAMESTATE_PAUSE";

        /// <summary>
        /// Trial limits used by CheckBuyGame: a trial game stops once the current level key reaches
        /// Level.MakeKey(0, 9).
        /// </summary>
        public const int MAX_CHAPTER_IN_TRIAL = 1;
        public const int MAX_LEVEL_IN_TRIAL = 9;

        /// <summary>
        /// Points per second of time left when a level is cleared; for example, 12.5 s left gives
        /// (int)(12.5 * 30) = 375 points.
        /// </summary>
        const float TIME_SCORE_SCALE = 30.0f;

        /// <summary>
        /// Shared config behind the static properties below. LoadConfig must run before any of them
        /// is read, or m_Content is still null and they throw.
        /// </summary>
        static GameContent m_Content;

        /// <summary>
        /// m_LevelFsm tracks chapter and level progress, and m_GameFsm only switches between play
        /// and pause on top of it.
        /// </summary>
        ExFSM m_LevelFsm;
        ExFSM m_GameFsm;
        ChapterIntro m_ChapterIntro;
        LevelResult m_LevelResult;
        ChapterOutro m_ChapterOutro;
        Level m_Level;
        User m_User;
        GameUI m_UI;
        Background m_BG;
        List<Item> m_listItem;
        Pause m_Pause;

        /// <summary>
        /// Handlers cached once by LoadActions, so that each Register and its matching UnRegister
        /// receive the same delegate object.
        /// </summary>
        Action<Action<List<int>>> m_OnReqUserScore;
        Action<int> m_OnScoreUpdate;
        Action<int> m_OnUserEvolved;
        Action<Item.Type, Item> m_OnItemEaten;
        Action m_OnLevelClear;
        Action m_OnPauseMenuExit;
        Action m_OnStartButtonDown;
        Action<int> m_OnChapterIntroEnd;
        Action<int> m_OnChapterOutroStart;
        Action<int> m_OnChapterOutroEnd;
        Action<Item> m_OnItemDie;
        Action<Enemy> m_OnEnemyDie;
        Action<bool> m_OnGameActiveChanged;

        /// <summary>
        /// One-shot screen fade-in, played when the chapter intro ends and stopped in Leave.
        /// </summary>
        ExInterval m_FadeInInv;
        bool m_Loaded;
        /// <summary>
        /// Whether the HUD is meant to be visible. LeavePause and mouse-mode Update restore the
        /// user's UI from it.
        /// </summary>
        bool showUI;

        /// <summary>
        /// Set by the static Pause and cleared by Resume; OnGameActiveChanged reads it so it does
        /// not pause twice.
        /// </summary>
        public static bool isGamePaused = false;

        public static void LoadConfig() { m_Content = ExSingleton<ExContent>.Instance.Load<GameContent>("Config\\Game"); }
        public static GameContent Content { get { return m_Content; } }

        public static int MAX_CHAPTER { get { return m_Content.MAX_CHAPTER; } }
        public static int MAX_LEVEL { get { return m_Content.MAX_LEVEL; } }
        public static float LEVEL_INTERVAL { get { return m_Content.LEVEL_INTERVAL; } }
        public static int PERFECT_SCORE { get { return m_Content.PERFECT_SCORE; } }

        public static bool IsGamePaused { get { return Game.isGamePaused; } }

        /// <summary>
        /// Reads the current level, which EnterLevelPlay assigns, so it needs a level to have
        /// started.
        /// </summary>
        public float TimeLeft { get { return m_Level.TIME_LEFT; } }
        public bool Loaded { get { return m_Loaded; } }

        public int PointPoolCount { get { return m_User.PointPoolCount; } }
        public int TrianglePoolCount { get { return m_User.TrianglePoolCount; } }

        /// <summary>
        /// Setup order matters. LoadActions must fill m_OnReqUserScore before it is registered
        /// below, or a null handler would be registered. LoadItems reads MAX_LEVEL, so LoadConfig
        /// must already have run. The score request stays registered from load until UnloadContent,
        /// unlike the per-session handlers in RegisterFuncs.
        /// </summary>
        public void LoadContent()
        {
            m_User = new User();
            m_BG = new Background(ExScene.Render);
            m_UI = new GameUI();

            CreateStates();
            CreateIntervals();
            m_User.LoadContent();
            LoadActions();
            LoadItems();

            ExSingleton<ExMessenger>.Instance.Register<Action<List<int>>>("MSG_REQ_USER_SCORE", m_OnReqUserScore);

            m_Loaded = true;
        }
        public void UnloadContent()
        {
            ExSingleton<ExMessenger>.Instance.UnRegister<Action<List<int>>>("MSG_REQ_USER_SCORE", m_OnReqUserScore);
            //Do not unload UI
        }
        /// <summary>
        /// Wraps ScreenFaderEffect.FadeIn with the argument 1.0f as an interval that can be played
        /// and stopped.
        /// </summary>
        private void CreateIntervals()
        {
            m_FadeInInv = new ExFuncInterval<float>(ExSingleton<ScreenFaderEffect>.Instance.FadeIn, 1.0f);
        }
        /// <summary>
        /// The game machine's states are this class's enter/update/leave method triples. The level
        /// machine mixes IState objects (intro, result, outro) with the LevelPlay methods.
        /// LevelResult receives this instance.
        /// </summary>
        private void CreateStates()
        {
            m_Pause = new Pause();
            m_ChapterIntro = new ChapterIntro();
            m_LevelResult = new LevelResult(this);
            m_ChapterOutro = new ChapterOutro();

            m_GameFsm = new ExFSM(false);
            m_GameFsm.AddState(GAMESTATE_PAUSE, EnterPause, UpdatePause, LeavePause);
            m_GameFsm.AddState(GAMESTATE_PLAY, EnterPlay, UpdatePlay, LeavePlay);
            m_LevelFsm = new ExFSM(true);
            m_LevelFsm.AddState(STATE_CHAPTER_INTRO, m_ChapterIntro);
            m_LevelFsm.AddState(STATE_LEVEL_PLAY, EnterLevelPlay, UpdateLevelPlay, LeaveLevelPlay);
            m_LevelFsm.AddState(STATE_LEVEL_RESULT, m_LevelResult);
            m_LevelFsm.AddState(STATE_CHAPTER_OUTRO, m_ChapterOutro);
        }
        /// <summary>
        /// Binds each message handler method to its field once, before RegisterFuncs or LoadContent
        /// pass these fields to the messenger.
        /// </summary>
        private void LoadActions()
        {
            //Action
            m_OnReqUserScore = OnReqUserScore;
            m_OnScoreUpdate = OnScoreUpdate;
            m_OnUserEvolved = OnUserEvolved;
            m_OnItemEaten = OnItemEaten;
            m_OnLevelClear = OnLevelClear;
            m_OnPauseMenuExit = OnPauseMenuExit;
            m_OnStartButtonDown = OnStartButtonDown;
            m_OnChapterIntroEnd = OnChapterIntroEnd;
            m_OnChapterOutroStart = OnChapterOutroStart;
            m_OnChapterOutroEnd = OnChapterOutroEnd;
            m_OnItemDie = OnItemDie;
            m_OnEnemyDie = OnEnemyDie;
            m_OnGameActiveChanged = OnGameActiveChanged;
        }
        /// <summary>
        /// Pre-fills the item pools that OnEnemyDie draws from: evolution and score items sized by
        /// the configured MAX_LEVEL, CP items by User.MAX_LEVEL, a single boss EP item, and bomb
        /// and life items by their own pool counts.
        /// </summary>
        private void LoadItems()
        {
            m_listItem = new List<Item>();
            ExSingleton<ItemPoolMan>.Instance.AddItem(Item.Type.EVOLUTION, MAX_LEVEL);
            ExSingleton<ItemPoolMan>.Instance.AddItem(Item.Type.SCORE, MAX_LEVEL);
            ExSingleton<ItemPoolMan>.Instance.AddItem(Item.Type.CP, User.MAX_LEVEL);
            ExSingleton<ItemPoolMan>.Instance.AddItem(Item.Type.BOSS_EP, 1);
            ExSingleton<ItemPoolMan>.Instance.AddItem(Item.Type.BOMB, BombItem.POOL_COUNT);
            ExSingleton<ItemPoolMan>.Instance.AddItem(Item.Type.LIFE, LifeItem.POOL_COUNT);
        }
        /// <summary>
        /// Handlers are registered before the level machine enters the chapter intro, whose end
        /// arrives as MSG_CHAPTER_INTRO_END. The shared cursor is removed from the pixel render
        /// layer during play, and Leave puts it back.
        /// </summary>
        public void Enter()
        {
            m_User.GameStart();
            m_BG.GameStart();
            ExSingleton<NextGenUtil>.Instance.BeginGlow();

            RegisterFuncs();
            ExSingleton<Camera>.Instance.GameStart();

            m_GameFsm.SetState(GAMESTATE_PLAY);
            m_LevelFsm.SetState(STATE_CHAPTER_INTRO);

            ExSingleton<LightingMan>.Instance.RegisterMessages();
            ExSingleton<GameVinette>.Instance.Hide(false);

            // The Parent check keeps the detach from running when the cursor is already detached.
            if (Main.cursor.Parent != null)
            {
                ExScene.RenderPx.DetachChild(Main.cursor);
            }
        }
        /// <summary>
        /// Tears the session down. The fade scale is forced back to 1.0f because the fade-in may
        /// have been stopped partway. Both machines are reset and the keys and handlers are
        /// removed, so the next Enter starts from a clean state.
        /// </summary>
        public void Leave()
        {
            ExSingleton<EffectMan>.Instance.Stop();

            m_FadeInInv.Stop();
            ExSingleton<ScreenFaderEffect>.Instance.SetFadeScale(1.0f);

            ClearAllItems();

            // Ends the current level and its tip. The first argument is the same true that
            // ClearAllItems passes to each item's EndTip.
            m_Level.End();
            m_Level.EndTip(true);
            ShowUI(false);

            ExSingleton<Camera>.Instance.GameEnd();

            m_LevelFsm.ResetState();
            m_GameFsm.ResetState();
            DisableKeys();
            UnRegisterFuncs();
            m_User.GameEnd();

            ExSingleton<SoundMan>.Instance.StopAllBGM();
            m_BG.GameEnd();
            ExSingleton<NextGenUtil>.Instance.EndGlow();

            ExSingleton<LightingMan>.Instance.UnregisterMessages();

            ExSingleton<GameVinette>.Instance.Hide(true);
            m_User.ShowUI(false);

            if (Main.cursor.Parent == null)
            {
                ExScene.RenderPx.AttachChild(Main.cursor);
            }
        }
        /// <summary>
        /// When showing, copies every current user value into the HUD, because these values may
        /// have changed while it was hidden.
        /// </summary>
        private void ShowUI(bool show)
        {
            showUI = show;
            m_UI.Show(show);
            if (show)
            {
                m_UI.SetLife(m_User.Life);
                m_UI.SetTrino();
                m_UI.SetScore(m_User.GetScore());
                m_UI.SetEP(m_User.EPCurrent, m_User.EPMax);
                m_UI.SetBomb(m_User.Bomb);
                m_UI.SetShadow(m_User.Shadow);
            }
        }
        /// <summary>
        /// In mouse mode, keeps the user's UI in step with showUI each frame. Mouse clicks are
        /// turned into the same messages the gamepad sends: a left click becomes the A press and a
        /// right click becomes the right trigger. Clicks are only forwarded while the game machine
        /// is in PLAY, so they do not reach gameplay during pause.
        /// </summary>
        public void Update(GameTime time)
        {
            //Always to show cursor when in mouse mode.
            if (ExSingleton<DataMan>.Instance.ControlConfig == DataMan.ControlOption.Mouse)
            {
                m_User.ShowUI(showUI);
            }

            //For mouse control
            if (DataMan.ControlOption.Mouse == ExSingleton<DataMan>.Instance.ControlConfig)
            {
                if (m_GameFsm.GetState() == GAMESTATE_PLAY)
                {
                    if (Main.IsMouseLeftClicked())
                    {
                        ExSingleton<ExMessenger>.Instance.Send("PAD_INPUT_One_Down_False_False_A");
                    }
                    else if (Main.IsMouseRightClicked())
                    {
                        ExSingleton<ExMessenger>.Instance.Send("PAD_INPUT_One_Down_False_False_RightTrigger");
                    }
                }
            }
        }
        /// <summary>
        /// Confines the cursor to the game window through the Steam wrapper for the session. Every
        /// messenger registration here has a matching removal in UnRegisterFuncs, with the same key
        /// and delegate.
        /// </summary>
        private void RegisterFuncs()
        {
            SteamWrapper.TrinoSteamWrapper.clipCursor(Program.getWindowHandle());
            ExSingleton<ExMessenger>.Instance.Register<int>("MSG_SCORE_UPDATE", m_OnScoreUpdate);
            ExSingleton<ExMessenger>.Instance.Register<int>("MSG_USER_EVOLVED", m_OnUserEvolved);
            ExSingleton<ExMessenger>.Instance.Register<Item.Type, Item>("MSG_ITEM_EATEN", m_OnItemEaten);
            ExSingleton<ExMessenger>.Instance.Register("MSG_LEVEL_CLEAR", m_OnLevelClear);
            ExSingleton<ExMessenger>.Instance.Register("MSG_PAUSEMENU_EXIT", m_OnPauseMenuExit);
            ExSingleton<ExMessenger>.Instance.Register<int>("MSG_CHAPTER_INTRO_END", m_OnChapterIntroEnd);
            ExSingleton<ExMessenger>.Instance.Register<int>("MSG_CHAPTER_OUTRO_START", m_OnChapterOutroStart);
            ExSingleton<ExMessenger>.Instance.Register<int>("MSG_CHAPTER_OUTRO_END", m_OnChapterOutroEnd);
            ExSingleton<ExMessenger>.Instance.Register<Item>("MSG_ITEM_DIE", m_OnItemDie);
            ExSingleton<ExMessenger>.Instance.Register<Enemy>("MSG_ENEMY_DIE", m_OnEnemyDie);
            ExSingleton<ExMessenger>.Instance.Register<bool>("MSG_GAME_ACTIVE_CHANGE", m_OnGameActiveChanged);
        }
        private void UnRegisterFuncs()
        {
            SteamWrapper.TrinoSteamWrapper.freeCursor();
            ExSingleton<ExMessenger>.Instance.UnRegister<int>("MSG_SCORE_UPDATE", m_OnScoreUpdate);
            ExSingleton<ExMessenger>.Instance.UnRegister<int>("MSG_USER_EVOLVED", m_OnUserEvolved);
            ExSingleton<ExMessenger>.Instance.UnRegister<Item.Type, Item>("MSG_ITEM_EATEN", m_OnItemEaten);
            ExSingleton<ExMessenger>.Instance.UnRegister("MSG_LEVEL_CLEAR", m_OnLevelClear);
            ExSingleton<ExMessenger>.Instance.UnRegister("MSG_PAUSEMENU_EXIT", m_OnPauseMenuExit);
            ExSingleton<ExMessenger>.Instance.UnRegister<int>("MSG_CHAPTER_INTRO_END", m_OnChapterIntroEnd);
            ExSingleton<ExMessenger>.Instance.UnRegister<int>("MSG_CHAPTER_OUTRO_START", m_OnChapterOutroStart);
            ExSingleton<ExMessenger>.Instance.UnRegister<int>("MSG_CHAPTER_OUTRO_END", m_OnChapterOutroEnd);
            ExSingleton<ExMessenger>.Instance.UnRegister<Item>("MSG_ITEM_DIE", m_OnItemDie);
            ExSingleton<ExMessenger>.Instance.UnRegister<Enemy>("MSG_ENEMY_DIE", m_OnEnemyDie);
            ExSingleton<ExMessenger>.Instance.UnRegister<bool>("MSG_GAME_ACTIVE_CHANGE", m_OnGameActiveChanged);
        }
        /// <summary>
        /// Start and Back both open the pause menu. The keys are enabled when a chapter intro ends
        /// and when pause is left. They are disabled at outro start, on entering pause and in
        /// Leave.
        /// </summary>
        private void EnableKeys()
        {
            ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.Start, ExInput.HandlerType.Down, m_OnStartButtonDown);
            ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.Back, ExInput.HandlerType.Down, m_OnStartButtonDown);
        }
        private void DisableKeys()
        {
            ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.Start, ExInput.HandlerType.Down, m_OnStartButtonDown);
            ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.Back, ExInput.HandlerType.Down, m_OnStartButtonDown);
        }
        #region MESSAGE_FUNCTION
        /// <summary>
        /// Pauses when the game loses activity during level play or the result screen. It does
        /// nothing if the game is already paused or in an intro or outro.
        /// </summary>
        private void OnGameActiveChanged(bool active)
        {
            if (!active && !Game.isGamePaused)
            {
                if (m_LevelFsm.GetState() == STATE_LEVEL_PLAY || m_LevelFsm.GetState() == STATE_LEVEL_RESULT)
                {
                    m_GameFsm.SetState(GAMESTATE_PAUSE);
                }
            }
        }
        private void OnStartButtonDown()
        {
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
            m_GameFsm.SetState(GAMESTATE_PAUSE);
        }
        /// <summary>
        /// Ends each tracked item and its tip, then forgets them all. Used on every level start and
        /// on Leave.
        /// </summary>
        private void ClearAllItems()
        {
            for (int i = 0; i != m_listItem.Count; ++i)
            {
                m_listItem[i].End();
                m_listItem[i].EndTip(true);
            }
            m_listItem.Clear();
        }
        /// <summary>
        /// Starts the first level of the chapter, then turns on the pause keys and the HUD and
        /// fades the screen in.
        /// </summary>
        private void OnChapterIntroEnd(int nChapter)
        {
            m_LevelFsm.SetState(STATE_LEVEL_PLAY);
            EnableKeys();
            ShowUI(true);
            m_FadeInInv.Play();
        }
        private void OnChapterOutroStart(int nChapter)
        {
            DisableKeys();
            ShowUI(false);
        }
        /// <summary>
        /// Chapters are zero-based. With MAX_CHAPTER of 3, ending chapter 2 sends the win state;
        /// any earlier chapter returns to the intro for the next one.
        /// </summary>
        private void OnChapterOutroEnd(int nChapter)
        {
            if (nChapter == MAX_CHAPTER - 1)
            {
                ExSingleton<ExMessenger>.Instance.Send<string>("MSG_SET_STATE", "STATE_WIN");
                return;
            }
            m_LevelFsm.SetState(STATE_CHAPTER_INTRO);
        }
        private void OnItemDie(Item item)
        {
            m_listItem.Remove(item);
        }
        /// <summary>
        /// Drops the enemy's item, if it has one. An evolution item carries EP equal to the enemy's
        /// score. A score item carries the enemy's score, but none is dropped once time is over.
        /// Other types are dropped without setup.
        /// </summary>
        private void OnEnemyDie(Enemy enemy)
        {
            if (enemy.ItemType == Item.Type.NONE) return;

            Item item = ExSingleton<ItemPoolMan>.Instance.GetItem(enemy.ItemType);
            if (Item.Type.EVOLUTION == enemy.ItemType)
            {
                ((item as EvolutionItem)).SetEP(enemy.GetScore());
            }
            else if (Item.Type.SCORE == enemy.ItemType)
            {
                if (ExSingleton<LevelMan>.Instance.IsTimeOver) return;

                ((item as ScoreItem)).SetScore(enemy.GetScore());
            }
            // Tracks the item so ClearAllItems can end it. OnItemDie removes it when MSG_ITEM_DIE
            // arrives.
            item.Begin(enemy.GetPos());
            m_listItem.Add(item);
        }
        #endregion MESSAGE_FUNCTION
        #region LEVEL_STATE
        /// <summary>
        /// Clears the previous level's items and score stats, then fetches the next level. The
        /// trial check runs before Begin, so a blocked level is never started and control passes to
        /// the buy screen. Begin runs before User.LevelStart, which takes the level's MAX_EP.
        /// </summary>
        private void EnterLevelPlay()
        {
            ExSingleton<Camera>.Instance.Reset();
            ClearAllItems();
            ExSingleton<ScoreData>.Instance.ResetScoreStat();

            m_Level = ExSingleton<LevelMan>.Instance.GetNextLevel();
            if (CheckBuyGame())
                return;

            m_Level.Begin(m_User);

            m_User.LevelStart(m_Level.MAX_EP);
            m_UI.SetChapterLevel();
            m_UI.SetTrino();
            m_UI.SetEP(m_User.EPCurrent, m_User.EPMax);
        }
        /// <summary>
        /// Refreshes the HUD from the level and user every frame while a level is played.
        /// </summary>
        private void UpdateLevelPlay(GameTime time) { UpdateGameInfo(); }
        /// <summary>
        /// Saves data each time a level is left.
        /// </summary>
        private void LeaveLevelPlay()
        {
            m_User.LevelEnd();
            m_Level.End();
            ExSingleton<DataMan>.Instance.SaveData();
        }
        #endregion LEVEL_STATE
        /// <summary>
        /// Returns true and switches to the buy screen when a trial game's current level key is at
        /// or past the key for chapter MAX_CHAPTER_IN_TRIAL - 1 and level MAX_LEVEL_IN_TRIAL. The
        /// caller must then stop setting up the level.
        /// </summary>
        private bool CheckBuyGame()
        {
            if (Main.IsTrialMode && ExSingleton<LevelMan>.Instance.CurrentLevelKey >= Level.MakeKey(MAX_CHAPTER_IN_TRIAL - 1, MAX_LEVEL_IN_TRIAL))
            {
                ExSingleton<ExMessenger>.Instance.Send<string>("MSG_SET_STATE", "STATE_BUYTHISGAME");
                return true;
            }
            return false;
        }

        #region GAME_STATE

        /// <summary>
        /// Play has no work of its own; it only marks that the pause menu is not active.
        /// </summary>
        private void EnterPlay() { }
        private void UpdatePlay(GameTime time) { }
        private void LeavePlay() { }

        private void PauseSound()
        {
            m_User.PauseSound();
            ExSingleton<SoundMan>.Instance.PauseAllBGM();
        }
        private void ResumeSound()
        {
            m_User.ResumeSound();
            ExSingleton<SoundMan>.Instance.ResumeAllBGM();
        }
        /// <summary>
        /// Pauses sound, then disables the pause keys, user input and, on the result screen, its
        /// input, before the pause menu takes over. OnStartButtonDown sets this same state, so the
        /// disabled keys cannot call it again while paused.
        /// </summary>
        private void EnterPause()
        {
            PauseSound();
            DisableKeys();
            m_User.EnableInput(false);
            if (m_LevelFsm.GetState() == STATE_LEVEL_RESULT)
            {
                m_LevelResult.EnableInput(false);
            }
            m_Pause.Enter();
            m_User.ShowUI(false);
        }
        /// <summary>
        /// Undoes EnterPause in reverse: closes the menu, resumes sound, keys and input, and
        /// restores the user's UI from showUI.
        /// </summary>
        private void LeavePause()
        {
            m_Pause.Leave();
            ResumeSound();
            EnableKeys();
            m_User.EnableInput(true);
            if (m_LevelFsm.GetState() == STATE_LEVEL_RESULT)
            {
                m_LevelResult.EnableInput(true);
            }
            m_User.ShowUI(showUI);
        }
        private void UpdatePause(GameTime time)
        {
            m_Pause.Update(time);
        }
        #endregion GAME_STATE
        #region CALLER_FUNC
        /// <summary>
        /// Levels are zero-based. With MAX_LEVEL of 10, leaving level 9 goes to the chapter outro.
        /// Any other level re-enters LEVEL_PLAY, where EnterLevelPlay fetches the next level.
        /// </summary>
        public void GoNextLevel()
        {
            if (m_Level.LEVEL == MAX_LEVEL - 1)
            {
                m_LevelFsm.SetState(STATE_CHAPTER_OUTRO);
                return;
            }
            m_LevelFsm.SetState(STATE_LEVEL_PLAY);
        }
        #endregion CALLER_FUNC
        /// <summary>
        /// Maps pixels to the -1..1 range, with Y flipped. For example, with a width of 1280, x 0
        /// gives -1, x 640 gives 0 and x 1280 gives 1; y 0 gives +1 and the bottom edge gives -1.
        /// </summary>
        private Vector3 screenToViewTransform(Vector2 viewPos)
        {
            return new Vector3((viewPos.X / Config.WINDOW_WIDTH) * 2.0f - 1.0f, -(viewPos.Y / Config.WINDOW_HEIGHT) * 2.0f + 1.0f, 0.0f);
        }
        public void UpdateGameInfo()
        {
            m_UI.SetTimeLeft(m_Level.TIME_LEFT);
            m_UI.SetTriangle(m_User.Level, m_User.TriangleCount);
            m_UI.SetLife(m_User.Life);
            m_UI.SetBomb(m_User.Bomb);
            m_UI.SetShadow(m_User.Shadow);
        }
        #region MESSAGE_RECEIVER
        private void OnPauseMenuExit()
        {
            m_GameFsm.SetState(GAMESTATE_PLAY);
        }
        /// <summary>
        /// Adds to the user's score and shows the new total. The level-clear time bonus also
        /// arrives here through MSG_SCORE_UPDATE.
        /// </summary>
        private void OnScoreUpdate(int score)
        {
            m_User.AddScore(score);
            m_UI.SetScore(m_User.GetScore());
        }
        /// <summary>
        /// Refreshes the EP gauge and plays the evolution effect with the maximum the message
        /// carries.
        /// </summary>
        private void OnUserEvolved(int pointMax)
        {
            m_UI.SetEP(m_User.EPCurrent, m_User.EPMax);

            EvolutionEffect evolutionEffect = (ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.EVOLUTION)) as EvolutionEffect;
            evolutionEffect.Play(pointMax);
        }
        /// <summary>
        /// Answers the request by calling the sender's callback with the user's score list.
        /// </summary>
        private void OnReqUserScore(Action<List<int>> action)
        {
            action(m_User.ScoreList);
        }
        /// <summary>
        /// The user applies the item first, so the HUD reads the updated values. Only EVOLUTION,
        /// LIFE and BOMB change a HUD value here.
        /// </summary>
        private void OnItemEaten(Item.Type type, Item item)
        {
            m_User.OnItemEaten(type, item);

            switch (type)
            {
                case Item.Type.EVOLUTION:
                    m_UI.SetEP(m_User.EPCurrent, m_User.EPMax);
                    break;

                case Item.Type.LIFE:
                    m_UI.SetLife(m_User.Life);
                    break;

                case Item.Type.BOMB:
                    m_UI.SetBomb(m_User.Bomb);
                    break;

                case Item.Type.SCORE:
                    break;

                default:
                    break;
            }
        }
        /// <summary>
        /// Converts the time left into bonus points, for example 20.4 s gives 612 points. The bonus
        /// is sent through MSG_SCORE_UPDATE so it reaches the user and HUD like any other score,
        /// and it is also recorded as a time stat. Then the clear effect plays and the level
        /// machine moves to the result screen.
        /// </summary>
        private void OnLevelClear()
        {
            ExSingleton<ExMessenger>.Instance.Send<int>("MSG_SCORE_UPDATE", (int)(m_Level.TIME_LEFT * TIME_SCORE_SCALE));
            ExSingleton<ScoreData>.Instance.AddScoreStat(ScoreData.Source.Time, (int)(m_Level.TIME_LEFT * TIME_SCORE_SCALE));
            LevelClearEffect levelClearEffect = (ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.LEVEL_CLEAR)) as LevelClearEffect;
            levelClearEffect.Play();
            m_LevelFsm.SetState(STATE_LEVEL_RESULT);
        }
        /// <summary>
        /// Sets the flag and pauses the engine's function, task and traverser singletons; Resume
        /// clears the flag and restarts them in the same order.
        /// </summary>
        public static void Pause()
        {
            isGamePaused = true;
            ExSingleton<ExFunction>.Instance.Pause();
            ExSingleton<ExTask>.Instance.Pause();
            ExSingleton<ExTraverser>.Instance.Pause();
        }
        public static void Resume()
        {
            isGamePaused = false;
            ExSingleton<ExFunction>.Instance.Resume();
            ExSingleton<ExTask>.Instance.Resume();
            ExSingleton<ExTraverser>.Instance.Resume();
        }
        #endregion MESSAGE_RECEIVER

        #region DEBUG_ONLY
        /// <summary>
        /// Evolves the user one step unless the user is already at User.MAX_LEVEL.
        /// </summary>
        public void HotEvolve()
        {
            if ((m_User.Level == User.MAX_LEVEL)) return;
            m_User.Evolve();
        }
        #endregion DEBUG_ONLY
    }
}
