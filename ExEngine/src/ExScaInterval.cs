using System;

using Microsoft.Xna.Framework;

using ExEngine.SceneGraph;

namespace ExEngine
{
    public class ExScaInterval : ExLerpVector3
    {
        /// <summary>
        /// Drives the node's local scale from start to end through SetLocalScale.
        /// </summary>
        public ExScaInterval(ExNode model, float time, Vector3 start, Vector3 end)
            : base(new Action<Vector3>(model.SetLocalScale), time, start, end)
        { }
    }
}
