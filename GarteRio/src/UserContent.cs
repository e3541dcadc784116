/*
 * Player settings: LIFE, caps for level, bombs and shadows, a spawn delay, and vibration strengths
 * with durations.
 */
namespace GarteRio
{
    public struct UserContent
    {
        public int LIFE;
        public int MAX_LEVEL;
        public int MAX_BOMB;
        public int MAX_SHADOW;
        public float SPAWN_DELAY;
        /// <summary>
        /// LINE_VIBRATION has no matching duration field, unlike the two point vibrations that
        /// follow.
        /// </summary>
        public float LINE_VIBRATION;
        public float POINT_LESS_VIBRATION;
        public float POINT_LESS_DURATION;
        public float POINT_MORE_VIBRATION;
        public float POINT_MORE_DURATION;
    }
}
