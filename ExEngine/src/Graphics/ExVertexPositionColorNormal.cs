/*
 * Defines a vertex that carries position, packed color and normal in one stream. SizeInBytes and
 * the VertexElements offsets describe the memory layout and must stay in step with the field
 * order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine.Graphics
{
    public struct ExVertexPositionColorNormal
    {
        public Vector3 Position;
        public Color Color;
        public Vector3 Normal;
        public ExVertexPositionColorNormal(Vector3 position, Color color, Vector3 normal)
        {
            this.Position = position;
            this.Color = color;
            this.Normal = normal;
        }

        /// <summary>
        /// 28 is 12 bytes for the Vector3 position, plus 4 for the packed Color, plus 12 for the
        /// Vector3 normal.
        /// </summary>
        public const int SizeInBytes = 28;

        /// <summary>
        /// The offsets 0, 12 and 16 follow the field order, and all elements use stream 0.
        /// Reordering or resizing a field means updating these offsets and SizeInBytes together.
        /// </summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 16, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
        };
    }
}
