/*
 * Holds the chapter and level counts, the interval between levels and a perfect-score value.
 */
using ExEngine;
using Microsoft.Xna.Framework.Content;

namespace GarteRio
{
    public struct GameContent
    {
        public int MAX_CHAPTER;
        public int MAX_LEVEL;
        public float LEVEL_INTERVAL;
        public int PERFECT_SCORE;
    }
}
