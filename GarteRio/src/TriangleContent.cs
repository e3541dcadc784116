/*
 * Holds a MAX count and three timing values, with no logic.
 */
namespace GarteRio
{
    public struct TriangleContent
    {
        public int MAX;
        public float WAIT_TIME;
        public float MAP_WAIT_TIME;
        public float SHRINK_TIME;
    }
}
