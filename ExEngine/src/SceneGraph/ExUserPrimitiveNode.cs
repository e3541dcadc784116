/*
 * Scene node that draws vertices of a caller-chosen struct type straight from a managed array.
 * CreateBuffer must run first: it allocates the array, builds the vertex declaration and derives
 * the primitive count. SetData and the indexer fill the array, and Draw binds the declaration and
 * submits the array with DrawUserPrimitives. Color tint and scale pass through to effect
 * parameters found by semantic.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine.Graphics;

namespace ExEngine.SceneGraph
{
    public abstract class ExUserPrimitiveNode<T> : ExRenderNode where T : struct
    {
        T[] buffer;

        VertexDeclaration vertexDeclaration;

        protected PrimitiveType primitiveType;

        protected int vertexCount;
        protected int primitiveCount;

        public T this[int idx]
        {
            get { return buffer[idx]; }
            set { buffer[idx] = value; }
        }

        /// <summary>
        /// Looked up by semantic on each access; nothing is cached on the node.
        /// </summary>
        public Vector4 ColorTint
        {
            get
            {
                EffectParameter parameter = GetParameterBySemantic( "COLORTINT" );

                return parameter.GetValueVector4();
            }
            set
            {
                EffectParameter parameter = GetParameterBySemantic( "COLORTINT" );

                parameter.SetValue( value );
            }
        }

        public Vector4 ColorScale
        {
            get
            {
                EffectParameter parameter = GetParameterBySemantic( "COLORSCALE" );

                return parameter.GetValueVector4();
            }
            set
            {
                EffectParameter parameter = GetParameterBySemantic( "COLORSCALE" );

                parameter.SetValue( value );
            }
        }

        protected ExUserPrimitiveNode( string name, PrimitiveType primitiveType, Effect effect ) : base( name, effect )
        {
            this.primitiveType    = primitiveType;
        }

        public void CreateBuffer( VertexElement[] elements, int vertexCount )
        {
            buffer              = new T[vertexCount];
            vertexDeclaration   = new VertexDeclaration( ExGraphics.Instance.GraphicsDevice, elements );
            this.vertexCount    = vertexCount;
            this.primitiveCount = ExUtility.PrimitiveCount( this.vertexCount, primitiveType );
        }

        /// <summary>
        /// Copies buffer.Length elements, so data must be at least that long.
        /// </summary>
        public void SetData( T[] data )
        {
            for ( int i = 0; i < buffer.Length; ++i )
            {
                buffer[i] = data[i];
            }
        }

        /// <summary>
        /// Reads data from startIndex but always writes from the start of the buffer.
        /// </summary>
        public void SetData( T[] data, int startIndex, int elementCount )
        {
            for ( int i = 0; i < elementCount; ++i )
            {
                buffer[i] = data[i + startIndex];
            }
        }

        public void GetData( T[] data )
        {
            for ( int i = 0; i < buffer.Length; ++i )
            {
                data[i] = buffer[i];
            }
        }

        /// <summary>
        /// The reverse of the matching SetData overload: reads the buffer from startIndex and
        /// writes data from index 0.
        /// </summary>
        public void GetData( T[] data, int startIndex, int elementCount )
        {
            for ( int i = 0; i < elementCount; ++i )
            {
                data[i] = buffer[startIndex + i];
            }
        }

        public override void Apply( GameTime gameTime, ExSceneGraphFunctor func )
        {
            // Passes T along, so the functor is called with the concrete vertex type.
            func.Apply<T>( gameTime, this );
        }

        public override void Draw( GameTime gameTime )
        {
            GraphicsDevice graphicsDevice = ExGraphics.Instance.GraphicsDevice;
            // Set before each draw, because DrawUserPrimitives uses whatever declaration the
            // device currently holds.
            graphicsDevice.VertexDeclaration = vertexDeclaration;

            DrawPrimitives();
        }

        /// <summary>
        /// Subclasses can override this to draw only part of the buffer through
        /// DrawPrimitiveInternal.
        /// </summary>
        protected virtual void DrawPrimitives()
        {
            DrawPrimitiveInternal( 0, primitiveCount );   
        }

        protected void DrawPrimitiveInternal( int startIndex, int primitiveCount )
        {
            // startIndex is a vertex offset into the array; primitiveCount counts primitives, not
            // vertices.
            ExGraphics.Instance.GraphicsDevice.DrawUserPrimitives( primitiveType, buffer, startIndex, primitiveCount );   
        }
    }
}
