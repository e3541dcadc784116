/*
 * Exposes the engine version as a public static string; it is an ordinary field rather than a
 * constant, so any code can reassign it.
 */
using System;


#region with Xna Using staements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

#region with ExEngine Using staements

using ExEngine.Graphics;
using ExEngine.SceneGraph;
using ExEngine.Helper;
using ExEngine.PostProcessor;

#endregion

namespace ExEngine
{
    public static class ExEngineInfo
    {
        public static string Version = "0.6.901.750";
    }
}
