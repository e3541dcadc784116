/*
 * Builds a flat textured rectangle as a four-vertex buffer and draws it as a two-triangle fan with
 * an effect loaded from embedded content. Every constructor funnels into the last internal one,
 * which turns the size hint into a rectangle, moves it by the pivot, then calls Create. Create
 * fills the vertex buffer and calls the virtual SetEffectParam. That loads the effect, whose
 * setter caches parameter handles by semantic, and then writes default values. The Texture,
 * ColorTint, ColorScale and WorldViewProjection properties read and write those effect parameters
 * directly and keep no values of their own.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using System.IO;

namespace ExEngine.SceneGraph
{
    public class ExTextureCardNode : ExRenderNode
    {
        #region Fields
        /// <summary>
        /// Shared by every card and created on the first Create with the device current at that
        /// moment; Draw binds it for each card.
        /// </summary>
        private static VertexDeclaration vertexDeclaration;
        private VertexBuffer vertexBuffer;

        /// <summary>
        /// Cached by the Effect setter and null until an effect is assigned, so the properties
        /// below only work after construction has run SetEffectParam.
        /// </summary>
        private EffectParameter effectParamTexture;
        private EffectParameter effectParamColorTint;
        private EffectParameter effectParamColorScale;
        private EffectParameter effectParamWorldViewProjection;

        private ExTextureCardHint hint = ExTextureCardHint.None;
        #endregion

        #region Properties
        public override Effect Effect
        {
            get { return base.Effect; }
            // Subclasses that override this setter call it first so these handles exist before
            // they look up their own parameters.
            set
            {
                base.Effect = value;

                this.effectParamTexture = this.Effect.Parameters.GetParameterBySemantic("DIFFUSEMAP0");
                this.effectParamColorTint = this.Effect.Parameters.GetParameterBySemantic("COLORTINT");
                this.effectParamColorScale = this.Effect.Parameters.GetParameterBySemantic("COLORSCALE");
                this.effectParamWorldViewProjection = this.Effect.Parameters.GetParameterBySemantic("WORLDVIEWPROJECTION");
            }
        }
        public Texture2D Texture
        {
            get { return this.effectParamTexture.GetValueTexture2D(); }
            set { this.effectParamTexture.SetValue(value); }
        }
        public Vector4 ColorTint
        {
            get { return this.effectParamColorTint.GetValueVector4(); }
            set { this.effectParamColorTint.SetValue(value); }
        }
        public Vector4 ColorScale
        {
            get { return this.effectParamColorScale.GetValueVector4(); }
            set { this.effectParamColorScale.SetValue(value); }
        }
        public Matrix WorldViewProjection
        {
            get { return this.effectParamWorldViewProjection.GetValueMatrix(); }
            set { this.effectParamWorldViewProjection.SetValue(value); }
        }
        #endregion
        #region Ctor: ExTextureCardNode
        /// <summary>
        /// With the default BottomLeft pivot the rectangle stays at (-1,-1)-(1,1), which under the
        /// identity WorldViewProjection set by SetEffectParam covers the whole clip space.
        /// </summary>
        public ExTextureCardNode(Texture2D texture)
            : this(texture, new Vector2(-1, -1), new Vector2(1, 1), 0)
        {
            
        }
        public ExTextureCardNode(Texture2D texture, Vector2 minCoord, Vector2 maxCoord, float zCoord)
            : this("ExTextureCardNode", texture, minCoord, maxCoord, zCoord, Vector2.Zero, Vector2.One,
                ExTextureCardHint.None, ExPivotHint.BottomLeft)
        {
            
        }
        public ExTextureCardNode(Texture2D texture, Vector2 minCoord, Vector2 maxCoord, float zCoord,
            Vector2 minTexCoord, Vector2 maxTexCoord)
            : this("ExTextureCardNode", texture, minCoord, maxCoord, zCoord, minTexCoord, maxTexCoord, 
                ExTextureCardHint.None, ExPivotHint.BottomLeft)
        {
            
        }
        /// <summary>
        /// The (0,0)-(2,2) rectangle only matters for ExTextureCardHint.None; every other hint
        /// overwrites both corners.
        /// </summary>
        public ExTextureCardNode(String name, Texture2D texture, ExTextureCardHint hint, ExPivotHint pivotHint)
            : this(name, texture, new Vector2(0, 0), new Vector2(2, 2), 0, Vector2.Zero, Vector2.One, 
                hint, pivotHint)
        {
            
        }
        public ExTextureCardNode(Texture2D texture, ExTextureCardHint hint, ExPivotHint pivotHint)
            : this("ExTextureCardNode", texture, hint, pivotHint)
        {

        }
        public ExTextureCardNode(String name, Texture2D texture, Vector2 minCoord, Vector2 maxCoord, float zCoord,
            Vector2 minTexCoord, Vector2 maxTexCoord)
            : this(name, texture, minCoord, maxCoord, zCoord, minTexCoord, maxTexCoord, 
                ExTextureCardHint.None, ExPivotHint.BottomLeft)
        {
        }
        /// <summary>
        /// A null texture yields a size of 0 by 0, which gives the KeepSize hints a zero-area card.
        /// </summary>
        internal ExTextureCardNode(String name, Texture2D texture, Vector2 minCoord, Vector2 maxCoord, float zCoord,
            Vector2 minTexCoord, Vector2 maxTexCoord, ExTextureCardHint hint, ExPivotHint pivotHint)
            : this(name, texture, minCoord, maxCoord, zCoord, minTexCoord, maxTexCoord, 
                hint, pivotHint, texture == null ? 0 : texture.Width, texture == null ? 0 : texture.Height)
        {
        }
        internal ExTextureCardNode(String name, Texture2D texture, Vector2 minCoord, Vector2 maxCoord, float zCoord,
            Vector2 minTexCoord, Vector2 maxTexCoord, ExTextureCardHint hint, ExPivotHint pivotHint, int textureWidth, int textureHeight)
            :base(name)
        {
            this.hint = hint;

            // Every sized hint starts from (0,0) and sets only the maximum corner, so the
            // coordinates passed in are ignored; the pivot then shifts the rectangle by the
            // computed width and height.
            switch (hint)
            {
                case ExTextureCardHint.KeepSizeRender2d:
                    {
                        Viewport viewport = ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.Viewport;
                        // Converts pixels to clip-space units, where the viewport spans 2 units;
                        // for example a 256-pixel-wide texture on a 1024-pixel viewport gives 2 *
                        // 256 / 1024 = 0.5.
                        float v_w = 2f * textureWidth / viewport.Width;
                        float v_h = 2f * textureHeight / viewport.Height;

                        minCoord.X = 0f;
                        minCoord.Y = 0f;
                        maxCoord.X = v_w;
                        maxCoord.Y = v_h;
                        this.AdjustTextureCard(pivotHint, v_w, v_h, ref minCoord, ref maxCoord);
                    }
                    break;
                case ExTextureCardHint.KeepSizeRenderPx:
                    {
                        // Keeps the size in raw pixels, so it only lands on screen at that size
                        // with a WorldViewProjection that maps pixels to clip space.
                        float v_w = textureWidth;
                        float v_h = textureHeight;

                        minCoord.X = 0f;
                        minCoord.Y = 0f;
                        maxCoord.X = v_w;
                        maxCoord.Y = v_h;
                        this.AdjustTextureCard(pivotHint, v_w, v_h, ref minCoord, ref maxCoord);
                    }
                    break;
                case ExTextureCardHint.FullscreenRender2d:
                {
                    // A 2 by 2 card matches the full clip space; with the Center pivot it becomes
                    // (-1,-1)-(1,1).
                    float v_w = 2f;
                    float v_h = 2f;

                    minCoord.X = 0f;
                    minCoord.Y = 0f;
                    maxCoord.X = v_w;
                    maxCoord.Y = v_h;
                    this.AdjustTextureCard(pivotHint, v_w, v_h, ref minCoord, ref maxCoord);
                }
                    break;
                case ExTextureCardHint.FullscreenRenderPx:
                {
                    // The viewport is read once here, so a later viewport resize does not resize
                    // an existing card.
                    Viewport viewport = ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.Viewport;
                    float v_w = viewport.Width;
                    float v_h = viewport.Height;

                    minCoord.X = 0f;
                    minCoord.Y = 0f;
                    maxCoord.X = v_w;
                    maxCoord.Y = v_h;
                    this.AdjustTextureCard(pivotHint, v_w, v_h, ref minCoord, ref maxCoord);
                }
                    break;
                case ExTextureCardHint.None:
                    // Width and height come from the given corners, so for example (0,0)-(4,2)
                    // with the Center pivot becomes (-2,-1)-(2,1).
                    this.AdjustTextureCard(pivotHint, maxCoord.X - minCoord.X, maxCoord.Y - minCoord.Y, ref minCoord, ref maxCoord);
                    break;
            }

            this.Create(texture, minCoord, maxCoord, zCoord, minTexCoord, maxTexCoord);                        
        }
        #endregion

        private void Create(Texture2D texture, Vector2 minCoord, Vector2 maxCoord, float zCoord,
            Vector2 minTexCoord, Vector2 maxTexCoord)
        {
            // Both the shared declaration and this card's buffer are created on this singleton's
            // device.
            GraphicsDevice device = ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice;

            if (vertexDeclaration == null)
            {
                vertexDeclaration = new VertexDeclaration(device, VertexPositionNormalTexture.VertexElements);
            }

            // Vertices go bottom-left, top-left, top-right, bottom-right; V is flipped against Y,
            // so the top edge samples minTexCoord.Y and the image appears upright when texture
            // rows run downward.
            VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[4];
            vertices[0] = new VertexPositionNormalTexture(
                new Vector3(minCoord.X, minCoord.Y, zCoord),
                Vector3.UnitZ,
                new Vector2(minTexCoord.X, maxTexCoord.Y)
            );

            vertices[1] = new VertexPositionNormalTexture(
                new Vector3(minCoord.X, maxCoord.Y, zCoord),
                Vector3.UnitZ,
                new Vector2(minTexCoord.X, minTexCoord.Y)
            );

            vertices[2] = new VertexPositionNormalTexture(
                new Vector3(maxCoord.X, maxCoord.Y, zCoord),
                Vector3.UnitZ,
                new Vector2(maxTexCoord.X, minTexCoord.Y)
            );

            vertices[3] = new VertexPositionNormalTexture(
                new Vector3(maxCoord.X, minCoord.Y, zCoord),
                Vector3.UnitZ,
                new Vector2(maxTexCoord.X, maxTexCoord.Y)
            );

            // The buffer size is the per-vertex stride times four; WriteOnly means the data is set
            // once here and never read back.
            this.vertexBuffer = new VertexBuffer(device, VertexPositionNormalTexture.SizeInBytes * vertices.Length, BufferUsage.WriteOnly);
            this.vertexBuffer.SetData(vertices);

            // This virtual call runs from the constructor chain, so a subclass override executes
            // before that subclass's constructor body has set its own fields.
            SetEffectParam(texture);
        }

        protected virtual void SetEffectParam(Texture2D texture)
        {
            // Assigning Effect goes through the virtual setter that caches the parameter handles,
            // so it has to come before the SetValue calls below.
            this.Effect = ExSingleton<ExContent>.Instance.LoadEmbeddedEffect("ExTextureCardNode", true);

            this.effectParamTexture.SetValue(texture);
            // Defaults are no tint, unit color scale and identity transform, so vertex positions
            // are used directly as clip-space coordinates.
            this.effectParamColorTint.SetValue(Vector4.Zero);
            this.effectParamColorScale.SetValue(Vector4.One);
            this.effectParamWorldViewProjection.SetValue(Matrix.Identity);
        }

        /// <summary>
        /// Shifts the rectangle so the chosen corner, side middle or center sits at the origin;
        /// BottomLeft and unknown pivots fall to default and leave it unchanged.
        /// </summary>
        private void AdjustTextureCard(ExPivotHint pivot, float width, float height, ref Vector2 minCoord, ref Vector2 maxCoord)
        {
            switch (pivot)
            {
                default:
                    break;

                // For example a 2 by 2 card at (0,0)-(2,2) moves by (-1,-1) to (-1,-1)-(1,1),
                // putting the origin at its center.
                case ExPivotHint.Center:
                    minCoord.X -= width / 2f;
                    minCoord.Y -= height / 2f;
                    maxCoord.X -= width / 2f;
                    maxCoord.Y -= height / 2f;
                    break;

                case ExPivotHint.BottomRight:
                    minCoord.X -= width;
                    maxCoord.X -= width;
                    break;

                case ExPivotHint.TopLeft:
                    minCoord.Y -= height;
                    maxCoord.Y -= height;
                    break;

                case ExPivotHint.TopRight:
                    minCoord.X -= width;
                    maxCoord.X -= width;
                    minCoord.Y -= height;
                    maxCoord.Y -= height;
                    break;

                case ExPivotHint.Left:
                    minCoord.Y -= height / 2f;
                    maxCoord.Y -= height / 2f;
                    break;

                case ExPivotHint.Right:
                    // Moves the rectangle fully left and half down, putting the origin at the
                    // middle of the right edge.
                    minCoord.X -= width;
                    maxCoord.X -= width;
                    minCoord.Y -= height / 2f;
                    maxCoord.Y -= height / 2f;
                    break;
            }
        }

        public override void Apply(GameTime gameTime, ExSceneGraphFunctor func)
        {
            // Hands this node to the functor, so what happens to it is decided by the functor
            // passed in.
            func.Apply(gameTime, this);
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice device = ExSingleton<ExEngine.Graphics.ExGraphics>.Instance.GraphicsDevice;
            
            // Because the device is a shared singleton, each draw binds the shared declaration and
            // this card's buffer on stream 0, with a stride of one vertex.
            device.VertexDeclaration = vertexDeclaration;
            device.Vertices[0].SetSource(this.vertexBuffer, 0, VertexPositionNormalTexture.SizeInBytes);
            // A fan of two triangles over four vertices draws 0-1-2 and 0-2-3, which covers the
            // rectangle.
            device.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);
        }
    }
}
