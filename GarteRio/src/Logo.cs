/*
 * Runs the logo screen as a state-machine state. LoadContent builds a translucent 2D card from the
 * logo texture, scales it, creates one A-button handler per controller and calls LoadIntervals.
 * Enter plays the fade-in sequence. An A press on any registered controller plays a menu sound,
 * stops the fade-in and starts the fade-out. Leave stops both sequences, unregisters the handlers
 * and detaches the card.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;

namespace GarteRio
{
    partial class Logo : ExFSM.IState
    {
        ExTextureCardNode m_Card;
        ExSequence m_FadeInInv, m_FadeOutInv;
        /// <summary>
        /// These are kept in fields so the very same delegate instances go to Register and later to
        /// UnRegister.
        /// </summary>
        Action m_OnAButtonDown1, m_OnAButtonDown2, m_OnAButtonDown3, m_OnAButtonDown4;

        public void LoadContent()
        {
            Texture2D texture = ExSingleton<ExContent>.Instance.Load<Texture2D>(@"Images\UI\logoScreenHD");

            // setting
            m_Card = new ExTextureCardNode(texture);
            m_Card.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            m_Card.SetRenderState(ExRenderState.DepthBufferEnable, false);
            m_Card.SetRenderState(ExRenderState.Default, false);

            // X and Y scale are set separately from the per-axis vector StateUtil computes for
            // this texture.
            Vector2 adjustScale = StateUtil.CalculateScale(texture);
            m_Card.SetLocalScaleX(adjustScale.X);
            m_Card.SetLocalScaleY(adjustScale.Y);

            m_OnAButtonDown1 = () => { OnAButtonDown(PlayerIndex.One); };
            m_OnAButtonDown2 = () => { OnAButtonDown(PlayerIndex.Two); };
            m_OnAButtonDown3 = () => { OnAButtonDown(PlayerIndex.Three); };
            m_OnAButtonDown4 = () => { OnAButtonDown(PlayerIndex.Four); };

            LoadIntervals();
        }

        public void UnloadContent()
        {
        }

        public void Enter()
        {
            // Only the fade-in is started here; Enter calls neither EnableKeys nor
            // AttachCard(true).
            m_FadeInInv.Play();
        }

        public void Leave()
        {
            m_FadeInInv.Stop();
            m_FadeOutInv.Stop();

            // Unregistering here stops A presses from reaching this state once it is left.
            DisableKeys();
            AttachCard(false);
        }

        public void EnableKeys()
        {
            // Each controller's A-down event is bound to its own stored delegate, which forwards
            // that controller's index to OnAButtonDown.
            ExSingleton<ExInput>.Instance.Register(PlayerIndex.One, Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown1);
            ExSingleton<ExInput>.Instance.Register(PlayerIndex.Two, Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown2);
            ExSingleton<ExInput>.Instance.Register(PlayerIndex.Three, Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown3);
            ExSingleton<ExInput>.Instance.Register(PlayerIndex.Four, Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown4);
        }

        public void DisableKeys()
        {
            ExSingleton<ExInput>.Instance.UnRegister(PlayerIndex.One, Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown1);
            ExSingleton<ExInput>.Instance.UnRegister(PlayerIndex.Two, Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown2);
            ExSingleton<ExInput>.Instance.UnRegister(PlayerIndex.Three, Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown3);
            ExSingleton<ExInput>.Instance.UnRegister(PlayerIndex.Four, Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown4);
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

        private void GoToLoadingScreen()
        {
            // The switch to the loading state is requested by message rather than by calling the
            // state machine directly.
            ExSingleton<ExMessenger>.Instance.Send<string>("MSG_SET_STATE", "STATE_LOADING");
        }

        public void Update(GameTime time)
        { 
        }

        void OnAButtonDown(PlayerIndex index)
        {
			ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
            // Fade-in is stopped first, so a press while it is still running cuts it short before
            // the fade-out plays.
            m_FadeInInv.Stop();
            m_FadeOutInv.Play();
        }
    }
}
