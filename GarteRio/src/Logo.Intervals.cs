using ExEngine;

namespace GarteRio
{
    partial class Logo
    {
        /// <summary>
        /// Seconds the logo stays fully shown before it fades out by itself.
        /// </summary>
        const float SHOW_TIME = 2.0f;

        void LoadIntervals()
        {
            // Keys are disabled first so a second press cannot restart the fade-out; the loading
            // screen is requested once the screen is black and the card removed.
            m_FadeOutInv = new ExSequence(
                new ExFuncInterval(DisableKeys),
                new ExFuncInterval<float>(ExSingleton<ScreenFaderEffect>.Instance.FadeOut, 1.0f),
                new ExWaitInterval(1.0f),
                new ExFuncInterval<bool>(AttachCard, false),
                new ExFuncInterval(GoToLoadingScreen));

            // A press is accepted from the start of the fade-in; without one the logo fades out
            // after SHOW_TIME.
            m_FadeInInv = new ExSequence(
                new ExFuncInterval<bool>(AttachCard, true),
                new ExFuncInterval(EnableKeys),
                new ExFuncInterval<float>(ExSingleton<ScreenFaderEffect>.Instance.FadeIn, 1.0f),
                new ExWaitInterval(1.0f + SHOW_TIME),
                m_FadeOutInv);
        }
    }
}
