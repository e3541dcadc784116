/*
 * Shows one region of a texture atlas on a texture card by passing a UV start and a UV size to the
 * shader through the STARTUV and DIMUV semantics. While the base constructor builds the quad, it
 * calls the overridden SetEffectParam, which resets both values to the full texture: start (0,0),
 * size (1,1). Constructors that take a texture key then call SelectTexture to narrow the window to
 * that key's region.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace ExEngine.SceneGraph
{
    public class ExAtlasCardNode : ExTextureCardNode
    {
        #region Fields
        private ExTextureAtlas atlas;

        private EffectParameter effectParamStartUV;
        private EffectParameter effectParamDimUV;
        #endregion

        #region Properties
        public ExTextureAtlas Atlas
        {
            get { return this.atlas; }
            // Resets the UV window to the whole texture, so call SelectTexture afterwards to show
            // one region again.
            set 
            { 
                this.atlas = value;
                this.Texture = this.atlas.Texture;
                this.effectParamStartUV.SetValue(Vector2.Zero);
                this.effectParamDimUV.SetValue(Vector2.One);
            }
        }
        public override Effect Effect
        {
            get { return base.Effect; }
            set
            {
                base.Effect = value;

                this.effectParamStartUV = this.Effect.Parameters.GetParameterBySemantic("STARTUV");
                this.effectParamDimUV = this.Effect.Parameters.GetParameterBySemantic("DIMUV");
            }
        }
        #endregion
        #region Ctor: ExAtlasCardNode
        public ExAtlasCardNode(ExTextureAtlas atlas)
            :base(atlas.Texture)
        {
            this.atlas = atlas;
        }
        public ExAtlasCardNode(ExTextureAtlas atlas, Vector2 minCoord, Vector2 maxCoord, float zCoord)
            : base(atlas.Texture, minCoord, maxCoord, zCoord)
        {
            this.atlas = atlas;
        }
        public ExAtlasCardNode(ExTextureAtlas atlas, string textureKey, ExTextureCardHint hint, ExPivotHint pivotHint)
            :this("ExAtlasCardNode", atlas, textureKey, hint, pivotHint)
        {
            this.atlas = atlas;
        }
        /// <summary>
        /// The pixel size given to the base is the region's UV size times the atlas texture size,
        /// rounded; for example DimUV.X 0.25 on a 512-wide texture gives 128, so KeepSize hints fit
        /// the card to the region rather than to the whole atlas.
        /// </summary>
        public ExAtlasCardNode(string name, ExTextureAtlas atlas, string textureKey, ExTextureCardHint hint, ExPivotHint pivotHint)
            :base(name, atlas.Texture, Vector2.Zero, new Vector2(2f, 2f), 0f, Vector2.Zero, Vector2.One,
            hint, pivotHint,
            (int)Math.Round(atlas.GetCoord(textureKey).DimUV.X * atlas.Texture.Width),
            (int)Math.Round(atlas.GetCoord(textureKey).DimUV.Y * atlas.Texture.Height))
        {
            this.atlas = atlas;
            this.SelectTexture(textureKey);
        }
        #endregion

        /// <summary>
        /// Runs inside the base constructor, before this class's fields are set; it only needs the
        /// UV handles, which the Effect setter has just cached inside base.SetEffectParam.
        /// </summary>
        protected override void SetEffectParam(Texture2D texture)
        {
            base.SetEffectParam(texture);
            this.effectParamStartUV.SetValue(Vector2.Zero);
            this.effectParamDimUV.SetValue(Vector2.One);
        }

        public void SelectTexture(string textureKey)
        {
            ExTextureAtlas.CoordData cd = this.atlas.GetCoord(textureKey);

            this.effectParamStartUV.SetValue(cd.StartUV);
            this.effectParamDimUV.SetValue(cd.DimUV);            
        }
    }
}
