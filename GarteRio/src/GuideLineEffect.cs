/*
 * Draws a textured strip between two points as a four-vertex triangle fan, using one region of a
 * shared atlas and the lightning quad shader. The constructor loads the atlas and effect and fills
 * a unit-square placeholder. SetStart, SetEnd and SetPosition only store new end points and set
 * dataChanged. The next Update then rebuilds the corners and the texture repeat from them.
 */
using System;

using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GarteRio
{
    class GuideLineEffect : ExUserPrimitiveNode<VertexPositionTexture>
    {
        private const int NUMBER_FRAMES = 1;

        private Vector3 source;
        private Vector3 destination;
        private float width;
        private float frameLength;

        private string m_texName;
        private ExTextureAtlas atlas;

        private bool dataChanged = true;

        public GuideLineEffect(Vector3 start, Vector3 end, float width, float frameRate, string texName)
            : base("GuideLineEffect", PrimitiveType.TriangleFan, null)
        {
            this.source = start;
            this.destination = end;
            this.width = width;
            // Computed as 1000 divided by the frame rate, so a rate of 25 gives 40.
            this.frameLength = 1000.0f / frameRate;

            this.m_texName = texName;

            this.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            this.SetRenderState(ExRenderState.DoubleSided, false);
            this.SetRenderState(ExRenderState.CullCounterClockwiseFace, false);

            //tag to effects
            ExSingleton<NextGenUtil>.Instance.TagNode(this, RenderTag.Effects);

            Initialize();
        }

        private void Initialize()
        {
            // The buffer is created before the corners are written. The placeholder positions are
            // replaced on the first Update, but their texture coordinates are kept.
            CreateBuffer(VertexPositionTexture.VertexElements, 4);

            this[0] = new VertexPositionTexture(new Vector3(-1, -1, 0), new Vector2(0, 0));
            this[1] = new VertexPositionTexture(new Vector3(1, -1, 0), new Vector2(1, 0));
            this[2] = new VertexPositionTexture(new Vector3(1, 1, 0), new Vector2(1, 1));
            this[3] = new VertexPositionTexture(new Vector3(-1, 1, 0), new Vector2(0, 1));

            atlas = ExSingleton<ExContent>.Instance.Load<ExTextureAtlas>("Images\\LightningImages\\bigTextureAtlas");

            this.Effect = ExSingleton<ExContent>.Instance.LoadEffect("Shaders\\DrawLightningQuad", true);
            this.Effect.Parameters["screenTexture"].SetValue(atlas.Texture);


            this.Effect.CurrentTechnique = this.Effect.Techniques["RenderNormal"];

            // The region named m_texName gives the start and size of the strip's UVs inside the
            // atlas.
            this.Effect.Parameters["startUV"].SetValue(atlas.GetCoord(this.m_texName).StartUV);
            this.Effect.Parameters["dimensionUV"].SetValue(atlas.GetCoord(this.m_texName).DimUV);
        }

        /// <summary>
        /// Builds the corners around the source-to-destination line, offsetting each end by width
        /// along the perpendicular, so the strip is 2 * width wide. With source (0,0,0),
        /// destination (100,0,0) and width 5, left is +Y and the corners are (0,-5), (0,5), (100,5)
        /// and (100,-5); repeatY is 100 / 130, about 0.77.
        /// </summary>
        private void SetPointPosition()
        {
            Vector3 forward = Vector3.Normalize(destination - source);
            Vector3 left = GetLeft(forward);
            float distance = Vector3.Distance(source, destination);
            this.Effect.Parameters["repeatY"].SetValue(distance/130f);
            
            this[0] = new VertexPositionTexture(source - left * width, this[0].TextureCoordinate);
            this[1] = new VertexPositionTexture(source + left * width, this[1].TextureCoordinate);
            this[2] = new VertexPositionTexture(destination + left * width, this[2].TextureCoordinate);
            this[3] = new VertexPositionTexture(destination - left * width, this[3].TextureCoordinate);
        }

        private Vector3 GetLeft(Vector3 forward)
        {
            // Rotating forward by 90 degrees about Z gives the perpendicular in the XY plane; any
            // Z part of forward is left unchanged.
            return Vector3.Normalize(Vector3.Transform(forward, Matrix.CreateRotationZ((float)Math.PI / 2)));
        }

        public override void Update(GameTime gameTime)
        {
            // Geometry is rebuilt only on the next update after a change, so the constructor's end
            // points are applied on the first update.
            if (dataChanged)
            {
                SetPointPosition();
                dataChanged = false;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// These setters only mark the strip dirty, so nothing moves until the next Update.
        /// </summary>
        public void SetStart(Vector3 start)
        {
            this.source = start;
            dataChanged = true;
        }

        public void SetEnd(Vector3 end)
        {
            this.destination = end;
            dataChanged = true;
        }

        public void SetPosition(Vector3 start, Vector3 end)
        {
            this.source = start;
            this.destination = end;
            dataChanged = true;
        }
    }
}
