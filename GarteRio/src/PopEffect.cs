/*
 * Shows a 2D atlas card that scales in with an overshoot, waits, scales out, and then detaches
 * itself. Play resets the scale, attaches the card to the 2D scene and starts one sequence. The
 * sequence ends with a call to Stop, which removes the card. m_Card is protected so that
 * subclasses can position it before playing.
 */
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;
using  ExEngine;
using ExEngine.Graphics;

namespace GarteRio
{
    public class PopEffect : GameEffect
    {
        protected ExAtlasCardNode m_Card;
        protected ExSequence m_PlayInv;

        /// <summary>
        /// True once the pop sequence has stopped, so the pool may hand the effect out again.
        /// </summary>
        public override bool IsWaiting()
        {
            return m_PlayInv.GetStatus() == ExInterval.Status.Stop;
        }

        public PopEffect(string atlasXML, string keyTexture, float time)
        {
            LoadImage(atlasXML, keyTexture);
            LoadInterval(time);
        }

        private void LoadImage(string atlasXML, string keyTexture)
        {
            var atlas = ExContent.Instance.Load<ExTextureAtlas>(atlasXML);
            m_Card = new ExAtlasCardNode(atlas, keyTexture, ExTextureCardHint.KeepSizeRender2d, ExPivotHint.Center);
            m_Card.SetAlphaBlending(ExAlphaBlendingMode.Translucent);
            m_Card.SetRenderState(ExRenderState.CullCounterClockwiseFace, false);
        }

        private void LoadInterval(float time)
        {
            // Scale goes from 0.001 to 1.1 over 0.1 s, then to 0.9 and to 1 over 0.025 s each, a
            // 0.15 s pop; z stays 1.
            ExInterval popIn = new ExSequence(
                new ExGenInterval<Vector3>(SetScale, .1f, new Vector3(0.001f, 0.001f, 1f), new Vector3(1.1f,1.1f,1f)),
                new ExGenInterval<Vector3>(SetScale, .025f, new Vector3(1.1f, 1.1f, 1f), new Vector3(0.9f, 0.9f, 1f)),
                new ExGenInterval<Vector3>(SetScale, .025f, new Vector3(0.9f, 0.9f, 1f), Vector3.One));

            // Scale rises to 1.1 over 0.05 s, then shrinks to zero over 0.2 s.
            ExInterval popOut = new ExSequence(
                new ExGenInterval<Vector3>(SetScale, .05f, Vector3.One, new Vector3(1.1f, 1.1f, 1f)),
                new ExGenInterval<Vector3>(SetScale, .2f, new Vector3(1.1f, 1.1f, 1f), Vector3.Zero));
               

            // Total length is 0.15 + time + 0.25 seconds; for example, 1.4 s when time is 1.
            m_PlayInv = new ExSequence(
                popIn,
                new ExWaitInterval(time),
                popOut,
                new ExFuncInterval(() => Stop()));
        }

        private void SetScale(Vector3 start, Vector3 end, float t)
        {
            // SmoothStep eases t at both ends instead of interpolating linearly.
            m_Card.SetLocalScale(Vector3.SmoothStep(start, end, t));
        }

        public void Play()
        {
            // Resetting to zero keeps the card from showing at its last scale before the first
            // interval updates it.
            m_Card.SetLocalScale(0f);
            ExScene.Render2d.AttachChild(m_Card);
            m_PlayInv.Play();
        }

        public override void Stop()
        {
            m_PlayInv.Stop();

            ExScene.Render2d.DetachChild(m_Card);
        }

    }
}
