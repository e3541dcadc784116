/*
 * Applies an embedded depth-of-field effect as a post-process step. At construction it loads the
 * effect, uploads a fixed set of sample offsets, picks the technique and declares that it needs
 * the back buffer and the depth buffer. Each Draw packs focal distance, focal range and the clip
 * values into one vector, binds the scene and depth textures along with the depth texel size, and
 * renders a fullscreen quad into the back-buffer output.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace ExEngine.PostProcessor
{
    public class ExDepthOfFieldComponent : ExPostProcessComponent
    {
        public float FocalDistance { get { return focalDist; } set { focalDist = value; } }

        public float FocalRange { get { return focalRange; } set { focalRange = value; } }

        Vector4 dofParams;
        float focalDist;
        float focalRange;
        float farZ;
        float nearZ;

        /// <summary>
        /// Twelve 2D offsets, written once to the effect's Taps parameter and never changed
        /// afterwards.
        /// </summary>
        Vector2[] taps;

        /// <summary>
        /// Use focal = 5.0, focalRange = 30.0
        /// </summary>
        public ExDepthOfFieldComponent(string name, float nearZ, float farZ)
            : this(name, 5.0f, 30.0f, nearZ, farZ) { }

        public ExDepthOfFieldComponent(string name, float focalDist, float focalRange, float nearZ, float farZ)
            : base(name) 
        {
            this.focalDist = focalDist;
            this.focalRange = focalRange;
            this.nearZ = nearZ;
            this.farZ = farZ;
            // Placeholder only; Draw overwrites all four components before they are used.
            dofParams = Vector4.One;

            taps = new Vector2[]
            {
                new Vector2(-0.326212f, -0.405810f),
                new Vector2(-0.840144f, -0.073580f),
                new Vector2(-0.695914f,  0.457137f),
                new Vector2(-0.203345f,  0.620716f),
                new Vector2(0.962340f,  -0.194983f),
                new Vector2(0.473434f,  -0.480026f),
                new Vector2(0.519456f,  0.767022f),
                new Vector2(0.185461f, -0.893124f),
                new Vector2(0.507431f, 0.064425f),
                new Vector2(0.896420f, 0.412458f),
                new Vector2(-0.321940f, -0.932615f),
                new Vector2(-0.791559f, -0.597710f),
            };

            Effect = ExSingleton<ExContent>.Instance.LoadEmbeddedEffect("PpDepthOfField", true);
            Effect.Parameters["Taps"].SetValue(taps);
            Effect.CurrentTechnique = Effect.Techniques["DepthOfField_R32F"];
            Require("BackBuffer");
            Require("DepthBuffer");

            UpdateSceneTexture = true;
        }

        public override void Draw(GameTime gameTime)
        {
            // The parameters are rebuilt every frame, so new FocalDistance or FocalRange values
            // take effect on the next Draw.
            dofParams.X = focalDist;
            dofParams.Y = focalRange;
            dofParams.Z = nearZ; 
            // With near 1 and far 101 this is 101 / 100 = 1.01; equal near and far values would
            // make it infinite.
            dofParams.W = farZ / (farZ - nearZ);

            Texture2D sceneTex = GetTexture("BackBuffer");
            Texture2D sceneDepthTex = GetTexture("DepthBuffer");
            Effect.Parameters["SceneTex"].SetValue(sceneTex);
            Effect.Parameters["SceneDepthTex"].SetValue(sceneDepthTex);
            Effect.Parameters["DoFParams"].SetValue(dofParams);
            // The texel size comes from the depth texture, for example 1/1280 by 1/720 for a
            // 1280x720 buffer.
            Effect.Parameters["TexelSize"].SetValue(new Vector2(1.0f / sceneDepthTex.Width, 1.0f / sceneDepthTex.Height));

            OutputTexture = OutputToBackBuffer();
            DrawFullscreenQuad(InputTexture, OutputTexture, Effect, Color.White);
        }
    }
}
