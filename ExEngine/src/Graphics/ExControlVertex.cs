/*
 * Bundles a control point and its tangent vector into one value type; the constructor only copies
 * both given vectors into the public fields.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine.Graphics
{
    /// <summary>
    /// Points used to control curves.
    /// </summary>
    public struct ExControlVertex
    {
        public Vector3 ControlPoint;
        public Vector3 TangentVector;

        public ExControlVertex(Vector3 controlPoint, Vector3 tangentVector)
        {
            this.ControlPoint = controlPoint;
            this.TangentVector = tangentVector;
        }
    }
}
