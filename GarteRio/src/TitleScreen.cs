/*
 * A state for the game's state machine that shows a full-screen title card, fades the screen in,
 * and waits for A on any of four pads, Enter, or a left mouse click. The first press records which
 * player pressed, plays the menu sound and runs the fade-out sequence. That sequence ends by
 * sending a message that sets the main-menu state. LoadContent must run before Enter, because it
 * builds the card, the per-pad handlers and both sequences. Leave stops both sequences, removes
 * the input handlers and detaches the card.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;

namespace GarteRio
{
    class TitleScreen : ExFSM.IState
    {
        ExTextureCardNode m_Card;
        ExSequence m_FadeInInv;
        ExSequence m_FadeOutInv;

        public void LoadContent()
        {
            Texture2D texture = ExSingleton<ExContent>.Instance.Load<Texture2D>("Images\\UI\\titleScreenHD");
            m_Card = new ExTextureCardNode(texture);
            m_Card.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            m_Card.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
            Vector2 scale = StateUtil.CalculateScale(texture);
            m_Card.SetLocalScaleX(scale.X);
            m_Card.SetLocalScaleY(scale.Y);
            
            // Each pad keeps its own stored delegate so that UnRegister gets the same instance
            // that was registered. The Enter key reuses player one's.
            m_OnAButtonDown1 = () => { this.OnAButtonDown(PlayerIndex.One); };
            m_OnAButtonDown2 = () => { this.OnAButtonDown(PlayerIndex.Two); };
            m_OnAButtonDown3 = () => { this.OnAButtonDown(PlayerIndex.Three); };
            m_OnAButtonDown4 = () => { this.OnAButtonDown(PlayerIndex.Four); };
            LoadIntervals();
        }

        public void UnloadContent()
        {
        }

        void LoadIntervals()
        {
            // Attach the card, register input, then start a one-second fade-in.
            m_FadeInInv = new ExSequence(
                    new ExFuncInterval<bool>(AttachCard, true),
                    new ExFuncInterval(EnableKeys),
                    new ExFuncInterval<float>(ScreenFaderEffect.Instance.FadeIn, 1.0f)
                );

            // Input is removed first so further pad presses cannot restart this sequence. The
            // one-second wait spans the one-second FadeOut, so the card is detached and the state
            // changed only after the fade has run.
            m_FadeOutInv = new ExSequence(
                        new ExFuncInterval(DisableKeys),
                        new ExFuncInterval<float>(ScreenFaderEffect.Instance.FadeOut, 1.0f),
                        new ExWaitInterval(1.0f),
                        new ExFuncInterval<bool>(AttachCard, false),
                        new ExFuncInterval(GoToMainMenu)
                );
        }

        public void Enter()
        {
            m_FadeInInv.Play();
        }

        /// <summary>
        /// Undoes whatever Enter or a press started, whatever point the sequences reached.
        /// </summary>
        public void Leave()
        {
            m_FadeInInv.Stop();
            m_FadeOutInv.Stop();
            DisableKeys();
            AttachCard(false);
        }

        void AttachCard(bool attach)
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

        void GoToMainMenu()
        {
            ExSingleton<ExMessenger>.Instance.Send<String>("MSG_SET_STATE", "STATE_MAINMENU");
        }

        void EnableKeys()
        {
            ExSingleton<ExInput>.Instance.Register(PlayerIndex.One, Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown1);
            ExSingleton<ExInput>.Instance.Register(PlayerIndex.Two, Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown2);
            ExSingleton<ExInput>.Instance.Register(PlayerIndex.Three, Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown3);
            ExSingleton<ExInput>.Instance.Register(PlayerIndex.Four, Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown4);
            ExSingleton<ExInput>.Instance.Register(Keys.Enter, ExInput.HandlerType.Down, m_OnAButtonDown1);
        }

        void DisableKeys()
        {
            ExSingleton<ExInput>.Instance.UnRegister(PlayerIndex.One, Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown1);
            ExSingleton<ExInput>.Instance.UnRegister(PlayerIndex.Two, Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown2);
            ExSingleton<ExInput>.Instance.UnRegister(PlayerIndex.Three, Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown3);
            ExSingleton<ExInput>.Instance.UnRegister(PlayerIndex.Four, Buttons.A, ExInput.HandlerType.Down, m_OnAButtonDown4);
            ExSingleton<ExInput>.Instance.UnRegister(Keys.Enter, ExInput.HandlerType.Down, m_OnAButtonDown1);
        }

        public void Update(GameTime time)
        {
            // Mouse clicks are polled every frame instead of registered, and count as player one.
            if (Main.IsMouseLeftClicked())
            {
                OnAButtonDown(PlayerIndex.One);
            }
        }

        void OnAButtonDown(PlayerIndex index)
        {
            // The pad that pressed becomes the active user index.
            User.Index = index;
            ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.MENU_PRESS);
            // Stops the fade-in in case the press comes before it has finished.
            m_FadeInInv.Stop();
            m_FadeOutInv.Play();
        }

        Action m_OnAButtonDown1;
        Action m_OnAButtonDown2;
        Action m_OnAButtonDown3;
        Action m_OnAButtonDown4;
    }
}
