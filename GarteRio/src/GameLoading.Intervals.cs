using ExEngine;

namespace GarteRio
{
    partial class GameLoading
    {
        private void LoadIntervals()
        {
            m_FadeOutInv = new ExSequence(
                new ExFuncInterval<float>(ExSingleton<ScreenFaderEffect>.Instance.FadeOut, FADE_TIME),
                new ExWaitInterval(FADE_TIME),
                new ExFuncInterval<bool>(AttachCard, false),
                new ExFuncInterval(GoToGame));

            // The game is loaded behind the card once the screen has faded in; the first level
            // then loads on LevelMan's thread while the screen fades out.
            m_FadeInInv = new ExSequence(
                new ExFuncInterval<bool>(AttachCard, true),
                new ExFuncInterval<float>(ExSingleton<ScreenFaderEffect>.Instance.FadeIn, FADE_TIME),
                new ExWaitInterval(FADE_TIME),
                new ExFuncInterval(m_Game.LoadContent),
                new ExFuncInterval(StartLoadLevel),
                m_FadeOutInv);
        }
    }
}
