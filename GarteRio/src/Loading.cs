/*
 * Shows a loading card while DataMan loads saved data, then fades out and moves to the title
 * screen. Enter plays the fade-in sequence: it attaches the card, fades in, waits, and then starts
 * LoadData. Update waits until the fade-in has stopped, the data is complete and the fade-out is
 * idle. It then calls SendLoad, which broadcasts MSG_START_LOADING and plays the fade-out: fade,
 * wait, detach the cards, and request STATE_TITLESCREEN. Leave stops both sequences and detaches
 * the cards.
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
    class Loading : ExFSM.IState
    {
        /// <summary>
        /// Used both as the fade call's argument and as the wait after it.
        /// </summary>
        const float FADE_TIME = 0.5f;

        ExNode loadingRootNode;
        ExTextureCardNode m_Card;
        ExTextureCardNode m_Tips;

        ExSequence m_FadeInInv;
        ExSequence m_FadeOutInv;

        public void LoadContent()
        {
            // The root node stays attached to the 2D layer, and the cards are attached and
            // detached under it.
            loadingRootNode = new ExNode("loadingRootNode");
            ExScene.Render2d.AttachChild(loadingRootNode);

            Texture2D loadTex = ExSingleton<ExContent>.Instance.Load<Texture2D>("Images\\UI\\loadingHD");
            m_Card = new ExTextureCardNode(loadTex);
            m_Card.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            m_Card.SetRenderState(ExRenderState.DepthBufferEnable, false);

            Texture2D loadingTipTex = ExSingleton<ExContent>.Instance.Load<Texture2D>("Images\\UI\\loadingTips");
            m_Tips = new ExTextureCardNode(loadingTipTex, ExTextureCardHint.None, ExPivotHint.Center);
            m_Tips.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            m_Tips.SetRenderState(ExRenderState.DepthBufferEnable, false);

            // Only the background card is scaled to the screen; the tips card keeps its size
            // around its centre pivot.
            Vector2 scale = StateUtil.CalculateScale(loadTex);
            m_Card.SetLocalScaleX(scale.X);
            m_Card.SetLocalScaleY(scale.Y);

            LoadIntervals();
        }
        public void UnloadContent()
        {

        }
        private void LoadIntervals()
        {
            // The cards are detached only after the fade and wait, so they stay visible while the
            // screen fades out.
            m_FadeOutInv = new ExSequence(new ExFuncInterval<float>(ExSingleton<ScreenFaderEffect>.Instance.FadeOut, FADE_TIME)
                                            , new ExWaitInterval(FADE_TIME)
                                            , new ExFuncInterval<bool>(AttachCard, false)
                                            , new ExFuncInterval(GoToTitleScreen));

            // LoadData starts only after the fade-in has finished and its wait has passed.
            m_FadeInInv = new ExSequence(new ExFuncInterval<bool>(AttachCard, true)
                                            , new ExFuncInterval<float>(ExSingleton<ScreenFaderEffect>.Instance.FadeIn, FADE_TIME)
                                            , new ExWaitInterval(FADE_TIME)
                                            , new ExFuncInterval(ExSingleton<DataMan>.Instance.LoadData));
        }

        public void Enter()
        {
            m_FadeInInv.Play();
        }
        public void Leave()
        {
            m_FadeInInv.Stop();
            m_FadeOutInv.Stop();
            AttachCard(false);
        }
        public void Update(GameTime time)
        {
            // The fade-out sequence must already report Stop before SendLoad plays it. Once it
            // is playing, this condition stops holding, so SendLoad is not repeated every frame.
            if (m_FadeInInv.GetStatus() == ExInterval.Status.Stop && ExSingleton<DataMan>.Instance.IsComplete
                && m_FadeOutInv.GetStatus() == ExInterval.Status.Stop)
            {
                SendLoad();
            }
        }

        /// <summary>
        /// The tips card is shown only when no gamepad is connected at User.Index. Detaching
        /// removes both cards either way.
        /// </summary>
        private void AttachCard(bool attach)
        {
            if (attach)
            {
                loadingRootNode.AttachChild(m_Card);

                if (!GamePad.GetState(User.Index).IsConnected)
                    loadingRootNode.AttachChild(m_Tips);
            }
            else
            {
                loadingRootNode.DetachChild(m_Tips);
                loadingRootNode.DetachChild(m_Card);
            }
        }
        private void SendLoad()
        {
            ExSingleton<ExMessenger>.Instance.Send("MSG_START_LOADING");
            m_FadeOutInv.Play();
        }
        private void GoToTitleScreen()
        {
            ExSingleton<ExMessenger>.Instance.Send<string>("MSG_SET_STATE", "STATE_TITLESCREEN");
        }
    }
}
