/*
 * FSM state that shows a saving card over a faded screen while game data is saved. LoadContent
 * must run before Enter, because it builds the card and both sequences. Enter plays the fade-in
 * sequence: attach the card, fade the screen in, wait, then call DataMan.SaveData. Update starts
 * the fade-out sequence only after the fade-in has stopped and DataMan reports complete. The
 * fade-out fades the screen, waits, detaches the card and sends MSG_SET_STATE with STATE_EXIT.
 * Leave stops both sequences and detaches the card.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;

namespace GarteRio
{
    internal class Saving : ExFSM.IState
    {
        private ExSequence m_FadeInInv;
        private ExSequence m_FadeOutInv;

        private ExTextureCardNode m_Card;

        // ------ constant------
        private const float FADE_TIME = 0.5f;
        // ------ initialize ------
        public void LoadContent()
        {
            LoadImage();
            LoadIntervals();
        }

        private void LoadImage()
        {
            var texture = ExSingleton<ExContent>.Instance.Load<Texture2D>("Images\\UI\\saving");
            m_Card = new ExTextureCardNode(texture);
            // The card is drawn with translucent blending and without depth testing, and it is
            // scaled from the texture by StateUtil.
            m_Card.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            m_Card.SetRenderState(ExRenderState.DepthBufferEnable, false);
            var scale = StateUtil.CalculateScale(texture);
            m_Card.SetLocalScaleX(scale.X);
            m_Card.SetLocalScaleY(scale.Y);
        }

        private void LoadIntervals()
        {
            m_FadeOutInv = new ExSequence(
                new ExFuncInterval<float>(ExSingleton<ScreenFaderEffect>.Instance.FadeOut, FADE_TIME),
                new ExWaitInterval(FADE_TIME),
                new ExFuncInterval<bool>(AttachCard, false),
                new ExFuncInterval(SendExit)
                );
            
            m_FadeInInv = new ExSequence(
                new ExFuncInterval<bool>(AttachCard, true),
                new ExFuncInterval<float>(ExSingleton<ScreenFaderEffect>.Instance.FadeIn, FADE_TIME),
                new ExWaitInterval(FADE_TIME),
                new ExFuncInterval(ExSingleton<DataMan>.Instance.SaveData)
                );
        }

        // ------ implements of IState ------
        public void Enter()
        {
            m_FadeInInv.Play();
        }

        public void Leave()
        {
            m_FadeInInv.Stop();
            m_FadeOutInv.Stop();
            // Detaching here removes the card even when the state is left partway through either
            // sequence.
            AttachCard(false);
        }

        public void Update(GameTime time)
        {
            // Checking the fade-out status keeps the sequence from being restarted each frame
            // while it is already running.
            if (m_FadeInInv.GetStatus() == ExInterval.Status.Stop &&
                ExSingleton<DataMan>.Instance.IsComplete &&
                m_FadeOutInv.GetStatus() == ExInterval.Status.Stop)
                m_FadeOutInv.Play();
        }

        // ------ action ------
        private void AttachCard(bool attach)
        {
            if(attach)
                ExScene.Render2d.AttachChild(m_Card);
            else
                ExScene.Render2d.DetachChild(m_Card);
        }

        private void SendExit()
        {
            ExSingleton<ExMessenger>.Instance.Send("MSG_SET_STATE", "STATE_EXIT");
        }
    }
}
