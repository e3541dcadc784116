/*
 * Holds one named animation of fixed duration as keyframe lists keyed by node name, and rebuilds
 * it from XNA content data. Read takes values from the stream in a fixed order: clip name,
 * duration, channel count, then for each channel a node name, a frame count and that many
 * keyframes through ExKeyframe.Read. It passes the finished dictionary to the internal
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace ExEngine.Animation
{
    /// <summary>
    /// Provides a clip of animation.
    /// </summary>
    public class ExAnimationClip
    {
        private readonly String name;
        private readonly TimeSpan duration;
        /// <summary>
        /// Keyframe lists keyed by node name; the Channels property returns this same dictionary,
        /// so changes made through it alter the clip.
        /// </summary>
        private readonly Dictionary<String, List<ExKeyframe>> channels;

        /// <summary>
        /// The name of this ExAnimationClip.
        /// </summary>
        public String Name
        {
            get { return name; }
        }

        /// <summary>
        /// Total length of the ExAnimationClip.
        /// </summary>
        public TimeSpan Duration
        {
            get { return duration; }
        }

        /// <summary>
        /// List of ExKeyframes in the ExAnimationClip.
        /// </summary>
        public Dictionary<String, List<ExKeyframe>> Channels
        {
            get { return channels; }
        }

        internal ExAnimationClip(String name, TimeSpan duration, Dictionary<String,
                                   List<ExKeyframe>> channels)
        {
            this.name = name;
            this.duration = duration;
            this.channels = channels;
        }

        /// <summary>
        /// The read order must match the order in which the content data was written, or every
        /// later value is misread.
        /// </summary>
        internal static ExAnimationClip Read(ContentReader input)
        {
            String name = input.ReadString();

            TimeSpan duration = input.ReadObject<TimeSpan>();
            int numChannels = input.ReadInt32();

            // The capacity comes from the stream, and a negative count makes the Dictionary
            // constructor throw ArgumentOutOfRangeException.
            Dictionary<String, List<ExKeyframe>>
                channels = new Dictionary<string, List<ExKeyframe>>(numChannels);

            for (int i = 0; i < numChannels; i++)
            {
                String nodeName = input.ReadString();
                int numFrames = input.ReadInt32();
                List<ExKeyframe> keyframes = new List<ExKeyframe>(numFrames);
                for (int t = 0; t < numFrames; t++)
                {
                    keyframes.Add(ExKeyframe.Read(input));
                }
                // Dictionary.Add throws ArgumentException on a repeated key, so node names must be
                // unique within one clip.
                channels.Add(nodeName, keyframes);
            }

            return new ExAnimationClip(name, duration, channels);
        }
    }
}
