/*
 * A scene node that owns a vertex buffer, an index buffer and a vertex declaration, and draws them
 * as indexed primitives with the node's effect. Loaded meshes come in through the internal
 * constructor with buffers already built. Subclasses use the protected constructor and must then
 * call CreateVertexBuffer, set the vertex data, call CreateIndexBuffer and set the index data
 * before Draw. The index setters recompute primitiveCount from the number of indices and
 * primitiveType, so the primitive type must already be fixed. Clone copies references, so a clone
 * draws from the same GPU buffers as its source.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using ExEngine.Graphics;

namespace ExEngine.SceneGraph
{
    /// <summary>
    /// This class represent 3D geometry rendering primitive.
    /// </summary>
    public class ExModelNode : ExRenderNode
    {
        /// <summary>
        /// The count handed to DrawIndexedPrimitives. The index setters overwrite it with a value
        /// derived from the index count.
        /// </summary>
        private int primitiveCount;
        private int vertexCount;
        /// <summary>
        /// Bytes per vertex, used as the stream stride in Draw.
        /// </summary>
        private int vertexStride;
        private PrimitiveType primitiveType;
        private VertexDeclaration vertexDeclaration;
        private VertexBuffer vertexBuffer;
        private IndexBuffer indexBuffer;

        public int PrimitiveCount
        {
            get
            {
                return primitiveCount;
            }
        }

        public int VertexCount
        {
            get
            {
                return vertexCount;
            }
        }

        public int VertexStride
        {
            get
            {
                return vertexStride;
            }
        }

        public PrimitiveType PrimitiveType
        {
            get
            {
                return primitiveType;
            }
        }

        public VertexDeclaration VertexDeclaration
        {
            get
            {
                return vertexDeclaration;
            }
        }

        public VertexBuffer VertexBuffer
        {
            get
            {
                return vertexBuffer;
            }
        }

        public IndexBuffer IndexBuffer
        {
            get
            {
                return indexBuffer;
            }
        }

        public Vector4 ColorTint
        {
            get
            {
                // Looks the parameter up by semantic on every get and set, so the node's effect
                // must declare a COLORTINT parameter.
                EffectParameter parameter = GetParameterBySemantic("COLORTINT");
                return parameter.GetValueVector4();
            }
            set
            {
                EffectParameter parameter = GetParameterBySemantic("COLORTINT");
                parameter.SetValue(value);
            }
        }

        public Vector4 ColorScale
        {
            get
            {
                // Same lookup as ColorTint, but for the COLORSCALE semantic.
                EffectParameter parameter = GetParameterBySemantic("COLORSCALE");
                return parameter.GetValueVector4();
            }
            set
            {
                EffectParameter parameter = GetParameterBySemantic("COLORSCALE");
                parameter.SetValue(value);
            }
        }

        /// <summary>
        /// Cloning constructor.
        /// </summary>
        /// <param name="node">Node to be cloned.</param>
        internal ExModelNode(ExModelNode node)
            : base(node)
        {
            // Copies the buffer and declaration references, not their contents. Changing data
            // through one node's buffers therefore changes what both nodes draw.
            this.primitiveCount = node.PrimitiveCount;
            this.vertexCount = node.VertexCount;
            this.vertexStride = node.VertexStride;
            this.vertexDeclaration = node.VertexDeclaration;
            this.vertexBuffer = node.VertexBuffer;
            this.indexBuffer = node.IndexBuffer;
            this.primitiveType = node.PrimitiveType;
        }

        /// <summary>
        /// This is the mesh node constructor.
        /// </summary>
        /// <param name="name">Node name.</param>
        /// <param name="triangleCount">Number of triangle data to be rendered.</param>
        /// <param name="vertexCount">Number of vertex data used.</param>
        /// <param name="vertexStride">Size of one vertex data type in bytes.</param>
        /// <param name="vertexDeclaration">Data format of vertex.</param>
        /// <param name="vertexBuffer">D3D resource of vertices.</param>
        /// <param name="indexBuffer">D3D resource of indices.</param>
        /// <param name="effect">Shader effect.</param>
        internal ExModelNode(string name, int triangleCount, int vertexCount, int vertexStride,
            VertexDeclaration vertexDeclaration,
            VertexBuffer vertexBuffer, IndexBuffer indexBuffer, Effect effect)
            :
         base(name, effect)
        {
            // A mesh from this constructor is always a triangle list, and triangleCount is used
            // directly as the primitive count.
            this.primitiveCount = triangleCount;
            this.vertexCount = vertexCount;
            this.vertexStride = vertexStride;
            this.vertexDeclaration = vertexDeclaration;
            this.vertexBuffer = vertexBuffer;
            this.indexBuffer = indexBuffer;
            this.primitiveType = PrimitiveType.TriangleList;
        }

        /// <summary>
        /// This is for custom use to construct own ExModelNode .
        /// </summary>
        /// <param name="name">Node name.</param>
        /// <param name="primitiveType">The type of primitive to render .</param>
        /// <param name="effect">Shader effect .</param>
        protected ExModelNode(string name, PrimitiveType primitiveType, Effect effect)
            : base(name, effect)
        {
            // Counts stay zero and the buffers stay null until the Create and Set methods are
            // called, so Draw must not run before then.
            this.primitiveType = primitiveType;
        }

        public override ExNode Clone()
        {
            ExModelNode clone = new ExModelNode(this);
            return clone;
        }

        protected void CreateVertexBuffer(BufferUsage usage,
            VertexElement[] elements, int vertexCount, int vertexStride)
        {
            // The buffer size is count times stride; for example, 24 vertices of 32 bytes give 768
            // bytes.
            int sizeInBytes = vertexCount * vertexStride;
            vertexBuffer = new VertexBuffer(ExSingleton<ExGraphics>.Instance.GraphicsDevice,
                sizeInBytes, BufferUsage.WriteOnly);
            vertexDeclaration = new VertexDeclaration(ExSingleton<ExGraphics>.Instance.GraphicsDevice, elements);
            this.vertexCount = vertexCount;
            this.vertexStride = vertexStride;
        }

        /// <summary>
        /// Create a vertex buffer for this node .
        /// </summary>
        /// <param name="vertexType">Type of vertex ex. VertexPositionNormalTexture </param>
        /// <param name="elementCount"></param>
        /// <param name="usage"></param>
        /// <param name="elements"></param>
        /// <param name="vertexCount"></param>
        /// <param name="vertexStride"></param>
        protected void CreateVertexBuffer(Type vertexType, int elementCount, BufferUsage usage,
            VertexElement[] elements, int vertexCount, int vertexStride)
        {
            // Sizes the buffer by vertex type and element count, and records vertexCount and
            // vertexStride separately, for Draw to use.
            vertexBuffer = new VertexBuffer(ExSingleton<ExGraphics>.Instance.GraphicsDevice, vertexType,
                elementCount, usage);
            vertexDeclaration = new VertexDeclaration(ExSingleton<ExGraphics>.Instance.GraphicsDevice, elements);
            this.vertexCount = vertexCount;
            this.vertexStride = vertexStride;
        }

        protected void SetVertexBufferData<T>(T[] data) where T : struct
        {
            vertexBuffer.SetData<T>(data);
        }

        protected void SetVertexBufferData<T>(T[] data, int startIndex,
            int elementCount) where T : struct
        {
            vertexBuffer.SetData<T>(data, startIndex, elementCount);
        }

        protected void SetVertexBufferData<T>(int offsetInBytes, T[] data, int startIndex,
            int elementCount, int vertexStride) where T : struct
        {
            vertexBuffer.SetData<T>(offsetInBytes, data, startIndex, elementCount, vertexStride);
        }

        protected void CreateIndexBuffer(int sizeInBytes, BufferUsage usage,
            IndexElementSize elementSize)
        {
            indexBuffer = new IndexBuffer(ExSingleton<ExGraphics>.Instance.GraphicsDevice,
                sizeInBytes, usage, elementSize);
        }

        protected void CreateIndexBuffer(Type indexType, int elementCount, BufferUsage usage)
        {
            indexBuffer = new IndexBuffer(ExSingleton<ExGraphics>.Instance.GraphicsDevice,
                indexType, elementCount, usage);
        }

        protected void SetIndexBufferData<T>(T[] data) where T : struct
        {
            indexBuffer.SetData<T>(data);
            // Derives the primitive count from the full array length and the current
            // primitiveType, so the array must hold exactly the indices to draw.
            primitiveCount = ExUtility.PrimitiveCount(data.Length, primitiveType);
        }

        protected void SetIndexBufferData<T>(T[] data, int startIndex,
            int elementCount) where T : struct
        {
            indexBuffer.SetData<T>(data, startIndex, elementCount);
            // Only elementCount indices count toward primitives, not the whole array.
            primitiveCount = ExUtility.PrimitiveCount(elementCount, primitiveType);
        }

        /// <summary>
        /// Writes indices at a byte offset, but still sets primitiveCount from this call's
        /// elementCount alone, so an index buffer filled in several pieces ends up counting only
        /// the last piece.
        /// </summary>
        public void SetData<T>(int offsetInBytes, T[] data, int startIndex,
            int elementCount) where T : struct
        {
            indexBuffer.SetData<T>(offsetInBytes, data, startIndex, elementCount);
            primitiveCount = ExUtility.PrimitiveCount(elementCount, primitiveType);
        }

        public override void Apply(GameTime gameTime, ExSceneGraphFunctor func)
        {
            // Passes the node to the functor as an ExModelNode, so the functor's handling for this
            // node type is the one called.
            func.Apply(gameTime, this);
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice device = ExSingleton<ExGraphics>.Instance.GraphicsDevice;

            // The declaration, stream 0 with the stored stride, and the index buffer must all be
            // bound before the draw call reads them.
            device.VertexDeclaration = vertexDeclaration;
            device.Vertices[0].SetSource(vertexBuffer, 0, vertexStride);
            device.Indices = indexBuffer;
            // Draws from index 0 with no vertex offset, spanning vertices 0 to vertexCount − 1,
            // and drawing primitiveCount primitives of primitiveType.
            device.DrawIndexedPrimitives(primitiveType, 0, 0, vertexCount, 0, primitiveCount);
        }
    }
}
