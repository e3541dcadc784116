/*
 * A plain record of level settings with public fields and no logic, so nothing checks
 * NUM_ENEMY_GEN against the LIST_ENEMY_GEN count.
 */
using System.Collections.Generic;

namespace GarteRio
{
    public struct LevelContent
    {
        public float TIME_LIMIT;
        public string MAP;
        public float MAX_EP;
        public int NUM_ENEMY_GEN;
        public List<string> LIST_ENEMY_GEN;
    }
}
