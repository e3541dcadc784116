// Stand-in for XNA 3.1's Microsoft.Xna.Framework.GameTime, written from the project's calls.
using System;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        public GameTime()
        {
        }

        // Set by the stand-in's Game loop.
        public TimeSpan ElapsedGameTime { get; internal set; }
        public TimeSpan ElapsedRealTime { get; internal set; }
        public TimeSpan TotalGameTime { get; internal set; }
    }
}
