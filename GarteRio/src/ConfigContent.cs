/*
 * Holds the window title and size, the world and level dimensions, and a global speed scale.
 */
using ExEngine;

namespace GarteRio
{
	public struct ConfigContent
	{
        public string WINDOW_TITLE;
	    public int WINDOW_WIDTH;
	    public int WINDOW_HEIGHT;
        public float WORLD_WIDTH;
        public float WORLD_HEIGHT;
        public float LEVEL_WIDTH;
        public float LEVEL_HEIGHT;
        public float SPEED_SCALE;
	}
}
