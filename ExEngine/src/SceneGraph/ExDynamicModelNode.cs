#region Using Directives
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine.Graphics;
#endregion

namespace ExEngine.SceneGraph
{
    /// <summary>
    /// A vertex structure with Position, Velocity and Random as elements.
    /// </summary>
    public struct ExMeshSpriteVertex
    {
        /// <summary>
        /// Size of the RenderVertex format, in bytes.
        /// </summary>
        public const int
            SizeInBytes = (3 + 3 + 1 + 2 + 1) * sizeof(float);

        /// <summary>
        /// Position of the vertex, in object coordinates.
        /// </summary>
        public Vector3 Position;

        /// <summary>
        /// The velocity of the particle being rendered.
        /// </summary>
        public Vector3 Velocity;

        /// <summary>
        /// Four random float values [0,1]
        /// Random.X = particle type controlling UV offset;
        /// Random.Y, Random.Z, Random.W to introduce noise in animatio.
        /// </summary>
        public Color Random;

        /// <summary>
        /// Texture coordinate for the vertex.
        /// </summary>
        public Vector2 TexCoord;

        /// <summary>
        /// The time since the particle system started, measured in milliseconds.
        /// </summary>
        public float Time;

        /// <summary>
        /// Vertex array declarations of vertex's 
        /// elements (linking them to HLSL semantics).
        /// </summary>
        public static readonly VertexElement[] VertexElements =
        {
            // element 0: position
            new VertexElement(0, 0, VertexElementFormat.Vector3,
                VertexElementMethod.Default, VertexElementUsage.Position, 0),

            // element 1: velocity
            new VertexElement(0, 12, VertexElementFormat.Vector3,
                VertexElementMethod.Default, VertexElementUsage.Normal, 0),

            // element 2: 4 random number to control variations in life span, color and size per particle
            new VertexElement(0, 24, VertexElementFormat.Color,
                VertexElementMethod.Default, VertexElementUsage.Color, 0),

            // element 3: texture coordinate
            new VertexElement(0, 28, VertexElementFormat.Vector2,
                VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),

            // element 4: time since particle is active
            new VertexElement(0, 36, VertexElementFormat.Single,
                VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1)
        };
    }

    /// <summary>
    /// Base for scene nodes whose geometry lives in a dynamic vertex buffer; one of the
    /// CreateDynamicVertexBuffer overloads must run before Draw or any SetData/GetData call, since
    /// the buffer and declaration start unset.
    /// </summary>
    public abstract class ExDynamicModelNode : ExRenderNode
    {
        // vertex buffer
        private DynamicVertexBuffer vertexBuffer;

        // vertex declaration
        private VertexDeclaration vertexDeclaration;

        // primitive information
        protected PrimitiveType primitiveType;
        protected int vertexCount;
        protected int primitiveCount;
        protected int vertexStride;

        // properties
        public Vector4 ColorTint
        {
            // Reads the effect parameter with the COLORTINT semantic, so the effect bound to this
            // node needs a parameter with that semantic.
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

        /// <summary>
        /// Same pattern as ColorTint, through the COLORSCALE semantic.
        /// </summary>
        public Vector4 ColorScale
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

        /// <summary>
        /// ctor.
        /// </summary>
        protected ExDynamicModelNode(string name, PrimitiveType primitiveType, Effect effect)
            : base (name, effect)
        {
            this.primitiveType = primitiveType;
        }

        /// <summary>
        /// Creates a DynamicVertexBuffer.
        /// </summary>
        /// <param name="usage">Buffer hints and options.</param>
        /// <param name="vertexCount">Count of vertices.</param>
        /// <param name="vertexStride">Width of a vertex.</param>
        /// <param name="elements">Vertex elements</param>
        public void CreateDynamicVertexBuffer(BufferUsage usage, VertexElement[] elements, int vertexCount, int vertexStride)
        {
            // Byte size is vertexCount times vertexStride, e.g. 100 vertices of ExMeshSpriteVertex
            // (40 bytes) give 4000 bytes. The usage argument is passed on to the buffer as given.
            int sizeInBytes = vertexCount * vertexStride;

            // create a vertex buffer
            vertexBuffer = new DynamicVertexBuffer(ExSingleton<ExGraphics>.Instance.GraphicsDevice, sizeInBytes, usage);

            // create a vertex declaration
            vertexDeclaration = new VertexDeclaration(ExSingleton<ExGraphics>.Instance.GraphicsDevice, elements);

            // save vertex information
            this.vertexCount = vertexCount;
            // Draw binds the buffer with this stride, so it must match the byte layout described
            // by elements.
            this.vertexStride = vertexStride;
            // Primitive count is derived from the vertex count for the node's primitive type, so
            // it covers the whole buffer.
            this.primitiveCount = ExUtility.PrimitiveCount(this.vertexCount, this.primitiveType);
        }

        /// <summary>
        /// Creates a DynamicVertexBuffer.
        /// </summary>
        /// <param name="vertexType">Type of a vertex contained in the buffer.</param>
        /// <param name="elementCount">Count of vertices.</param>
        /// <param name="usage">Buffer hints and options.</param>
        /// <param name="elements">Vertex elements</param>
        public void CreateDynamicVertexBuffer(Type vertexType, int elementCount, BufferUsage usage, VertexElement[] elements, int vertexCount, int vertexStride)
        {
            // create a vertex buffer
            vertexBuffer = new DynamicVertexBuffer(ExSingleton<ExGraphics>.Instance.GraphicsDevice, vertexType, elementCount, usage);

            // create a vertex declaration
            vertexDeclaration = new VertexDeclaration(ExSingleton<ExGraphics>.Instance.GraphicsDevice, elements);

            // save vertex information
            this.vertexCount = vertexCount;
            // Here vertexCount and vertexStride are taken separately from elementCount and
            // vertexType, so the caller keeps them consistent with the buffer actually created.
            this.vertexStride = vertexStride;
            this.primitiveCount = ExUtility.PrimitiveCount(this.vertexCount, this.primitiveType);
        }

        /// <summary>
        /// The SetData and GetData overloads pass straight through to the vertex buffer, so XNA's
        /// own range and size rules apply unchanged.
        /// </summary>
        public void SetData<T>(T[] data) where T : struct
        {
            vertexBuffer.SetData<T>(data);
        }

        public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            vertexBuffer.SetData<T>(data, startIndex, elementCount);
        }

        public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
        {
            vertexBuffer.SetData<T>(offsetInBytes, data, startIndex, elementCount, vertexStride);
        }

        public void SetData<T>(T[] data, int startIndex, int elementCount, SetDataOptions options) where T : struct
        {
            vertexBuffer.SetData<T>(data, startIndex, elementCount, options);
        }

        public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride, SetDataOptions options) where T : struct
        {
            vertexBuffer.SetData<T>(offsetInBytes, data, startIndex, elementCount, vertexStride, options);
        }

        public void GetData<T>(T[] data) where T : struct
        {
            vertexBuffer.GetData<T>(data);
        }

        public void GetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            vertexBuffer.GetData<T>(data, startIndex, elementCount);
        }

        public void GetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
        {
            vertexBuffer.GetData<T>(offsetInBytes, data, startIndex, elementCount, vertexStride);
        }

        /// <summary>
        /// Double dispatch: the functor receives this node so it can pick its handling for this
        /// node type.
        /// </summary>
        public override void Apply(GameTime gameTime, ExSceneGraphFunctor func)
        {
            func.Apply(gameTime, this);
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice device = ExSingleton<ExGraphics>.Instance.GraphicsDevice;

            // set vertex source
            device.VertexDeclaration = vertexDeclaration;
            // The declaration and stream 0 source are set on every Draw because other nodes rebind
            // the device between draws.
            device.Vertices[0].SetSource(vertexBuffer, 0, vertexStride);

            // Drawing goes through a virtual hook so subclasses can draw a sub-range instead of
            // every primitive.
            DrawPrimitives();
        }

        protected virtual void DrawPrimitives()
        {
            // by default, draw all primitives
            DrawPrimitiveInternal(0, this.primitiveCount);
        }

        /// <summary>
        /// startIndex is the first vertex in the bound stream, not a primitive index.
        /// </summary>
        protected void DrawPrimitiveInternal(int startIndex, int primitiveCount)
        {
            // invoke
            ExSingleton<ExGraphics>.Instance.GraphicsDevice.DrawPrimitives(primitiveType, startIndex, primitiveCount);
        }
    }
}
