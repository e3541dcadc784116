/*
 * Runs the main menu's level-select screen: three chapter map slices of sixteen levels each,
 * stacked and moved between fixed location markers, with fading arrows that point to the chapters
 * above and below. Enter resets the slices to the first marker, locks uncleared levels, picks the
 * last played chapter and plays a sequence that flies the slices into place and only then
 * registers gamepad input. Stick, D-pad and mouse clicks all feed the same handlers. Up and down
 * change chapter and fly all three slices together, left and right move the selection in every
 * slice at once, A starts an unlocked level and B returns to the main state. Leave flies
 * everything to the last marker, fades the arrows out and hides the slices once the flight ends.
 * In trial mode, progress and unlocking are clamped to chapter 0, level 5.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;

namespace GarteRio
{
    /// <summary>
    /// One state of the main menu's state machine; it shares the MainMenu's slice root, atlas and
    /// location markers, and relies on Enter and Leave being called in pairs.
    /// </summary>
    class LevelSelect : ExFSM.IState
    {
        #region Constant
        /// <summary>
        /// Sizes of the menu grid; loops, the slice array and the chapter clamping in navigation
        /// all assume these counts.
        /// </summary>
        private const int MAX_CHAPTER = 3;
        private const int MAX_LEVEL_PER_CHAPTER = 16;
        /// <summary>
        /// Trial mode limit expressed as a chapter and level index; progress beyond it is clamped
        /// to chapter 0, level 5.
        /// </summary>
        private const int MAX_TRIAL_CHAPTER = 0;
        private const int MAX_TRIAL_LEVEL = 5;
        private const float ARROW_FADE_TIME = 0.5f;
        /// <summary>
        /// Menu item names for the sixteen levels; an item's position in this array is its level
        /// number, which Array.IndexOf relies on to turn the selected item back into lastLevel.
        /// </summary>
        private static readonly string[] LEVELSELECT_LEVEL = { "0", "1", "2", "3",
                                                               "4", "5", "6", "7", 
                                                               "8", "9", "10", "11",
                                                               "12", "13", "14", "15" };
        #endregion

        /// <summary>
        /// Set once A accepts an unlocked level, so later stick or D-pad input is ignored while the
        /// menu fades out; Enter clears it.
        /// </summary>
        bool onAButton = false;
        #region Variable
        private MainMenu mainMenu;
        /// <summary>
        /// Chapter and level of the current selection; they start from saved progress and then
        /// track navigation, and A builds the level key from them.
        /// </summary>
        private int lastChapter;
        private int lastLevel;

        /// <summary>
        /// Remaining cool-down before the next navigation step; Update counts it down and
        /// HandleLeftThumbstick sets it to 400 ms after each accepted move.
        /// </summary>
        private TimeSpan m_TimeDelay;
        private ExAtlasCardNode upArrowNode;
        private ExAtlasCardNode downArrowNode;
        #endregion
        #region Menu Slice
        private MenuSlice[] menuSlice;
        private MenuSlice activeMenuSlice;
        #endregion
        #region Action
        /// <summary>
        /// Delegates are created once and stored so Register and UnRegister, the message hub and
        /// the intervals all receive the same instances.
        /// </summary>
        private Action<Vector2> m_HandleLeftThumbstick;
        private Action m_OnLeftDpad;
        private Action m_OnRightDpad;
        private Action m_OnUpDpad;
        private Action m_OnDownDpad;
        private Action m_OnAButton;
        private Action m_OnBButton;
        private Action<Vector3, Vector3, float> m_OnMenuSliceFly;
        private Action<Vector3, Vector3, float> m_OnChapter1Fly;
        private Action<Vector3, Vector3, float> m_OnChapter2Fly;
        private Action<Vector3, Vector3, float> m_OnChapter3Fly;
        private Action<bool> m_OnTrialModeChanged;
        private Action<float> m_OnFadeUpArrow;
        private Action<float> m_OnFadeDownArrow;
        #endregion
        #region Interval
        /// <summary>
        /// The enter and leave sequences both contain the same parallel fly interval, so playing
        /// one reuses the three chapter intervals configured last.
        /// </summary>
        private ExSequence m_MenuSliceEnterInv;
        private ExSequence m_MenuSliceLeaveInv;
        private ExParallel m_FlyChaptersInv;
        private ExGenInterval<Vector3> m_FlyChapter1Inv;
        private ExGenInterval<Vector3> m_FlyChapter2Inv;
        private ExGenInterval<Vector3> m_FlyChapter3Inv;
        private ExLerpSingle m_FadeUpArrowInv;
        private ExLerpSingle m_FadeDownArrowInv;  
        #endregion

        /// <summary>
        /// When true, the next mouse click is consumed without action; Enter sets it and Update
        /// clears it on the first click.
        /// </summary>
        bool pass = true;

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the class
        /// </summary>
        public LevelSelect(MainMenu mainMenu)
        {
            // Order matters: the progress must be known before the scene is built, and the slices
            // and delegates must exist before LoadInterval wraps the delegates in intervals.
            this.mainMenu = mainMenu;

            // Set the current chapter and level
            UpdateLastChapterLevel();

            // Build the scene
            BuildScene();

            // Load menu slice
            LoadMenuSlice();

            // Bind action and interval
            LoadAction();
            LoadInterval();
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Build the arrow scene.
        /// </summary>
        private void BuildScene()
        {
            // Both arrows come from the shared menu atlas, hang under the slice root and are
            // rotated -90 degrees about Z; depth testing and writing are off so they draw over the
            // slices.
            ExTextureAtlas atlas = ExSingleton<ExContent>.Instance.Load<ExTextureAtlas>("Images\\UI\\gameMenus\\gameMenusAtlas");
            upArrowNode = new ExAtlasCardNode(atlas);
            upArrowNode.SelectTexture("arrowLeft");
            upArrowNode.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            upArrowNode.SetRenderState(ExRenderState.DepthBufferEnable, false);
            upArrowNode.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
            upArrowNode.SetLocalTranslateX(4);
            upArrowNode.SetLocalRotate(new Vector3(0, 0, -90));
            // Alpha starts at zero; RefreshArrow fades it from whatever the current alpha is.
            upArrowNode.ColorScale = new Vector4(1, 1, 1, 0);
            mainMenu.MenuSliceRoot.AttachChild(upArrowNode);

            downArrowNode = new ExAtlasCardNode(atlas);
            downArrowNode.SelectTexture("arrowRight");
            downArrowNode.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            downArrowNode.SetRenderState(ExRenderState.DepthBufferEnable, false);
            downArrowNode.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
            downArrowNode.SetLocalTranslateX(4.2f);
            downArrowNode.SetLocalTranslateY(-8);
            downArrowNode.SetLocalRotate(new Vector3(0, 0, -90));
            downArrowNode.ColorScale = new Vector4(1, 1, 1, 0);
            mainMenu.MenuSliceRoot.AttachChild(downArrowNode);

            // The arrows stay hidden until Enter calls RefreshArrow(false).
            HideArrow(true);
        }

        /// <summary>
        /// Update the last chapter and level from the current saved progress
        /// </summary>
        private void UpdateLastChapterLevel()
        {
            // Reads the cleared level key for the signed-in gamer and splits it into chapter and
            // level indices.
            int key = ExSingleton<DataMan>.Instance.GetLevelKeyCleared(User.GetSignedInGamerTag());
            lastChapter = Level.GetChapter(key);
            lastLevel = Level.GetLevel(key);

            // Trial clamp example: a cleared key of chapter 1, level 3 becomes chapter 0, level 5;
            // chapter 0, level 9 becomes chapter 0, level 5; chapter 0, level 2 is kept.
            if (Main.IsTrialMode)
            {
                // if the trial mode, adjust the data to consider the trial mode
                if (lastChapter > MAX_TRIAL_CHAPTER)
                {
                    lastChapter = MAX_TRIAL_CHAPTER;
                    lastLevel = MAX_TRIAL_LEVEL;
                }
                else if (lastChapter == MAX_TRIAL_CHAPTER && lastLevel > MAX_TRIAL_LEVEL)
                {
                    lastLevel = MAX_TRIAL_LEVEL;
                }
            }
        }

        /// <summary>
        /// Load each menu-slice of each chapter.
        /// </summary>
        private void LoadMenuSlice()
        {
            // One slice per chapter, indexed by chapter number, all parented to the main menu's
            // slice root.
            menuSlice = new MenuSlice[MAX_CHAPTER];
            menuSlice[0] = CreateLevelSelectSlice(mainMenu.MenuSliceRoot, "Images\\UI\\MainMenu\\map_chapter_1");
            menuSlice[1] = CreateLevelSelectSlice(mainMenu.MenuSliceRoot, "Images\\UI\\MainMenu\\map_chapter_2");
            menuSlice[2] = CreateLevelSelectSlice(mainMenu.MenuSliceRoot, "Images\\UI\\MainMenu\\map_chapter_3");

            // Slices start hidden; Enter shows them and the leave sequence hides them again after
            // flying out.
            menuSlice[0].Hide();
            menuSlice[1].Hide();
            menuSlice[2].Hide();
        }

        /// <summary>
        /// Bind action
        /// </summary>
        private void LoadAction()
        {
            // Method groups are turned into delegate fields here so every later call uses these
            // exact instances.
            m_HandleLeftThumbstick = HandleLeftThumbstick;
            m_OnLeftDpad = OnLeftDpad;
            m_OnRightDpad = OnRightDpad;
            m_OnUpDpad = OnUpDpad;
            m_OnDownDpad = OnDownDpad;
            m_OnAButton = OnAButton;
            m_OnBButton = OnBButton;
            m_OnMenuSliceFly = OnMenuSliceFly;
            m_OnChapter1Fly = OnChapter1Fly;
            m_OnChapter2Fly = OnChapter2Fly;
            m_OnChapter3Fly = OnChapter3Fly;
            m_OnTrialModeChanged = OnTrialModeChanged;
            m_OnFadeUpArrow = OnFadeArrowUp;
            m_OnFadeDownArrow = OnFadeArrowDown;
        }

        /// <summary>
        /// Bind interval
        /// </summary>
        private void LoadInterval()
        {
            // create chapter1 interval
            m_FlyChapter1Inv = new ExGenInterval<Vector3>(
                                    m_OnChapter1Fly,
                                    1f,
                                    Vector3.Zero,
                                    Vector3.Zero);

            //create chapter2 interval
            m_FlyChapter2Inv = new ExGenInterval<Vector3>(
                                    m_OnChapter2Fly,
                                    1f,
                                    Vector3.Zero,
                                    Vector3.Zero);

            //create chapter3 interval
            m_FlyChapter3Inv = new ExGenInterval<Vector3>(
                                    m_OnChapter3Fly,
                                    1f,
                                    Vector3.Zero,
                                    Vector3.Zero);

            //create chapters slice fly interval
            m_FlyChaptersInv = new ExParallel(   m_FlyChapter1Inv,
                                                 m_FlyChapter2Inv,
                                                 m_FlyChapter3Inv);

            // Leave order: input off first, arrows fade toward zero, slices fly out, then the
            // arrows and slices are hidden only after the flight has finished.
            m_MenuSliceLeaveInv = new ExSequence(new ExFuncInterval<bool>(EnableKey, false),
                                                 new ExFuncInterval<bool>(RefreshArrow, true),
                                                 m_FlyChaptersInv,
                                                 new ExFuncInterval<bool>(HideArrow, true),
                                                 new ExFuncInterval(HideMenuSlice));

            // Keys are enabled only after the fly-in ends, so no navigation can start a second
            // flight while the first one runs.
            m_MenuSliceEnterInv = new ExSequence(m_FlyChaptersInv,
                                                 new ExFuncInterval<bool>(EnableKey, true));


            // create arrow fade interval
            m_FadeDownArrowInv = new ExLerpSingle(m_OnFadeDownArrow, ARROW_FADE_TIME, 0f, 0f);
            // Both fades last ARROW_FADE_TIME; their Start and End are set in RefreshArrow before
            // each play.
            m_FadeUpArrowInv = new ExLerpSingle(m_OnFadeUpArrow, ARROW_FADE_TIME, 0f, 0f);
        }
        #endregion

        #region Fly
        /// <summary>
        /// Eases the active slice from start to end with Vector3.SmoothStep; time 0.5 gives the
        /// midpoint, and values near 0 or 1 move slowly.
        /// </summary>
        private void OnMenuSliceFly(Vector3 start, Vector3 end, float time)
        {
            Vector3 current = Vector3.SmoothStep(start, end, time);
            activeMenuSlice.TranslateRoot.SetLocalTranslate(current);
        }

        /// <summary>
        /// Fly callbacks for the three chapter intervals; each one eases its own slice's translate
        /// root, so the three move independently while the parallel interval runs them together.
        /// </summary>
        private void OnChapter1Fly(Vector3 start, Vector3 end, float time)
        {
            Vector3 current = Vector3.SmoothStep(start, end, time);
            menuSlice[0].TranslateRoot.SetLocalTranslate(current);
        }

        private void OnChapter2Fly(Vector3 start, Vector3 end, float time)
        {
            Vector3 current = Vector3.SmoothStep(start, end, time);
            menuSlice[1].TranslateRoot.SetLocalTranslate(current);
        }

        private void OnChapter3Fly(Vector3 start, Vector3 end, float time)
        {
            Vector3 current = Vector3.SmoothStep(start, end, time);
            menuSlice[2].TranslateRoot.SetLocalTranslate(current);
        }
        #endregion

        /// <summary>
        /// Hides all slices; it is the last step of the leave sequence.
        /// </summary>
        private void HideMenuSlice()
        {
            menuSlice[0].Hide();
            menuSlice[1].Hide();
            menuSlice[2].Hide();
        }

        #region Menu Slice
        /// <summary>
        /// Select which MenuSlice and chapter to play
        /// </summary>
        /// <param name="chapter">Chapter to be played</param>
        private void SelectMenuSlice(int chapter)
        {
            // Makes the given chapter's slice the one that stick input reads from, and points
            // every slice's selection at lastLevel so the three stay aligned.
            activeMenuSlice = menuSlice[chapter];
            menuSlice[0].SelectMenuItem(LEVELSELECT_LEVEL[lastLevel], false);
            menuSlice[1].SelectMenuItem(LEVELSELECT_LEVEL[lastLevel], false);
            menuSlice[2].SelectMenuItem(LEVELSELECT_LEVEL[lastLevel], false);

            // Set the starting point for each fly interval
            m_FlyChapter1Inv.Start = menuSlice[0].TranslateRoot.GetLocalTranslate();
            // Each flight starts from where the slice is now, so a flight that was cut short
            // continues from its current position.
            m_FlyChapter2Inv.Start = menuSlice[1].TranslateRoot.GetLocalTranslate();
            m_FlyChapter3Inv.Start = menuSlice[2].TranslateRoot.GetLocalTranslate();

            // Select which chapter to play
            int actualChapter = Level.GetChapter(ExSingleton<DataMan>.Instance.GetLevelKeyCleared(User.GetSignedInGamerTag()));
            // Recomputes the unlocked chapter from saved progress, not from lastChapter, so
            // browsing to a chapter past it shows the question character.
            if (Main.IsTrialMode && actualChapter > MAX_TRIAL_CHAPTER)
            {
                actualChapter = MAX_TRIAL_CHAPTER;    
            }

            // The chosen chapter always lands on marker 2 and its neighbours sit one marker apart.
            // Example: chapter 1 sends slice 0 to marker 1, slice 1 to marker 2 and slice 2 to
            // marker 3. Any other chapter value changes neither the character nor the flight
            // targets.
            switch (chapter)
            {
                // For chapter 0 the slices fill markers 2, 3 and 4, so nothing sits above the
                // active slice.
                case 0:
                    if (chapter <= actualChapter)
                    {
                        mainMenu.SetCurrentCharacter("TRINO_CHAPTER_1");
                    }
                    else
                    {
                        mainMenu.SetCurrentCharacter("TRINO_QUESTION");
                    }
                    // Set the space between each chapter
                    m_FlyChapter1Inv.End = MainMenu.LOCATION_MARKER[2].Translate;
                    m_FlyChapter2Inv.End = MainMenu.LOCATION_MARKER[3].Translate;
                    m_FlyChapter3Inv.End = MainMenu.LOCATION_MARKER[4].Translate;
                    break;
                case 1:
                    if (chapter <= actualChapter)
                    {
                        mainMenu.SetCurrentCharacter("TRINO_CHAPTER_2");
                    }
                    else
                    {
                        mainMenu.SetCurrentCharacter("TRINO_QUESTION");
                    }
                    // Chapter 1 is centred on marker 2 with chapter 0 above on marker 1 and
                    // chapter 2 below on marker 3.
                    m_FlyChapter1Inv.End = MainMenu.LOCATION_MARKER[1].Translate;
                    m_FlyChapter2Inv.End = MainMenu.LOCATION_MARKER[2].Translate;
                    m_FlyChapter3Inv.End = MainMenu.LOCATION_MARKER[3].Translate;
                    break;
                case 2:
                    if (chapter <= actualChapter)
                    {
                        mainMenu.SetCurrentCharacter("TRINO_CHAPTER_3");
                    }
                    else
                    {
                        mainMenu.SetCurrentCharacter("TRINO_QUESTION");
                    }
                    // Chapter 2 is centred on marker 2, pushing chapters 0 and 1 up to markers 0
                    // and 1.
                    m_FlyChapter1Inv.End = MainMenu.LOCATION_MARKER[0].Translate;
                    m_FlyChapter2Inv.End = MainMenu.LOCATION_MARKER[1].Translate;
                    m_FlyChapter3Inv.End = MainMenu.LOCATION_MARKER[2].Translate;
                    break;
            }
        }

        /// <summary>
        /// Enable / disable key input
        /// </summary>
        /// <param name="enable">True to enable false to disable</param>
        private void EnableKey(bool enable)
        {
            // Registers or removes the same seven handlers for the signed-in user's pad. The left
            // stick is polled every update with its position, and the other buttons fire on press.
            // Both branches must stay in step so every registration has a matching removal.
            if (enable == true)
            {
                // Register the Action(s) with Input manager
                ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.A, ExInput.HandlerType.Down, m_OnAButton);
                ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.B, ExInput.HandlerType.Down, m_OnBButton);
                ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.LeftStick,
                                                                   ExInput.HandlerType.Update,
                                                                   m_HandleLeftThumbstick);
                ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.DPadLeft, ExInput.HandlerType.Down, m_OnLeftDpad);
                ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.DPadRight, ExInput.HandlerType.Down, m_OnRightDpad);
                ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.DPadUp, ExInput.HandlerType.Down, m_OnUpDpad);
                ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.DPadDown, ExInput.HandlerType.Down, m_OnDownDpad);
            }
            else
            {
                // UnRegister the Action(s) with Input manager
                ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.A, ExInput.HandlerType.Down, m_OnAButton);
                ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.B, ExInput.HandlerType.Down, m_OnBButton);
                ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.LeftStick,
                                                                     ExInput.HandlerType.Update,
                                                                     m_HandleLeftThumbstick);
                ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.DPadLeft, ExInput.HandlerType.Down, m_OnLeftDpad);
                ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.DPadRight, ExInput.HandlerType.Down, m_OnRightDpad);
                ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.DPadUp, ExInput.HandlerType.Down, m_OnUpDpad);
                ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.DPadDown, ExInput.HandlerType.Down, m_OnDownDpad);
            }
        }
        #endregion

        /// <summary>
        /// Copies a marker's translate, rotate and scale onto a node.
        /// </summary>
        private void SetNodeTransform(ExNode node, MainMenu.Transform transform)
        {
            node.SetLocalTranslate(transform.Translate);
            node.SetLocalRotate(transform.Rotate);
            node.SetLocalScale(transform.Scale);
        }
        #region IState Members

        /// <summary>
        /// Enter the scene, prepare and reset all important variables here
        /// </summary>
        public void Enter()
        {
            // Each Enter starts fresh: A must be usable again, and progress is reloaded because a
            // level may have been cleared since the last visit.
            onAButton = false;
            // Register for message
            ExSingleton<ExMessenger>.Instance.Register("MSG_GAME_TRIALMODE_CHANGE", m_OnTrialModeChanged);

            // Update the last chapter and level
            UpdateLastChapterLevel();

            // Show the menu slices
            menuSlice[0].Show();
            // The slices must be visible before the fly-in starts.
            menuSlice[1].Show();
            menuSlice[2].Show();

            // Update arrow
            RefreshArrow(false);

            // Reset the transform
            ResetTransform();

            // Lock levels
            LockLevels();

            // Set the title
            SetCurrentTitle(lastChapter);

            // Select the menu slice
            SelectMenuSlice(lastChapter);

            // Show the a,b
            mainMenu.ShowButtonA(true);
            mainMenu.ShowButtonB(true);

            //Set the speed
            m_FlyChapter1Inv.Time = 1.0f;
            // The enter flight runs at 1 second per slice; navigation between chapters uses 0.7
            // seconds.
            m_FlyChapter2Inv.Time = 1.0f;
            m_FlyChapter3Inv.Time = 1.0f;

            // Play the interval
            m_MenuSliceEnterInv.Play();
            // The next mouse click will be swallowed by Update.
            pass = true;
        }

        /// <summary>
        /// Refresh arrow
        /// </summary>
        private void RefreshArrow(bool leave)
        {
            // Show them
            HideArrow(false);

            // Stop animation
            m_FadeUpArrowInv.Stop();
            // Each fade starts at the arrow's current alpha, so stopping a running fade and
            // restarting it causes no jump.
            m_FadeUpArrowInv.Start = upArrowNode.ColorScale.W;
            // The up arrow fades to 0.5 unless the first chapter is active or the screen is
            // leaving; the down arrow fades to 0.5 unless the last chapter is active or leaving.
            // Example: chapter 1 while browsing gives 0.5 for both arrows.
            m_FadeUpArrowInv.End = (lastChapter == 0 || leave) ? 0f : 0.5f;
            m_FadeUpArrowInv.Play();

            m_FadeDownArrowInv.Stop();
            m_FadeDownArrowInv.Start = downArrowNode.ColorScale.W;
            m_FadeDownArrowInv.End = (lastChapter == MAX_CHAPTER - 1 || leave) ? 0 : 0.5f;
            m_FadeDownArrowInv.Play();
        }

        /// <summary>
        /// Hide arrow
        /// </summary>
        private void HideArrow(bool hide)
        {
            // Hiding is separate from the alpha, so a hidden arrow keeps its current alpha for the
            // next fade.
            upArrowNode.Hide = hide;
            downArrowNode.Hide = hide;
        }

        /// <summary>
        /// Set the current title
        /// </summary>
        private void SetCurrentTitle(int chapter)
        {
            // Any chapter other than 0, 1 or 2 leaves the title unchanged.
            if (chapter == 0)
            {
                mainMenu.SetCurrentTitle("TITLE_LEVELSELECT_CHAPTER1");
            }
            else if (chapter == 1)
            {
                mainMenu.SetCurrentTitle("TITLE_LEVELSELECT_CHAPTER2");
            }
            else if (chapter == 2)
            {
                mainMenu.SetCurrentTitle("TITLE_LEVELSELECT_CHAPTER3");
            }
        }

        /// <summary>
        /// Lock levels that are not cleared yet
        /// </summary>
        private void LockLevels()
        {
            // In trial mode the unlock limit is fixed at chapter 0, level 5, whatever the saved
            // progress; otherwise it is the cleared key.
            int key = Main.IsTrialMode
                             ? Level.MakeKey(MAX_TRIAL_CHAPTER, MAX_TRIAL_LEVEL) 
                             : ExSingleton<DataMan>.Instance.GetLevelKeyCleared(User.GetSignedInGamerTag());
            // One lock graphic from the menu atlas is shared by every locked item.
            ExTextureAtlas.CoordData data = mainMenu.Atlas.GetCoord("mainMenu_locked");
            for (int c = 0; c < MAX_CHAPTER; ++c)
            {
                for (int l = 0; l < MAX_LEVEL_PER_CHAPTER; ++l)
                {
                    // A level is unlocked when its key compares less than or equal to the limit
                    // key; unlocking clears the overlay and locking puts the atlas lock image over
                    // the item.
                    if (Level.MakeKey(c, l) <= key)
                    {
                        menuSlice[c].GetMenuItem(LEVELSELECT_LEVEL[l]).SetOverlay(null, 
                                                                                   Vector2.Zero,
                                                                                   Vector2.Zero);
                    }
                    else
                    {
                        // The overlay uses the lock image's UV start and size from the atlas.
                        menuSlice[c].GetMenuItem(LEVELSELECT_LEVEL[l]).SetOverlay(mainMenu.Atlas.Texture,
                                                                                   data.StartUV,
                                                                                   data.DimUV);
                    }
                }
            }
        }

        /// <summary>
        /// Reset the transform
        /// </summary>
        private void ResetTransform()
        {
            // All three slices start at marker 0 with that marker's rotation and scale, so the
            // fly-in begins from one shared point; SelectMenuSlice then reads these positions as
            // the flight start.
            SetNodeTransform(menuSlice[0].TranslateRoot, MainMenu.LOCATION_MARKER[0]);
            SetNodeTransform(menuSlice[1].TranslateRoot, MainMenu.LOCATION_MARKER[0]);
            SetNodeTransform(menuSlice[2].TranslateRoot, MainMenu.LOCATION_MARKER[0]);
        }


        /// <summary>
        /// Update the scene
        /// </summary>
        /// <param name="time">Delta time</param>
        public void Update(GameTime time)
        {
            // Counts the navigation cool-down down until it reaches zero or below.
            if (m_TimeDelay >= TimeSpan.Zero)
            {
                m_TimeDelay -= time.ElapsedGameTime;
            }

            // Clickable areas for this state come from the config; the code below indexes eight of
            // them, so at least eight rectangles are required.
            Rectangle[] areas = Config.GetMouseRect(typeof(LevelSelect));
            MouseState cur = Mouse.GetState();
            // Current cursor position used for both the hover glow and the click test.
            Microsoft.Xna.Framework.Point now = new Microsoft.Xna.Framework.Point(cur.X, Mouse.GetState().Y);

            // The cursor glows while it is over any configured area.
            foreach (Rectangle r in areas)
            {
                if (r.Contains(now))
                {
                    Main.SetCursorGlow();
                }
            }

            // Clicks are turned into the same handlers the pad uses, so mouse input gets the same
            // locking, cool-down and chapter limits.
            if (Main.IsMouseLeftClicked())
            {
                // pass the first click
                if (pass)
                {
                    // Skips only the first click after Enter; later clicks pass through.
                    pass = !pass;
                    return;
                }
                // Area roles: a, d and g trigger A, b is left, c is right, e is up, f is down and
                // h is B. The first area in this order that contains the cursor wins.
                Rectangle a = areas[0], b = areas[1], c = areas[2], d = areas[3], e = areas[4],
                    f = areas[5], g = areas[6], h = areas[7];

                if (a.Contains(now) || d.Contains(now)) m_OnAButton();
                else if (b.Contains(now)) m_OnLeftDpad();
                else if (c.Contains(now)) m_OnRightDpad();
                else if (e.Contains(now)) m_OnUpDpad();
                else if (f.Contains(now)) m_OnDownDpad();
                else if (g.Contains(now)) m_OnAButton();
                else if (h.Contains(now)) m_OnBButton();
            }
        }

        /// <summary>
        /// Leave the scene
        /// </summary>
        public void Leave()
        {
            // Unregister from message
            ExSingleton<ExMessenger>.Instance.UnRegister("MSG_GAME_TRIALMODE_CHANGE", m_OnTrialModeChanged);

            // Stop the enter sequence so it cannot enable the keys again
            m_MenuSliceEnterInv.Stop();

            // Disable key
            EnableKey(false);

            // Stop the interval
            m_FlyChapter1Inv.Stop();
            // Running flights are stopped first so their callbacks cannot overwrite the new start
            // positions read below.
            m_FlyChapter2Inv.Stop();
            m_FlyChapter3Inv.Stop();

            // Send all slices to the exit point
            m_FlyChapter1Inv.Start = menuSlice[0].TranslateRoot.GetLocalTranslate();
            // Every slice flies from where it is now to marker 4, the same exit point for all
            // three.
            m_FlyChapter2Inv.Start = menuSlice[1].TranslateRoot.GetLocalTranslate();
            m_FlyChapter3Inv.Start = menuSlice[2].TranslateRoot.GetLocalTranslate();
            m_FlyChapter1Inv.End = MainMenu.LOCATION_MARKER[4].Translate;
            m_FlyChapter2Inv.End = MainMenu.LOCATION_MARKER[4].Translate;
            m_FlyChapter3Inv.End = MainMenu.LOCATION_MARKER[4].Translate;

            //Set the speed
            m_FlyChapter1Inv.Time = 1.0f;
            m_FlyChapter2Inv.Time = 1.0f;
            m_FlyChapter3Inv.Time = 1.0f;

            // Play the interval
            m_MenuSliceLeaveInv.Play();
        }

        #endregion
        #region MenuSlice
        /// <summary>
        /// Create a level select slice
        /// </summary>
        /// <param name="parent">The parent node</param>
        /// <param name="textureFile">The slice texture</param>
        /// <returns>MenuSlice</returns>
        private MenuSlice CreateLevelSelectSlice(ExNode parent, string textureFile)
        {
            // Builds one chapter slice: a label background, then sixteen level items cut from a 4
            // by 4 grid in the chapter's map texture, each followed by one unit of empty space.
            ExTextureAtlas.CoordData data = mainMenu.Atlas.GetCoord("mainMenu_labelBG");
            Texture2D texture = ExSingleton<ExContent>.Instance.Load<Texture2D>(textureFile);
            // Fixed slice height; the background and the item spacing are both sized from it.
            float sliceHeight = 113.097336f;
            // The sizes passed to MenuSlice and AddDecorations are used as they are; their meaning
            // is defined inside those classes.
            MenuSlice slice = new MenuSlice(parent, 18f, 70.0f);
            MenuItem bg = slice.AddDecorations("MenuItemBg",
                                               mainMenu.Atlas.Texture,
                                               data.StartUV,
                                               data.StartUV + data.DimUV,
                                               sliceHeight,
                                               2);
            bg.Node.SetRenderState(ExRenderState.DepthBufferEnable, false);
            // The height left after one unit of space per level, split evenly among the sixteen
            // items: (113.097336 - 16) / 16 is about 6.07.
            float emptySpaceSize = (sliceHeight - LEVELSELECT_LEVEL.Length) / LEVELSELECT_LEVEL.Length;  

            // Items are added from level 15 down to level 0.
            for (int i = LEVELSELECT_LEVEL.Length - 1; i >= 0; --i)
            {
                // Cell UV for level i: column i % 4 and row i / 4, each a quarter of the texture.
                // Example: i = 6 gives start (0.5, 0.25) and end (0.75, 0.5).
                Vector2 start = new Vector2((i % 4) * 0.25f, (float)(i / 4) * 0.25f);
                Vector2 end = start + new Vector2(0.25f, 0.25f);
                slice.AddMenuItem(LEVELSELECT_LEVEL[i], texture, start, end, emptySpaceSize, 2.7f);
                slice.AddEmptySpace(1);
            }

            // The root transform places and flattens the whole slice; flights move the separate
            // TranslateRoot.
            slice.Root.SetLocalTranslate(new Vector3(0, -2.6f, 0));
            slice.Root.SetLocalRotate(new Vector3(0, 0, 0));
            slice.Root.SetLocalScale(new Vector3(0.8f, 1, 0.4f));

            return slice;
        }
        #endregion

        /// <summary>
        /// The D-pad buttons reuse the stick handler with unit directions, so they get the same
        /// cool-down and A lock.
        /// </summary>
        private void OnLeftDpad()
        {
            HandleLeftThumbstick(new Vector2(-1, 0));
        }

        private void OnRightDpad()
        {
            HandleLeftThumbstick(new Vector2(1, 0));
        }

        private void OnDownDpad()
        {
            HandleLeftThumbstick(new Vector2(0, -1));
        }

        private void OnUpDpad()
        {
            HandleLeftThumbstick(new Vector2(0, 1));
        }

        /// <summary>
        /// Handle left thumb stick action
        /// </summary>
        /// <param name="direction">Direction to move</param>
        private void HandleLeftThumbstick(Vector2 direction)
        {
            // Once A has accepted a level, all navigation is ignored until the next Enter.
            if (onAButton)
            {
                return;
            }
            // Inputs arriving during the cool-down are dropped; the stick is polled every update,
            // so a held stick steps once every 400 ms.
            if (m_TimeDelay <= TimeSpan.Zero)
            {
                // A zero vector is ignored, as is any input before a slice has been selected.
                if (direction.Length() != 0 && activeMenuSlice != null)
                {
                    // After normalising, a move counts as vertical only when the X part is under
                    // 0.3. Example: (0.2, 0.9) becomes about (0.22, 0.98), which is up. (1, 1)
                    // becomes about (0.71, 0.71), which falls through to the horizontal branches.
                    direction.Normalize();

                    #region UP
                    if (direction.Y > 0.0f && Math.Abs(direction.X) < 0.3f) // Move Up
                    {
                        ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type
                            .MENU_VERTICAL);
                        // Moving past the first chapter clamps back to 0 with no flight or arrow
                        // change, but the sound still plays and the cool-down below still starts.
                        lastChapter--;
                        // Only a real chapter change sets the faster 0.7 second flight, re-targets
                        // the slices, updates the title, plays the flight and refreshes the
                        // arrows.
                        if (lastChapter < 0)
                        {
                            lastChapter = 0;
                        }
                        else
                        {

                            // Set the speed
                            m_FlyChapter1Inv.Time = 0.7f;
                            m_FlyChapter2Inv.Time = 0.7f;
                            m_FlyChapter3Inv.Time = 0.7f;

                            SelectMenuSlice(lastChapter);
                            SetCurrentTitle(lastChapter);
                            m_FlyChaptersInv.Play();
                            RefreshArrow(false);
                        }
                    }
                    #endregion
                    #region DOWN
                    else if (direction.Y < 0.0f && Math.Abs(direction.X) < 0.3f) // Move Down
                    {
                        ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type
                            .MENU_VERTICAL);
                        // Example: from chapter 1, down gives 2, the slices shift so chapter 2
                        // lands on marker 2, and the down arrow fades to 0.
                        lastChapter++;
                        if (lastChapter >= MAX_CHAPTER)
                        {
                            lastChapter = MAX_CHAPTER - 1;
                        }
                        else
                        {

                            // Set the speed
                            m_FlyChapter1Inv.Time = 0.7f;
                            m_FlyChapter2Inv.Time = 0.7f;
                            m_FlyChapter3Inv.Time = 0.7f;

                            SelectMenuSlice(lastChapter);
                            SetCurrentTitle(lastChapter);
                            m_FlyChaptersInv.Play();
                            RefreshArrow(false);
                        }
                    }
                    #endregion
                    #region LEFT
                    else if (direction.X < 0.0f) // Move Left
                    {
                        ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_HORIZONTAL);
                        // All three slices step together so they keep the same selected index;
                        // only the active slice is read back below.
                        menuSlice[0].MoveRight(true);
                        menuSlice[1].MoveRight(true);
                        menuSlice[2].MoveRight(true);
                    }
                    #endregion
                    #region RIGHT
                    else if (direction.X > 0.0f) // Move Right
                    {
                        ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_HORIZONTAL);
                        menuSlice[0].MoveLeft(true);
                        menuSlice[1].MoveLeft(true);
                        menuSlice[2].MoveLeft(true);
                    }
                    #endregion

                    // lastLevel is re-read from the active slice after any move, including clamped
                    // vertical ones.
                    lastLevel = Array.IndexOf(LEVELSELECT_LEVEL, 
                                              activeMenuSlice.GetSelectedMenuItem());

                    // Each accepted input starts a 400 ms cool-down.
                    m_TimeDelay = TimeSpan.FromMilliseconds(400);
                }
            }

        }

        /// <summary>
        /// Handle A button action
        /// </summary>
        private void OnAButton()
        {
            // The lock check reads the item for the current chapter and level, whose overlay
            // LockLevels has set.
            bool isLocked = menuSlice[lastChapter].GetMenuItem(LEVELSELECT_LEVEL[lastLevel]).IsLocked();

            if (!isLocked)
            {
                // Blocks further navigation; the A and B registrations stay in place until Leave.
                onAButton = true;
                ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
                // Hands the chosen chapter and level to the main menu as a level key.
                mainMenu.FadeOutAndLeaveToGame(Level.MakeKey(lastChapter, lastLevel));
            }
            else
            {
                // A locked level only plays the locked sound; the state does not change.
                ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_LOCKED);
            }
            
        }

        /// <summary>
        /// Handle B button action
        /// </summary>
        private void OnBButton()
        {
            // Returns to the main menu state, which triggers this state's Leave.
            mainMenu.SetState("STATE_MAIN");
        }

        /// <summary>
        /// Being notify when trial mode changed
        /// </summary>
        /// <param name="trialMode">True if trial mode false otherwise</param>
        private void OnTrialModeChanged(bool trialMode)
        {
            // Re-applies the lock overlays for the new trial setting and re-targets the slices for
            // the current chapter. The slice flight is not played here.
            LockLevels();
            SelectMenuSlice(lastChapter);
        }

        /// <summary>
        /// Being notify to fade the up arrow
        /// </summary>
        /// <param name="t">The alpha</param>
        private void OnFadeArrowUp(float t)
        {
            // ColorScale is a struct value, so it is copied, changed and assigned back to set only
            // the alpha.
            Vector4 color = upArrowNode.ColorScale;
            color.W = t;
            upArrowNode.ColorScale = color;
        }

        /// <summary>
        /// Being notify to fade the down arrow
        /// </summary>
        /// <param name="t">The alpha</param>
        private void OnFadeArrowDown(float t)
        {
            // Same alpha-only update for the down arrow.
            Vector4 color = downArrowNode.ColorScale;
            color.W = t;
            downArrowNode.ColorScale = color;
        }
    }
}
