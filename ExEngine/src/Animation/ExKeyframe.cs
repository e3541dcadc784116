using System;
using Microsoft.Xna.Framework.Content;

namespace ExEngine.Animation
{
    /// <summary>
    /// The pose of one bone at one time of a channel.
    /// </summary>
    public class ExKeyframe
    {
        private TimeSpan time;
        private ExPose pose;

        public TimeSpan Time
        {
            get { return time; }
        }

        public ExPose Pose
        {
            get { return pose; }
        }

        public ExKeyframe(TimeSpan time, ExPose pose)
        {
            this.time = time;
            this.pose = pose;
        }

        /// <summary>
        /// Reads the time, then the pose; the order must match the writer.
        /// </summary>
        public static ExKeyframe Read(ContentReader input)
        {
            TimeSpan time = input.ReadObject<TimeSpan>();
            ExPose pose = ExPose.Read(input);

            return new ExKeyframe(time, pose);
        }
    }
}
