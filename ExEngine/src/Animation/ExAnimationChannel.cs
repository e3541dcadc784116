using System;
using System.Collections.Generic;

namespace ExEngine.Animation
{
    public class ExAnimationChannel
    {
        /// <summary>
        /// Q: What does this function do?
        /// A: Returns the index of the interval in which the time falls
        /// Example: Array = [0.0, 100.0, 200.0, 300.0, 400.0, 500.0]
        ///          Input => 490, Output => 4 ===> 490 falls in the interval [400.0, 500.0]
        /// Example: Array = [0.0, 100.0, 200.0, 300.0, 400.0, 500.0]
        ///          Input => 20, Output => 0 ===> 20 falls in the interval [0.0, 100.0]
        /// Example: Array = [0.0, 100.0, 200.0, 300.0, 400.0, 500.0]
        ///          Input => 100, Output => 1 ===> 100 falls in the interval [100.0, 200.0]
        /// Example: Array = [0.0, 100.0, 200.0, 300.0, 400.0, 500.0]
        ///          Input => 120, Output => 1 ===> 120 falls in the interval [100.0, 200.0]
        /// </summary>
        public static int GetKeyframeIndexByTime(List<ExKeyframe> animationChannel, ref TimeSpan time)
        {
            // An empty channel has no keyframe to return, so it throws.
            if (animationChannel.Count == 0)
            {
                throw new InvalidOperationException("Empty Channel");
            }
            int index = 0;
            int low = 0;
            int high = animationChannel.Count - 1;
            while (low <= high)
            {
                index = (low + high) / 2;

                if (animationChannel[index].Time < time)
                {
                    low = index + 1;
                }
                else if (animationChannel[index].Time > time)
                {
                    high = index - 1;
                }
                else
                {
                    // An exact match returns that keyframe, which is why 100 maps to index 1.
                    break;
                }
            }
            // When the search ends without a match, index may be the keyframe just after the time;
            // stepping back one gives the interval start. A time before the first keyframe yields
            // -1.
            if (animationChannel[index].Time > time)
            {
                index--;
            }

            return index;
        }

        /// <summary>
        /// Throws for an empty channel, and a time before the first keyframe gives index -1, which
        /// makes the list indexer throw.
        /// </summary>
        public static ExKeyframe GetKeyframeByTime(List<ExKeyframe> animationChannel, ref TimeSpan time)
        {
            int frameIndex = ExAnimationChannel.GetKeyframeIndexByTime(animationChannel, ref time);
            return animationChannel[frameIndex];
        }
    }
}
