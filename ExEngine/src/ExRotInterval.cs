/*
 * Interpolates a node's local rotation vector from start to end over the given time, passing each
 * value to SetLocalRotate.
 */
using System;

using Microsoft.Xna.Framework;

using ExEngine.SceneGraph;

namespace ExEngine
{
    public class ExRotInterval : ExLerpVector3
    {
        public ExRotInterval(ExNode model, float time, Vector3 start, Vector3 end)
            : base(new Action<Vector3>(model.SetLocalRotate), time, start, end)
        { }
    }
}
