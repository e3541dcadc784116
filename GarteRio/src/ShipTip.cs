/*
 * Shows the ship's tutorial hint using two state machines. The inherited fsm sets how the hint is
 * drawn (animated frames or a single texture), or hides it after ResetState, while tutFSM tracks
 * the current tutorial step. Begin picks the steps from GetCurrentTutChapter: chapter 0 covers
 * moving and pressing A, chapter 1 bombs, and chapter 2 the left-trigger triangle. Steps advance
 * through ChangeState, which waits and then sets the next tutFSM state, or clears it when the name
 * is empty. Handlers are registered on entering a step and unregistered on leaving it or in End.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using ExEngine;
using ExEngine.Helper;
using ExEngine.SceneGraph;

namespace GarteRio
{
    class ShipTip : TutorialTip
    {
        /// <summary> 位置 </summary>
        public static Vector3 TIP_POS = new Vector3(0.125f, 0.01f, 0.5f);

        // 行為狀態
        const string STATE_BEHAVIOR_ANIM = "STATE_BEHAVIOR_ANIM";
        const string STATE_BEHAVIOR_NORMAL = "STATE_BEHAVIOR_NORMAL";

        // 教導狀態
        const string STATE_TUTORIAL_CHAPTER1_LEFTTHUMBSTICK = "STATE_TUTORIAL_CHAPTER1_LEFTTHUMBSTICK";
        const string STATE_TUTORIAL_CHAPTER1_PRESSA = "STATE_TUTORIAL_CHAPTER1_PRESSA";
        const string STATE_TUTORIAL_CHAPTER1_MAKETRIANGLE = "STATE_TUTORIAL_CHAPTER1_MAKETUTORIAL";
        const string STATE_TUTORIAL_CHAPTER2 = "STATE_TUTORIAL_CHAPTER2";
        const string STATE_TUTORIAL_CHAPTER3 = "STATE_TUTORIAL_CHAPTER3";

        const float BOMB_TIP_INTERVAL = 10.0f;
        const float LEAVE_TIME_AFTER_LEFTTHUMBSTICK = 3.0f;
        const int ENEMY_COUNT_TO_SHOWTIP = 3;
        const float ENEMY_COUNT_DISTANCE = 50.0f;
        const float LEAVE_TIME_AFTER_SHOWBOMB = 3.0f;
        /// <summary>
        /// Compared against the int bombCount; once reached, the bomb hint stays hidden.
        /// </summary>
        const float MAX_BOMB_COUNT = 3.0f;
        /// <summary>
        /// Left-trigger presses after which the shadow-triangle hint stops appearing.
        /// </summary>
        const int MAX_TRACE_COUNT = 3;

        ExFSM tutFSM;
        ExSequence waitAndChangeStateInv;

        /// <summary>
        /// Frames for showAnim, which is switched between this set and MAKETRIANGLE_IMAGES.
        /// </summary>
        string[] LEFTTHUMBSTICK_IMAGES = new string[] {"LeftThumbstick1", "LeftThumbstick2", "LeftThumbstick3", "LeftThumbstick4" };
        string[] MAKETRIANGLE_IMAGES = new string[] { "MakeTriangle0", "MakeTriangle1", "MakeTriangle2" };
        ShowAnim showAnim;
        ShowNormal showNormal;

        Action<Vector2> onLeftStick;
        Action<int> onCountEnemy;
        Action<int> onUserBombCount;
        Action onPressA;
        Action onPressRT;
        Action onPressLT;
        Action onTraceBegin;
        Action onTraceEnd;

        /// <summary>
        /// Counts both A presses and left mouse clicks; only the press-A and make-triangle steps
        /// read it.
        /// </summary>
        int buttonAPressedCount = 0;
        int userBombCount = 0;

        /// <summary>
        /// Countdown in seconds. In the left-stick step a negative value means no countdown is
        /// running; in chapter 1 it delays the next enemy check.
        /// </summary>
        float leaveTime = 0.0f;
        int enemyCount = 0;
        int bombCount = 0;
        int traceCount = 0;
        /// <summary>
        /// Traces begun but not yet ended; the left-trigger handler stays registered while this is
        /// above zero.
        /// </summary>
        int shownTraceCount = 0;

        public ShipTip(ExNode root, Vector3 scale, Vector3 translate)
            : base(root, scale, translate)
        {
            // 檢視狀態
            showAnim = new ShowAnim(this, 0.25f, LEFTTHUMBSTICK_IMAGES);
            showNormal = new ShowNormal(this, A_TO_DROP_POINTS);
            AddBehaviorState(STATE_BEHAVIOR_ANIM, showAnim);
            AddBehaviorState(STATE_BEHAVIOR_NORMAL, showNormal);

            // 教導狀態
            tutFSM = new ExFSM(true);
            tutFSM.AddState(STATE_TUTORIAL_CHAPTER1_LEFTTHUMBSTICK, EnterTutChapter1_LeftThumbstick, UpdateTutChapter1_LeftThumbstick, LeaveTutChapter1_LeftThumbstick);
            tutFSM.AddState(STATE_TUTORIAL_CHAPTER1_PRESSA, EnterTutChapter1_PressA, UpdateTutChapter1_PressA, LeaveTutChapter1_PressA);
            tutFSM.AddState(STATE_TUTORIAL_CHAPTER1_MAKETRIANGLE, EnterTutChapter1_MakeTriangle, UpdateTutChapter1_MakeTriangle, LeaveTutChapter1_MakeTriangle);
            tutFSM.AddState(STATE_TUTORIAL_CHAPTER2, EnterTutChapter2, UpdateTutChapter2, LeaveTutChapter2);
            tutFSM.AddState(STATE_TUTORIAL_CHAPTER3, EnterTutChapter3, UpdateTutChapter3, LeaveTutChapter3);
            // A single reusable sequence; ChangeState overwrites its wait time and state argument
            // before every play.
            waitAndChangeStateInv = new ExSequence(
                new ExWaitInterval(0),
                new ExFuncInterval<string>(SetTutState, ""));
        }

        // 教導流程
        void SetTutState(string nextState)
        {
            // An empty name ends the tutorial by clearing tutFSM instead of entering a state.
            if (string.IsNullOrEmpty(nextState))
            {
                tutFSM.ResetState();
                return;
            }

            tutFSM.SetState(nextState);
        }
        protected override void update(GameTime gameTime)
        {
            // Left clicks count like A presses, so mouse players can advance the press-A and
            // make-triangle steps.
            if (Main.IsMouseLeftClicked())
            {
                buttonAPressedCount++;
            }
        }

        protected override void LoadActions()
        {
            base.LoadActions();

            onLeftStick = OnLeftStick;
            onPressA = OnPressA;
            onPressRT = OnPressRT;
            onPressLT = OnPressLT;
            onTraceBegin = OnTraceBegin;
            onTraceEnd = OnTraceEnd;
            onCountEnemy = OnCountEnemy;
            onUserBombCount = OnUserBombCount;
        }

        void ChangeState(float waitTime, string nextState)
        {
            // Stopping first cancels any pending change, so only the latest request takes effect.
            // The casts depend on the constructor's layout: a wait, then a state call.
            waitAndChangeStateInv.Stop();
            ((ExWaitInterval)waitAndChangeStateInv.Children[0]).WaitTime = waitTime;
            ((ExFuncInterval<string>)waitAndChangeStateInv.Children[1]).Arg = nextState;
            waitAndChangeStateInv.Play();
        }

        protected override void LoadIntervals()
        {
            base.LoadIntervals();
        }
        void OnUserBombCount(int userBombCount)
        {
            this.userBombCount = userBombCount;
        }
        public override void Begin()
        {
            base.Begin();

            int tutChapter = GetCurrentTutChapter();
            switch (tutChapter)
            {
                // Chapter1
                // 如何操作、製作傳送點
                case 0:
                    ChangeState(LEAVE_TIME_AFTER_LEFTTHUMBSTICK, STATE_TUTORIAL_CHAPTER1_LEFTTHUMBSTICK);
                    break;

                // Chapter2
                // 如何使用炸彈
                case 1:
                    // Zeroed before the request, so if no reply sets it the bomb step is not
                    // entered.
                    userBombCount = 0; 
                    ExSingleton<ExMessenger>.Instance.Send<Action<int>>(Config.MSG_REQ_BOMB_COUNT, onUserBombCount);
                    if (userBombCount > 0)
                    {
                        ChangeState(0, STATE_TUTORIAL_CHAPTER2);
                    }
                    break;

                // Chapter3
                // 如何製造引誘彈
                case 2:
                    ChangeState(0, STATE_TUTORIAL_CHAPTER3);
                    break;
            }
        }
        public override void End(bool endImmediately)
        {
            // A is registered in the press-A step and only unregistered on leaving the
            // make-triangle step, so End removes it too.
            ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.A, ExInput.HandlerType.Down, onPressA);
            waitAndChangeStateInv.Stop();
            tutFSM.ResetState();

            base.End(endImmediately);
        }

        void OnPressA()
        {
            buttonAPressedCount++;
        }

        void EnterTutChapter1_LeftThumbstick()
        {
            // -1 means no countdown: gamepad players wait for stick input, while mouse players get
            // a fixed 2 s.
            leaveTime = -1.0f;
            showAnim.SetTextureImages(LEFTTHUMBSTICK_IMAGES);
            fsm.SetState(STATE_BEHAVIOR_ANIM);
            if (ExSingleton<DataMan>.Instance.ControlConfig == DataMan.ControlOption.Mouse)
            {
                leaveTime = 2.0f;
            }
            else
            {
                ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.LeftStick, ExInput.HandlerType.Update, onLeftStick);
            }
        }
        void UpdateTutChapter1_LeftThumbstick(GameTime time)
        {
            // 非搖桿操作狀態
            // 2秒後消失
            if (leaveTime > 0.0f)
            {
                leaveTime -= (float)time.ElapsedGameTime.TotalSeconds;

                // When the countdown runs out the hint hides, and the press-A step follows 0.5 s
                // later.
                if (leaveTime <= 0.0f)
                {
                    fsm.ResetState();
                    ChangeState(0.5f, STATE_TUTORIAL_CHAPTER1_PRESSA);
                }
            }
        }
        void LeaveTutChapter1_LeftThumbstick()
        {
            ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.LeftStick, ExInput.HandlerType.Update, onLeftStick);
        }

        void OnLeftStick(Vector2 dir)
        {
            if (!ExMathHelper.IsZero(dir))
            {
                // The first non-zero stick input starts a 3 s countdown and stops listening, so
                // further movement does not restart it.
                leaveTime = LEAVE_TIME_AFTER_LEFTTHUMBSTICK;
                ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.LeftStick, ExInput.HandlerType.Update, onLeftStick);
            }
        }

        void EnterTutChapter1_PressA()
        {
            showNormal.SetTexture(A_TO_DROP_POINTS);
            fsm.SetState(STATE_BEHAVIOR_NORMAL);
            // Counting restarts here and is not reset in the make-triangle step, so the press that
            // ends this step also counts toward the next one.
            buttonAPressedCount = 0;
            ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.A, ExInput.HandlerType.Down, onPressA);
        }
        void UpdateTutChapter1_PressA(GameTime time)
        {
            if (buttonAPressedCount > 0)
            {
                // The visual-state check makes the hide and the ChangeState happen once, not on
                // every frame while the 0.5 s wait runs.
                if (!string.IsNullOrEmpty(fsm.GetState()))
                {
                    fsm.ResetState();
                    ChangeState(0.5f, STATE_TUTORIAL_CHAPTER1_MAKETRIANGLE);
                }
            }
        }

        void LeaveTutChapter1_PressA()
        {

        }

        void EnterTutChapter1_MakeTriangle()
        {
            showAnim.SetTextureImages(MAKETRIANGLE_IMAGES);
            fsm.SetState(STATE_BEHAVIOR_ANIM);
        }
        void UpdateTutChapter1_MakeTriangle(GameTime time)
        {
            if (buttonAPressedCount > 0)
            {
                // Advances on every third press counted since the press-A step began. One press
                // ended that step, so two more reach 3. The empty target ends chapter 0 after 0.5
                // s.
                if (buttonAPressedCount % 3 == 0 && !string.IsNullOrEmpty(fsm.GetState()))
                {
                    fsm.ResetState();
                    ChangeState(0.5f, "");
                }
            }
        }
        void LeaveTutChapter1_MakeTriangle()
        {
            ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.A, ExInput.HandlerType.Down, onPressA);
        }

        void EnterTutChapter2()
        {
            leaveTime = 0.0f;
            bombCount = 0;
            showNormal.SetTexture(RT_BOMB);
            ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.RightTrigger, ExInput.HandlerType.Down, onPressRT);
        }
        void UpdateTutChapter2(GameTime time)
        {
            // Queried again every frame and zeroed first, so a missing reply reads as no bombs and
            // hides the hint.
            userBombCount = 0;
            ExSingleton<ExMessenger>.Instance.Send<Action<int>>(Config.MSG_REQ_BOMB_COUNT, onUserBombCount);

            // 如果手上沒炸彈，或是本關炸彈總數量大於某個值，則直接到下一個Tip
            if (userBombCount == 0 || bombCount >= MAX_BOMB_COUNT)
            {
                fsm.ResetState();
                return;
            }

            // leaveTime works as a cooldown: enemy counting and showing or hiding happen only once
            // it has run out.
            leaveTime -= (float)time.ElapsedGameTime.TotalSeconds;
            if (leaveTime > 0.0f)
                return;
            leaveTime = 0.0f;

            // 統計身旁敵人數量
            enemyCount = 0;
            // Counts enemies within ENEMY_COUNT_DISTANCE of the tip's world position; the result
            // arrives through OnCountEnemy.
            ExSingleton<ExMessenger>.Instance.Send<Vector3, float, Action<int>>(Config.MSG_COUNT_ENEMY, Root.GetWorldPosition(), ENEMY_COUNT_DISTANCE, onCountEnemy);

            // 若尚未show出來
            if (string.IsNullOrEmpty(fsm.GetState()))
            {
                if (enemyCount >= ENEMY_COUNT_TO_SHOWTIP)
                {
                    // 隱藏時間
                    leaveTime = LEAVE_TIME_AFTER_SHOWBOMB;
                    fsm.SetState(STATE_BEHAVIOR_NORMAL);
                }
            }
            // 若已show出來
            else
            {
                // 敵人數量小於某個值，則隱藏
                if (enemyCount < ENEMY_COUNT_TO_SHOWTIP)
                {
                    // After hiding, the next enemy count waits 0.5 s.
                    leaveTime = 0.5f;
                    fsm.ResetState();
                }
            }
        }
        void LeaveTutChapter2()
        {
            ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.RightTrigger, ExInput.HandlerType.Down, onPressRT);
        }
        void OnCountEnemy(int enemyCount)
        {
            this.enemyCount = enemyCount;
        }
        void OnPressRT()
        {
            bombCount++;
            // Each bomb fired hides the hint and delays the next enemy check by 0.5 s.
            leaveTime = 0.5f;
            fsm.ResetState();
        }

        void OnTraceBegin()
        {
            // A trace start shows the hint only while it is hidden and fewer than MAX_TRACE_COUNT
            // left-trigger presses have been made.
            if (string.IsNullOrEmpty(fsm.GetState()) &&
                traceCount < MAX_TRACE_COUNT)
            {
                fsm.SetState(STATE_BEHAVIOR_NORMAL);
            }

            // The left-trigger handler is registered once, for the first open trace, not once per
            // trace.
            if (shownTraceCount == 0)
            {
                ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.LeftTrigger, ExInput.HandlerType.Down, onPressLT);
            }

            shownTraceCount++;
        }
        void OnTraceEnd()
        {
            shownTraceCount--;

            // When the last open trace ends, the hint hides and left-trigger presses stop being
            // counted.
            if (shownTraceCount == 0)
            {
                if (!string.IsNullOrEmpty(fsm.GetState()))
                {
                    fsm.ResetState();
                }

                ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.LeftTrigger, ExInput.HandlerType.Down, onPressLT);
            }
        }
        void EnterTutChapter3()
        {
            // Both counters restart whenever this step is entered.
            traceCount = 0;
            shownTraceCount = 0;
            showNormal.SetTexture(LT_SHADOW_TRIANGLE);
            ExSingleton<ExMessenger>.Instance.Register(Config.MSG_TRACE_BEGIN, onTraceBegin);
            ExSingleton<ExMessenger>.Instance.Register(Config.MSG_TRACE_END, onTraceEnd);
        }
        void UpdateTutChapter3(GameTime time)
        {

        }
        void LeaveTutChapter3()
        {
            // Unregistering here covers leaving the step while a trace is still open.
            ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.LeftTrigger, ExInput.HandlerType.Down, onPressLT);
            ExSingleton<ExMessenger>.Instance.UnRegister(Config.MSG_TRACE_END, onTraceEnd);
            ExSingleton<ExMessenger>.Instance.UnRegister(Config.MSG_TRACE_BEGIN, onTraceBegin);
        }
        void OnPressLT()
        {
            traceCount++;

            // After MAX_TRACE_COUNT presses the hint hides, and OnTraceBegin no longer shows it.
            if (traceCount >= MAX_TRACE_COUNT)
            {
                if (!string.IsNullOrEmpty(fsm.GetState()))
                {
                    fsm.ResetState();
                }
            }
        }
    }
}
