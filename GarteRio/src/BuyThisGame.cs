/*
 * Shows a full-screen purchase prompt as a state of the game's state machine. It fades the prompt
 * in on entry and fades out to another state when a button is pressed. LoadContent builds the card
 * and two interval sequences once. Enter registers for trial-mode messages and plays the fade-in,
 * which attaches the card and registers the A, B and X handlers. A and B choose the state the
 * fade-out ends in by rewriting the argument of its last interval. X opens the marketplace, and a
 * trial-mode change to false returns to the main menu.
 */
using System;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace GarteRio
{
    class BuyThisGame : ExFSM.IState
    {
        private ExTextureCardNode m_Card;
        private ExSequence m_FadeInInv;
        private ExSequence m_FadeOutInv;
        private Action m_OnAButtonDown;
        private Action m_OnBButtonDown;
        private Action m_OnXButtonDown;
        private Action<bool> m_OnTrialModeChange;

        #region IState Members

        public void LoadContent()
        {
            Texture2D tex = ExSingleton<ExContent>.Instance.Load<Texture2D>("Images\\UI\\buyThisGame");
            m_Card = new ExTextureCardNode(tex);
            // Translucent blending with depth writes turned off lets the card draw over the 2D
            // scene without depth-rejecting anything drawn after it.
            m_Card.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            m_Card.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);

            Vector2 scale = StateUtil.CalculateScale(tex);
            m_Card.SetLocalScaleX(scale.X);
            m_Card.SetLocalScaleY(scale.Y);

            // Caches the handler delegates once, so Register and UnRegister in EnableKeys,
            // DisableKeys, Enter and Leave are all given the same stored instances.
            LoadAction();
            LoadIntervals();
        }

        public void UnloadContent()
        {
        }

        private void LoadAction()
        {
            m_OnAButtonDown = OnAButtonDown;
            m_OnBButtonDown = OnBButtonDown;
            m_OnXButtonDown = OnXButtonDown;
            m_OnTrialModeChange = OnTrialModeChange;
        }

        private void LoadIntervals()
        {
            m_FadeInInv = new ExSequence(
                new ExFuncInterval<bool>(AttachCard, true),
                new ExFuncInterval(EnableKeys),
                new ExFuncInterval<float>(ExSingleton<ScreenFaderEffect>.Instance.FadeIn, 1.0f)
            );

            // The GoToState step must stay at index 4 of this sequence, because the button and
            // trial-mode handlers cast Children[4] to ExFuncInterval<string> and overwrite its
            // argument. Inserting or reordering steps breaks that cast. Keys are disabled first so
            // no further press reaches the handlers during the fade-out. The 1.0 wait matches the
            // 1.0 fade length before the card is detached.
            m_FadeOutInv = new ExSequence(
                new ExFuncInterval(DisableKeys),
                new ExFuncInterval<float>(ExSingleton<ScreenFaderEffect>.Instance.FadeOut, 1.0f),
                new ExWaitInterval(1.0),
                new ExFuncInterval<bool>(AttachCard, false),
                new ExFuncInterval<string>(GoToState, Config.STATE_MAINMENU)
            );
        }

        /// <summary>
        /// Requests the change through the messenger with MSG_SET_STATE instead of switching states
        /// directly.
        /// </summary>
        private void GoToState(string nextState)
        {
            ExSingleton<ExMessenger>.Instance.Send(Config.MSG_SET_STATE, nextState);
        }

        public void Enter()
        {
            // add msg handler
            ExSingleton<ExMessenger>.Instance.Register(Config.MSG_GAME_TRIALMODE_CHANGE, m_OnTrialModeChange);

            // fade in
            m_FadeInInv.Play();
        }

        /// <summary>
        /// Stops both sequences, then runs the cleanup steps of the fade-out directly, so leaving
        /// in the middle of either fade still ends with keys unregistered and the card detached.
        /// </summary>
        public void Leave()
        {
            // remove msg handler
            ExSingleton<ExMessenger>.Instance.UnRegister(Config.MSG_GAME_TRIALMODE_CHANGE, m_OnTrialModeChange);

            // stop interval if any
            m_FadeInInv.Stop();
            m_FadeOutInv.Stop();

            // disable keys
            DisableKeys();

            // detach card
            AttachCard(false);
        }

        private void AttachCard(bool attach)
        {
            if (attach)
            {
                ExScene.Render2d.AttachChild(m_Card);
            }
            else
            {
                ExScene.Render2d.DetachChild(m_Card);
            }
        }

        private void EnableKeys()
        {
            ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.A,
                ExInput.HandlerType.Down, m_OnAButtonDown);

            ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.B,
                ExInput.HandlerType.Down, m_OnBButtonDown);

            ExSingleton<ExInput>.Instance.Register(User.Index, Buttons.X,
                ExInput.HandlerType.Down, m_OnXButtonDown);
        }

        private void DisableKeys()
        {
            ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.A,
                ExInput.HandlerType.Down, m_OnAButtonDown);

            ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.B,
                ExInput.HandlerType.Down, m_OnBButtonDown);

            ExSingleton<ExInput>.Instance.UnRegister(User.Index, Buttons.X,
                ExInput.HandlerType.Down, m_OnXButtonDown);
        }

        public void Update(GameTime time)
        {
        }

        #endregion


        #region Input message handlers

        private void OnAButtonDown()
        {
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
            // Stops the fade-in so it is not playing alongside the fade-out started below.
            m_FadeInInv.Stop();

            // go to saving
            ((ExFuncInterval<string>)m_FadeOutInv.Children[4]).Arg = Config.STATE_SAVING;
            m_FadeOutInv.Play();
        }

        private void OnBButtonDown()
        {
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
            m_FadeInInv.Stop();

            // return to main menu
            ((ExFuncInterval<string>)m_FadeOutInv.Children[4]).Arg = Config.STATE_MAINMENU;
            m_FadeOutInv.Play();
        }

        private void OnXButtonDown()
        {
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
            m_FadeInInv.Stop();
            // No fade-out is played here, so the card and the A, B and X handlers stay active
            // while the marketplace is shown.
            User.ShowMarketplace();
        }

        /// <summary>
        /// Only a change to false, meaning no longer in trial mode, fades out to the main menu; a
        /// change to true is ignored.
        /// </summary>
        private void OnTrialModeChange(bool isTrialMode)
        {
            // return to main menu scene when purched
            if (!isTrialMode)
            {
                ((ExFuncInterval<string>)m_FadeOutInv.Children[4]).Arg = Config.STATE_MAINMENU;
                m_FadeOutInv.Play();
            }
        }

        #endregion
    }
}
