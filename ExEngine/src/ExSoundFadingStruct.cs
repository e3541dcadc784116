using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace ExEngine
{
    /// <summary>
    /// Structure used to implement fading for sounds.
    /// </summary>
    internal struct ExSoundFadingStruct
    {
        /// <summary>
        /// The cue.
        /// </summary>
        public Cue sound;

        /// <summary>
        /// The variable that needs to be changed through time.
        /// </summary>
        public string variableName;

        /// <summary>
        /// The minimum to which the value needs to be set.
        /// </summary>
        public float minValue;

        /// <summary>
        /// The final value.
        /// </summary>
        public float maxValue;

        /// <summary>
        /// How much to add to the value at every frame.
        /// </summary>
        public float increase;

        /// <summary>
        /// How long it needs to take.
        /// </summary>
        public float duration;

        /// <summary>
        /// Wheater we are fading in our out.
        /// </summary>
        public bool fadeIn;

        /// <summary>
        /// Initializes a new instance of the ExSoundFadingStruct structure.
        /// </summary>
        /// <param name="sndName">Sound name.</param>
        /// <param name="varName">Sound variable name.</param>
        /// <param name="min">Copies min parameter to the correspondent field.</param>
        /// <param name="max">Copies max parameter to the correspondent field.</param>
        /// <param name="duration">Copies duration parameter to the correspondent field.</param>
        /// <param name="fadeIn">Copies fadeIn parameter to the correspondent field.</param>
        public ExSoundFadingStruct(Cue sndName, string varName, float min, float max, float duration, bool fadeIn)
        {
            this.variableName = varName;
            this.minValue = min;
            this.maxValue = max;
            this.duration = duration;
            this.fadeIn = fadeIn;

            // The step assumes 60 frames a second: a fade from 0 to 1 over 2 seconds adds 1/120
            // per frame. A duration of 0 gives an infinite or NaN step.
            this.increase = (maxValue - minValue) / (this.duration * 60.0f);
            sound = sndName;
        }
    }
}
