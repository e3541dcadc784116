/*
 * Scene-graph node that draws a fixed-capacity array of colored vertices with an embedded effect
 * loaded by the content singleton. Vertices are appended with AddVertex or edited in place by
 * index, and Draw sends the array to the device with a primitive count derived from how many have
 * been appended. ColorTint and ColorScale hide the base properties and read or write effect
 * parameters looked up by semantic name.
 */
using ExEngine.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine.SceneGraph
{
    public class ExPrimitiveNode : ExRenderNode
    {
        /// <summary>
        /// The capacity is fixed at construction; appending past it throws
        /// IndexOutOfRangeException.
        /// </summary>
        private VertexPositionColor[] vertices;
        private VertexDeclaration vertexDeclaration;
        private PrimitiveType primitiveType;
        /// <summary>
        /// Count of vertices appended so far. Only this count feeds the primitive count, so slots
        /// written by index beyond it are not drawn.
        /// </summary>
        private int vertexCount;

        public VertexPositionColor this[int index]
        {
            get { return vertices[index]; }
            set { vertices[index] = value; }
        }

        /// <summary>
        /// This hides the base property with new, so code holding an ExRenderNode reference reaches
        /// the base version, not these effect parameters.
        /// </summary>
        public new Vector4 ColorTint
        {
            get
            {
                EffectParameter ep = GetParameterBySemantic("COLORTINT");
                return ep.GetValueVector4();
            }
            set
            {
                EffectParameter ep = GetParameterBySemantic("COLORTINT");
                ep.SetValue(value);
            }
        }

        public new Vector4 ColorScale
        {
            get
            {
                EffectParameter ep = GetParameterBySemantic("COLORSCALE");
                return ep.GetValueVector4();
            }
            set
            {
                EffectParameter ep = GetParameterBySemantic("COLORSCALE");
                ep.SetValue(value);
            }
        }

        public ExPrimitiveNode(string nodeName, int totalVertexCount, PrimitiveType primitiveType)
            : base(nodeName)
        {
            vertices = new VertexPositionColor[totalVertexCount];
            vertexCount = 0;
            // The declaration needs the graphics singleton's device when the node is built, so
            // graphics has to be initialized before any primitive node is created.
            vertexDeclaration = new VertexDeclaration(ExSingleton<ExGraphics>.Instance.GraphicsDevice, 
                VertexPositionColor.VertexElements);

            Effect = ExSingleton<ExContent>.Instance.LoadEmbeddedEffect("ExPrimitiveNode", true);
            this.primitiveType = primitiveType;
        }

        public override void Apply(GameTime gameTime, ExSceneGraphFunctor func)
        {
            // Passing this, typed as ExPrimitiveNode, lets overload resolution pick the functor's
            // Apply for this node type.
            func.Apply(gameTime, this);
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice device = ExSingleton<ExGraphics>.Instance.GraphicsDevice;

            // The declaration is set right before drawing so the device reads position and color
            // from each vertex.
            device.VertexDeclaration = vertexDeclaration;
            device.DrawUserPrimitives(primitiveType, vertices, 0, ExUtility.PrimitiveCount(vertexCount, primitiveType));
        }

        public void AddVertex(VertexPositionColor vertex)
        {
            // Post-increment writes at the current count and then advances it, so vertices fill
            // the array in the order they are added.
            vertices[vertexCount++] = vertex;
        }

        /// <summary>
        /// Edits a slot in place without changing vertexCount; the index may be any slot within
        /// capacity.
        /// </summary>
        public void SetVertexPos(int index, Vector3 v)
        {
            vertices[index].Position = v;
        }

        public Vector3 GetVertexPos(int index)
        {
            return vertices[index].Position;
        }

        public void SetVertexColor(int index, Color color)
        {
            vertices[index].Color = color;
        }

        public Color GetVertexColor(int index)
        {
            return vertices[index].Color;
        }
    }
}
