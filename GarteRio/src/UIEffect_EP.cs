/*
 * Flies a 2D energy-point card from the screen position of a world point to the energy bar, while
 * the fourth component of its colour scale drops from 1 to 0.4. Play scales both endpoints by the
 * window scale, gives both lerps the same duration, and starts a sequence that shows the card,
 * runs the move and fade in parallel, then hides it. IsWaiting reports true once that sequence has
 * stopped.
 */
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GarteRio
{
    class UIEffect_EP : GameEffect
    {
        EPflying2UIeffect m_epEffect;
        ExInterval m_FlyInv;
        ExLerpVector3 m_FlyInterpolateInv;
        ExLerpVector4 m_FadeOutFlyingInterpolate;

        public override bool IsWaiting() { return m_FlyInv.GetStatus() == ExInterval.Status.Stop; }

        public UIEffect_EP()
        {
            m_epEffect = new EPflying2UIeffect();
            LoadFlyInterval();
        }

        public void Play(Vector3 rootPos, float flyingTime, float epValue)
        {
            Vector3 pos2D = m_epEffect.GetEP2Dpos(rootPos);
            Vector3 ended = GameUI.GetEPBarPos();
            float res;
            Vector2 scale = StateUtil.CalculateScale(Config.WINDOW_WIDTH, Config.WINDOW_HEIGHT, out res);

            // Both X and Y of the start and of the target are scaled by the window scale.
            pos2D.X = pos2D.X * scale.X;
            pos2D.Y = pos2D.Y * scale.Y;
            ended.X = ended.X * scale.X;
            ended.Y = ended.Y * scale.Y;

            m_FlyInterpolateInv.Start = pos2D;
            m_FlyInterpolateInv.End = ended;
            m_FlyInterpolateInv.Time = flyingTime;
            m_FadeOutFlyingInterpolate.Time = flyingTime;

            // Places the card at the start point before it is shown at the next line, so it does
            // not appear at its last position.
            m_epEffect.m_Card.SetLocalTranslate(pos2D);
            m_epEffect.SetScale(epValue);

            m_epEffect.Show(true);
            m_FlyInv.Play();
        }

        public override void Stop()
        {
            // Stopping skips the sequence's final hide step, so the card is hidden here directly.
            m_FlyInv.Stop();
            m_epEffect.Show(false);
        }

        private void LoadFlyInterval()
        {
            // Created with zero duration and endpoints, which Play fills in before each flight.
            m_FlyInterpolateInv = new ExLerpVector3(FlyEPToUIbar, 0, Vector3.Zero, Vector3.Zero);
            m_FadeOutFlyingInterpolate = new ExLerpVector4(FadeOutFlyingEP, 0, new Vector4(1, 1, 1, 1), new Vector4(1, 1, 1, 0.4f));

            m_FlyInv = new ExSequence(
                new ExFuncInterval<bool>(m_epEffect.Show, true),
                new ExParallel(m_FlyInterpolateInv, m_FadeOutFlyingInterpolate),
                new ExFuncInterval<bool>(m_epEffect.Show, false));
        }

        void FlyEPToUIbar(Vector3 newPos)
        {
            m_epEffect.m_Card.SetLocalTranslate(newPos);
        }

        void FadeOutFlyingEP(Vector4 newScale)
        {
            m_epEffect.m_Card.ColorScale = newScale;
        }
    }
}
