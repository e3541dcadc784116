/*
 * Draws a two-vertex point-sprite node with a rotating-sprite shader, taking its texture region
 * from an atlas entry chosen by key. The constructor sets render states, fills the buffer and
 * shader parameters, then calls End, so the effect starts hidden and is not registered for
 * updates. Start shows it and registers UpdateData as a per-frame task. Each update pushes elapsed
 * time and the world matrix to the shader. Once FadeOut has been called, each update also raises
 * the normalized age until End resets the parameters and unregisters the task.
 */
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GarteRio
{
    public class ConvexPointCloserFX : ExUserPrimitiveNode<VertexPositionTexture>
    {
        float m_rotateSpeed;
        float m_currentTime;

        bool m_isEnd;
        public bool IsEnd
        {
            get { return m_isEnd; }
            set { m_isEnd = value; }
        }

        bool m_fadeOut;
        float m_normalAge;

        string m_texKey;
        /// <summary>
        /// Static, so all instances share it, and each constructor loads and assigns it again.
        /// </summary>
        static Texture2D m_targetTex;
        ExTextureAtlas atlas;

        /// <summary>
        /// Held in a field so that Start and End pass the same delegate object to Register and
        /// UnRegister.
        /// </summary>
        ExTask.TASK m_UpdateData;

        public ConvexPointCloserFX(string textureName, float rotateSpeed)
            : base("ConvexPointCloserFXNode", PrimitiveType.PointList,
                    ExContent.Instance.LoadEffect("Shaders\\RotatePointSprite", true))
        {
            m_texKey = textureName;
            m_rotateSpeed = rotateSpeed;

            atlas = ExContent.Instance.Load<ExTextureAtlas>("Images\\ParticleImages\\bigTextureAtlas");
            SetAlphaBlending(ExAlphaBlendingMode.AdditiveBlending);
            SetPointSprite(1024, true);
            SetRenderState(ExRenderState.DepthBufferEnable, true);
            SetRenderState(ExRenderState.CullCounterClockwiseFace, false);

            m_UpdateData = UpdateData;

            Hide = true;
            // Initialize runs before End, so the parameters End zeroes already hold their texture
            // and atlas values.
            Initialize();
            End();
        }

        void Initialize()
        {
            // Both vertices start at the origin with zero UV.
            CreateBuffer(VertexPositionTexture.VertexElements, 2);
            for (int i = 0; i < vertexCount; i++)
            {
                this[i] = new VertexPositionTexture(Vector3.Zero, Vector2.Zero);
            }

            m_targetTex = ExContent.Instance.Load<Texture2D>("Images\\ParticleImages\\bigTexture");
            Effect.Parameters["Texture"].SetValue(m_targetTex);
            Effect.Parameters["startUV"].SetValue(atlas.GetCoord(m_texKey).StartUV);
            Effect.Parameters["dimensionUV"].SetValue(atlas.GetCoord(m_texKey).DimUV);
            Effect.Parameters["RotateSpeed"].SetValue(m_rotateSpeed);

            Effect.Parameters["ViewportHeight"].SetValue(ExGraphics.Instance.Viewport.Height);
            Effect.Parameters["FadeOut"].SetValue(false);
            Effect.Parameters["Size"].SetValue(40f);
        }

        ExTask.ReturnType UpdateData(GameTime gameTime)
        {
            m_currentTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            Effect.Parameters["CurrentTime"].SetValue(m_currentTime);
            Effect.Parameters["World"].SetValue(GetWorldTransform());

            // The age grows by 0.02 per update, not per second, so reaching the 0.6 cut-off below
            // takes about 30 updates after FadeOut is called.
            if (m_fadeOut && m_normalAge <= 1)
            {
                m_normalAge += 0.02f;

                Effect.Parameters["FadeOut"].SetValue(m_fadeOut);
                Effect.Parameters["NormalizedAge"].SetValue(m_normalAge);
            }

            // Runs on every update, but without FadeOut the age stays 0, so the effect keeps
            // running until End is called.
            if (m_normalAge >= 0.6f)
            {
                this.End();
            }

            return ExTask.ReturnType.Continue;
        }

        public void End()
        {
            Hide = true;
            IsEnd = true;
            m_fadeOut = false;
            m_normalAge = 0;
            m_currentTime = 0;
            Effect.Parameters["CurrentTime"].SetValue(m_currentTime);
            Effect.Parameters["FadeOut"].SetValue(m_fadeOut);
            Effect.Parameters["NormalizedAge"].SetValue(m_normalAge);

            ExTask.Instance.UnRegister(m_UpdateData);
        }

        public void Start()
        {
            Hide = false;
            IsEnd = false;
            // Only the UVs are reset; vertex positions are kept.
            this[0] = new VertexPositionTexture(this[0].Position, Vector2.Zero);
            this[1] = new VertexPositionTexture(this[1].Position, Vector2.Zero);

            ExTask.Instance.Register(m_UpdateData);
        }

        /// <summary>
        /// Has no visible effect unless Start has registered UpdateData.
        /// </summary>
        public void FadeOut()
        {
            m_fadeOut = true;
        }
         
    }
}
