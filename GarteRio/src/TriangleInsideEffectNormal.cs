/*
 * A single textured triangle drawn with the TriangleEffect shader's NormalTriangle technique and
 * the triangle_normal texture. It uses additive blending and no depth test or depth write, so it
 * adds light over whatever is already drawn and does not occlude later geometry. Counter-clockwise
 * faces are culled, so the order of the three corners decides whether it shows at all.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;

namespace GarteRio
{
    class TriangleInsideEffectNormal : ExUserPrimitiveNode<VertexPositionTexture>
    {
        Texture2D triangleTexture;

        bool IsEnd = false;

        public TriangleInsideEffectNormal(Vector3 pointOne, Vector3 pointTwo, Vector3 pointThree) :
            base("TriangleInsideEffectNormal", PrimitiveType.TriangleList, null)
        {
            this.SetAlphaBlending(ExAlphaBlendingMode.AdditiveBlending, true);
            this.SetRenderState(ExRenderState.CullCounterClockwiseFace, true);
            this.SetRenderState(ExRenderState.DepthBufferEnable, false);
            this.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
            Initialize(pointOne, pointTwo, pointThree);
        }

        private void Initialize(Vector3 pointOne, Vector3 pointTwo, Vector3 pointThree)
        {
            // Exactly three vertices, one triangle in the list. The UVs (0,0), (1,0) and (1,1) map
            // the corners to fixed spots in the texture.
            CreateBuffer(VertexPositionTexture.VertexElements, 3);

            this[0] = new VertexPositionTexture(pointOne, Vector2.Zero);
            this[1] = new VertexPositionTexture(pointTwo, new Vector2(1f, 0f));
            this[2] = new VertexPositionTexture(pointThree, new Vector2(1f, 1f));

            this.triangleTexture = ExEngine.ExSingleton<ExEngine.ExContent>.Instance.Load<Texture2D>(@"Images\FXTextures\triangle_normal");

            Effect = ExEngine.ExSingleton<ExEngine.ExContent>.Instance.LoadEffect(@"Shaders\TriangleEffect", true);
            Effect.CurrentTechnique = Effect.Techniques["NormalTriangle"];
            Effect.Parameters["triangleTex"].SetValue(this.triangleTexture);
        }
        public void SetPositions(Vector3 p0, Vector3 p1, Vector3 p2)
        {
            // Moves only the corners and reuses each vertex's existing texture coordinate, so the
            // texture mapping survives repositioning.
            this[0] = new VertexPositionTexture(p0, this[0].TextureCoordinate);
            this[1] = new VertexPositionTexture(p1, this[1].TextureCoordinate);
            this[2] = new VertexPositionTexture(p2, this[2].TextureCoordinate);
        }
        public void Start()
        {
            IsEnd = false;
        }
        public void End()
        {
            IsEnd = true;
        }
    }
}
