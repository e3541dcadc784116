using ExEngine;

namespace GarteRio
{
    partial class ChapterIntro
    {
        private void LoadIntervals()
        {
            // The intro ends black; Game fades the level in on MSG_CHAPTER_INTRO_END.
            m_FadeOutInv = new ExSequence(
                new ExFuncInterval(DisableKeys),
                new ExFuncInterval<float>(ScreenFaderEffect.Instance.FadeOut, WAIT_TIME),
                new ExWaitInterval(WAIT_TIME),
                new ExFuncInterval<bool>(Show, false),
                new ExFuncInterval(SendIntroEnd));

            // A skips only once the card has faded in; without it the card shows for SHOW_TIME.
            m_FadeInInv = new ExSequence(
                new ExFuncInterval(SendIntroStart),
                new ExFuncInterval<bool>(Show, true),
                new ExFuncInterval<float>(ScreenFaderEffect.Instance.FadeIn, WAIT_TIME),
                new ExWaitInterval(WAIT_TIME),
                new ExFuncInterval(EnableKeys),
                new ExWaitInterval(SHOW_TIME),
                m_FadeOutInv);
        }
    }
}
