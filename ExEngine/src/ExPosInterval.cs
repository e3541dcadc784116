/*
 * Uses the node's SetLocalTranslate as the Vector3 lerp action, so each interpolated position
 * moves that node.
 */
using Microsoft.Xna.Framework;
using ExEngine.SceneGraph;

namespace ExEngine
{
    public class ExPosInterval : ExLerpVector3
    {
        public ExPosInterval(ExNode model, float time, Vector3 start, Vector3 end) : base(model.SetLocalTranslate, time, start, end)
        {
        }
    }
}
