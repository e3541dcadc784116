using ExEngine;

namespace GarteRio
{
    partial class ChapterOutro
    {
        private void LoadIntervals()
        {
            m_FadeOutInv = new ExSequence(
                new ExFuncInterval(DisableKeys),
                new ExFuncInterval<float>(ScreenFaderEffect.Instance.FadeOut, WAIT_TIME),
                new ExWaitInterval(WAIT_TIME),
                new ExFuncInterval<bool>(Show, false),
                new ExFuncInterval(SendOutroEnd));

            // The level fades to black before the card fades in; A is taken once it is shown.
            m_FadeInInv = new ExSequence(
                new ExFuncInterval(SendOutroStart),
                new ExFuncInterval<float>(ScreenFaderEffect.Instance.FadeOut, WAIT_TIME),
                new ExWaitInterval(WAIT_TIME),
                new ExFuncInterval<bool>(Show, true),
                new ExFuncInterval<float>(ScreenFaderEffect.Instance.FadeIn, WAIT_TIME),
                new ExWaitInterval(WAIT_TIME),
                new ExFuncInterval(EnableKeys),
                new ExWaitInterval(SHOW_TIME),
                m_FadeOutInv);

            // The last chapter runs the same fades under the final music, so a skip that stops
            // m_FadeInInv ends this one too.
            m_FadeInFinalInv = new ExSequence(
                new ExFuncInterval(FadeInFinalBGM),
                m_FadeInInv);
        }
    }
}
