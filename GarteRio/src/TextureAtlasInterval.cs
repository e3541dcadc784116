/*
 * Interval that flips an atlas card through a list of texture names, showing each for
 * timeInBetween seconds while playing. Update drives CheckStop, which advances at most one image
 * per call however large the elapsed time is. Play, Loop and Stop each return the card to the
 * first image.
 */
using System;
using Microsoft.Xna.Framework;
using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;

namespace GarteRio
{
    class TextureAtlasInterval : ExInterval
    {
        ExAtlasCardNode card;
        String[] names;

        float timeInBetween;
        float remainTime;

        int currentIndex;

        public TextureAtlasInterval(ExAtlasCardNode card, float timeInBetween, String[] names)
        {
            this.card = card;
            this.names = names;
            this.timeInBetween = timeInBetween;

            // Selects names[0] immediately, so an empty names array throws here.
            Reset();
        }

        public void SetAnimImages(String[] names)
        {
            // Does not reset currentIndex, so the new list is used from the next image change.
            this.names = names;
        }

        private void Reset()
        {
            currentIndex = 0;
            remainTime = timeInBetween;

            card.SelectTexture(names[currentIndex]);
        }

        public override void Stop()
        {
            base.Stop();
            Reset();
        }

        public override void Play()
        {
            base.Play();
            Reset();
        }

        public override void Loop()
        {
            base.Loop();
            Reset();
        }

        private void CheckStop(float elapsed)
        {
            remainTime -= elapsed;

            // Any overshoot is dropped. With timeInBetween 0.1 and 0.016 s frames, remainTime
            // reaches -0.012 on the seventh frame and is set back to 0.1, not 0.088.
            if (remainTime <= 0)
            {
                remainTime = timeInBetween;
                ++currentIndex;

                // Past the last name (index 3 of three names), Loop or Stop resets to names[0]
                // instead of selecting, so each cycle ends back on the first image.
                if (currentIndex >= names.Length)
                {
                    if (loop)
                    {
                        Loop();
                    }
                    else
                    {
                        Stop();
                    }

                    return;
                }

                card.SelectTexture(names[currentIndex]);
            }
        }

        public override ExTask.ReturnType Update(GameTime time)
        {
            switch (this.status)
            {
                case Status.Play:
                    CheckStop((float)time.ElapsedGameTime.TotalSeconds);
                    break;
                case Status.Stop:
                case Status.Pause:
                    return ExTask.ReturnType.Continue;
                // Stop and Pause keep the task alive without advancing, and any other status ends
                // it.
                default:
                    return ExTask.ReturnType.Done;
            }

            return ExTask.ReturnType.Continue;
        }
    }
}
