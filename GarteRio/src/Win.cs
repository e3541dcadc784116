/*
 * Runs the win screen as a state of the game's state machine. Enter builds the background card
 * once and asks the messenger for the player's per-chapter scores. It then fills in the stored
 * high scores and plays a fade-in sequence: attach the card and score texts, fade the screen in,
 * wait, then enable the A button. Pressing A, or left-clicking inside the first mouse rectangle
 * Config gives for this state, plays a fade-out sequence. That sequence disables A, fades out,
 * detaches everything and sends messages that switch to the main menu's credits page. Leave tears
 * the same pieces down in case the state is left partway through.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;


namespace GarteRio
{
    public class Win : ExFSM.IState
    {
        // constants
        private const float SMALL_SCALE = 0.5f;
        /// <summary>
        /// SetScore draws a score at BIG_SCALE when it is a new high and at SMALL_SCALE otherwise.
        /// </summary>
        private const float BIG_SCALE = 0.8f;

        // cards for the game content
        private ExTextureCardNode m_Card;

        // text
        List<ExTextNode> m_UserScore;
        /// <summary>
        /// Both lists hold MAX_CHAPTER + 1 texts: one per chapter, then the total at the last
        /// index.
        /// </summary>
        List<ExTextNode> m_HiScore;
        /// <summary>
        /// The delegates are created once in LoadActions, so Register and UnRegister receive the
        /// same instance and the messenger gets a prebuilt callback.
        /// </summary>
        Action<List<int>> m_RetrieveUserScore;

        // intervals
        private ExInterval m_FadeInInv;
        /// <summary>
        /// Pressing A stops the fade-in before playing the fade-out, so input can cut the fade-in
        /// short.
        /// </summary>
        private ExInterval m_FadeOutInv;

        // action handlers
        private Action m_OnAButtonDown;

        // misc
        private StringBuilder m_StringBuidler;

        // private helper functions
        private static Vector3 ConvertPos(Vector2 posInPixel)
        {
            // Maps a pixel position to the range -1..1 with Y pointing up; for example (356, 437)
            // becomes (-0.44375, -0.2139, 0), from (356 - 640) / 640 and (360 - 437) / 360.
            return new Vector3((posInPixel.X - 640) / 640,
                               (360 - posInPixel.Y) / 360, 0);
        }

        public void LoadContent()
        {
            LoadText();
            LoadActions();
            LoadIntervals();

            m_StringBuidler = new StringBuilder(32);
        }

        public void UnloadContent()
        { }

        /// <summary>
        /// Pixel positions of the player's score texts, one per chapter and then the total;
        /// LoadText reads indices 0 through MAX_CHAPTER, so the array needs MAX_CHAPTER + 1
        /// entries.
        /// </summary>
        private Vector2[]
        USER_POS = new Vector2[]
        {
            new Vector2(356, 437),
            new Vector2(600, 437),
            new Vector2(835, 437),
            new Vector2(1074, 437)
        };

        /// <summary>
        /// Same layout one row lower, for the high scores.
        /// </summary>
        private Vector2[]
        HI_POS = new Vector2[]
        {
            new Vector2(356, 558),
            new Vector2(600, 558),
            new Vector2(835, 558),
            new Vector2(1074, 558)
        };

        private void LoadText()
        {
            m_UserScore = new List<ExTextNode>(Game.MAX_CHAPTER + 1);
            for (int i = 0; i != Game.MAX_CHAPTER + 1; ++i)
            {
                m_UserScore.Add(LoadText(SMALL_SCALE, ConvertPos(USER_POS[i])));
            }

            m_HiScore = new List<ExTextNode>(Game.MAX_CHAPTER + 1);
            for (int i = 0; i != Game.MAX_CHAPTER + 1; ++i)
            {
                m_HiScore.Add(LoadText(SMALL_SCALE, ConvertPos(HI_POS[i])));
            }
        }

        private ExTextNode LoadText(float scale, Vector3 pos)
        {
            // Every text starts empty at its given scale until SetScore fills it; depth testing is
            // off as on the card, so depth values don't hide any of them.
            ExTextNode text = new ExTextNode("WinScore", ExSingleton<ExContent>.Instance.Load<ExSpriteFont>("Fonts\\misoRegular"), "", true, ExTextHint.Text3D, ExPivotHint.Center);
            text.SetRenderState(ExRenderState.DepthBufferEnable, false);
            text.SetLocalScale(scale);
            text.SetLocalTranslate(pos);
            return text;
        }


        private void LoadActions()
        {
            m_RetrieveUserScore = RetrieveUserScore;
            m_OnAButtonDown = OnAButtonDown;
        }

        private void LoadIntervals()
        {
            // The card and texts are attached before the screen fades in, and A is enabled only
            // after the fade and the wait.
            m_FadeInInv = new ExSequence
            (
                new ExFuncInterval<bool>(AttachCards, true),
                new ExFuncInterval<float>(ExSingleton<ScreenFaderEffect>.Instance.FadeIn, 1.0f),
                new ExWaitInterval(1.0f),
                new ExFuncInterval(EnableKeys)
            );
            // A is unregistered first, the nodes are detached only after the fade-out and the
            // wait, and the state-change messages come last.
            m_FadeOutInv = new ExSequence
            (
                new ExFuncInterval(DisableKeys),
                new ExFuncInterval<float>(ExSingleton<ScreenFaderEffect>.Instance.FadeOut, 1.0f),
                new ExWaitInterval(1.0f),
                new ExFuncInterval<bool>(AttachCards, false),
                new ExFuncInterval(GoToCreditsScreen)
            );
        }

        private void CheckImage()
        {
            // The card is built on the first Enter only and kept for later visits.
            if (m_Card == null)
            {
                Texture2D texture = ExSingleton<ExContent>.Instance.Load<Texture2D>("Images\\UI\\winScreenHD");
                m_Card = new ExTextureCardNode(texture);
                m_Card.SetAlphaBlending(ExAlphaBlendingMode.Multiply, true);
                m_Card.SetRenderState(ExRenderState.DepthBufferEnable, false);


                Vector2 scale = StateUtil.CalculateScale(texture);
                m_Card.SetLocalScaleX(scale.X);
                m_Card.SetLocalScaleY(scale.Y);
            }
        }

        public void Enter()
        {
            User.SetRichPresence(GamerPresenceMode.PlayingGarteRio);
            CheckImage();

            // retrieve scores
            ExSingleton<ExMessenger>.Instance.Send<Action<List<int>>>("MSG_REQ_USER_SCORE", m_RetrieveUserScore);
            // SetHiScore reads only ScoreData, so the high-score row doesn't depend on the reply
            // to the user-score request.
            SetHiScore();
            // play the interval
            m_FadeInInv.Play();
        }

        public void Leave()
        {
            User.SetRichPresence(GamerPresenceMode.Idle);
            // stop intervals
            m_FadeInInv.Stop();
            m_FadeOutInv.Stop();
            // Leave undoes whatever Enter and either sequence may have done, since the state can
            // be left partway through: keys off, nodes detached and the game-over music stopped.
            DisableKeys();
            AttachCards(false);
            ExSingleton<SoundMan>.Instance.StopOtherBGM(SoundMan.Other_BGM_Type.GAME_OVER_BGM);

        }

        public void Update(GameTime time)
        {
            // on mouse click

            Microsoft.Xna.Framework.Point mousePoint;
            Rectangle[] mouseRects;

            MouseState currentState = Mouse.GetState();
            mousePoint = new Microsoft.Xna.Framework.Point(currentState.X, Mouse.GetState().Y);
            mouseRects = Config.GetMouseRect(typeof(Win));

            // Hovering over the first rectangle lights the cursor, and a left click there acts the
            // same as pressing A.
            if (mouseRects[0].Contains(mousePoint))
            {
                Main.SetCursorGlow();
                if (Main.IsMouseLeftClicked())
                {
                    OnAButtonDown();
                }
                    
            }
            
        }

        private void RetrieveUserScore(List<int> userScore)
        {

            // Each chapter text gets the player's score for that chapter and is enlarged when
            // ScoreData marks that chapter's high score as updated.
            for (
                int i = 0;
                i != Game.MAX_CHAPTER;
                ++i)
            {
                SetScore(m_UserScore[i], userScore[i], ExSingleton<ScoreData>.Instance.GetHiScoreUpdated(i));
            }

            // The total sums every entry in the list and is enlarged when it equals the stored
            // game-total high score; for example, 120, 80 and 200 give 400, drawn big if GameTotal
            // is 400.
            int wartetUserScore = 0;
            for (int i = 0; i != userScore.Count; ++i)
            {
                wartetUserScore += userScore[i];
            }
            SetScore(m_UserScore[Game.MAX_CHAPTER], wartetUserScore, wartetUserScore == ExSingleton<ScoreData>.Instance.GetLocalHiScore(ScoreData.Type.GameTotal));
        }

        private void SetHiScore()
        {
            int i = 0;
            bool hiScoreUpdated = false;
            for (; i != Game.MAX_CHAPTER; ++i)
            {
                // Chapter i is looked up as ScoreData.Type value i, so chapter indices must match
                // the first values of that enum.
                SetScore(
                    m_HiScore[i],
                    ExSingleton<ScoreData>.Instance.GetLocalHiScore((ScoreData.Type)i),
                    ExSingleton<ScoreData>.Instance.GetHiScoreUpdated(i));

                // The total high score is enlarged if any chapter's high score was updated.
                hiScoreUpdated |= ExSingleton<ScoreData>.Instance.GetHiScoreUpdated(i);
            }

            // After the loop, i equals MAX_CHAPTER, the last slot, which holds the total.
            SetScore(
                m_HiScore[i],
                ExSingleton<ScoreData>.Instance.GetLocalHiScore(ScoreData.Type.GameTotal),
                hiScoreUpdated);
        }

        private void SetScore(ExTextNode text, int score, bool updated)
        {
            // The shared builder is cleared first; otherwise each score would be appended to the
            // digits of the one before.
            m_StringBuidler.Remove(0, m_StringBuidler.Length);
            StateUtil.AppendNum(m_StringBuidler, score);

            text.SetText(m_StringBuidler);
            // Scale is set on every call, so a text enlarged on an earlier visit shrinks back when
            // its score is no longer new.
            text.SetLocalScale(updated ? BIG_SCALE : SMALL_SCALE);
        }

        private void EnableKeys()
        {
            // Registers m_OnAButtonDown, the same delegate that DisableKeys passes to UnRegister.
            ExSingleton<ExInput>.Instance.Register(
                User.Index,
                Buttons.A,
                ExInput.HandlerType.Down,
                m_OnAButtonDown
            );
        }

        private void DisableKeys()
        {
            ExSingleton<ExInput>.Instance.UnRegister(
                User.Index,
                Buttons.A,
                ExInput.HandlerType.Down,
                m_OnAButtonDown
            );
        }

        private void OnAButtonDown()
        {
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
            // Stopping the fade-in keeps its later steps from running while the fade-out plays.
            m_FadeInInv.Stop();
            m_FadeOutInv.Play();
            ExSingleton<SoundMan>.Instance.FadeOtherBGM(SoundMan.Other_BGM_Type.GAME_OVER_BGM, 1.0f, false);
        }

        private void AttachCards(bool attach)
        {
            if (attach)
            {
                ExScene.Render2d.AttachChild(m_Card);
                
               for (int i = 0; i != m_UserScore.Count; ++i)
                {
                    ExScene.Render2d.AttachChild(m_UserScore[i]);
                }
                for (int i = 0; i != m_HiScore.Count; ++i)
                {
                    ExScene.Render2d.AttachChild(m_HiScore[i]);
                }
            
            }
            else
            {
                ExScene.Render2d.DetachChild(m_Card);
                for (int i = 0; i != m_UserScore.Count; ++i)
                {
                    ExScene.Render2d.DetachChild(m_UserScore[i]);
                }
                for (int i = 0; i != m_HiScore.Count; ++i)
                {
                    ExScene.Render2d.DetachChild(m_HiScore[i]);
                }
            }
            
        }

        private void GoToCreditsScreen()
        {
            // Switches to the main-menu state first, then to the credits page within it; both go
            // through the messenger by string id.
            ExSingleton<ExMessenger>.Instance.Send<string>("MSG_SET_STATE", "STATE_MAINMENU");
            ExSingleton<ExMessenger>.Instance.Send<string>("MSG_SET_STATE_MENU", "MAINMENU_CREDITS");
        }
    }
}
