/*
 * Pairs a duration with a keyframe list and exposes both read-only; the list is stored as given,
 * so later changes to it show through Keyframes.
 */
using System;
using System.Collections.Generic;

namespace ExEngine
{
    public class ExAnimationClipOld
    {
        private TimeSpan durationValue;
        private IList<ExKeyframeOld> keyframesValue;

        public System.TimeSpan Duration
        {
            get { return durationValue; }
        }

        public IList<ExKeyframeOld> Keyframes
        {
            get { return keyframesValue; }
        }

        public ExAnimationClipOld(TimeSpan duration, IList<ExKeyframeOld> keyframes)
        {
            durationValue = duration;
            keyframesValue = keyframes;
        }
    }
}
