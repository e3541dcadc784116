/*
 * Draws a two-vertex point sprite with the RotatePointSprite shader. The sprite uses a texture
 * region taken from a particle atlas by key, with additive blending and depth testing off. Start
 * shows the node, resets its timing and registers a per-frame task that advances CurrentTime and
 * sends the world transform. After FadeOut, that task raises NormalizedAge by 0.02 per update, and
 * at 0.6 End hides the node, resets every timing value and unregisters the task. The constructor
 * ends with End, so a new effect stays hidden and idle until Start is called.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
 
namespace GarteRio
{
    public class TargetFX : ExUserPrimitiveNode<VertexPositionTexture>
    {
        /// <summary>
        /// This is passed once to the shader as RotateSpeed. Later changes to it are never sent.
        /// </summary>
        private float m_rotateSpeed;
        /// <summary>
        /// These are seconds accumulated from elapsed game time while the effect runs. Both Start
        /// and End reset them to zero.
        /// </summary>
        private float m_currentTime;
        private float m_size;
        private bool m_isEnd;
        private bool m_fadeOut;
        /// <summary>
        /// This is the fade progress sent as NormalizedAge. It grows only while m_fadeOut is set.
        /// </summary>
        private float m_normalAge;
        private string m_texKey;
        private ExTextureAtlas atlas;
        /// <summary>
        /// The field is static, so every instance shares it, and each construction reloads and
        /// reassigns it.
        /// </summary>
        private static Texture2D m_targetTex;
        public bool IsEnd
        {
            get
            {
                return m_isEnd;
            }
            set
            {
                m_isEnd = value;
            }
        }

        private ExTask.TASK m_UpdateData;

        public TargetFX(string textureKey, float rotateSpeed, float size) :
            base("TargetFXNode", PrimitiveType.PointList, ExContent.Instance.LoadEffect("Shaders\\RotatePointSprite",true))
        {
            m_texKey = textureKey;
            m_rotateSpeed = rotateSpeed;
            m_size = size;
            atlas = ExContent.Instance.Load<ExTextureAtlas>("Images\\ParticleImages\\bigTextureAtlas");

            SetAlphaBlending(ExAlphaBlendingMode.AdditiveBlending);
            SetPointSprite(1024, true);
            SetRenderState(ExRenderState.CullClockwiseFace, true);
            SetRenderState(ExRenderState.DepthBufferEnable, false);
            m_UpdateData = UpdateData;

            Hide = true;

            Initialize();
            End();
        }

        private void Initialize()
        {
            // The buffer holds two vertices. Each is set to a zero position and zero texture
            // coordinate, and End and Start later reset only the texture coordinates.
            CreateBuffer(VertexPositionTexture.VertexElements, 2);

            for (int i = 0; i < vertexCount; i++)
            {
                this[i] = new VertexPositionTexture(Vector3.Zero, Vector2.Zero);
            }
            m_targetTex = ExContent.Instance.Load<Texture2D>("Images\\ParticleImages\\bigTexture");
            Effect.Parameters["Texture"].SetValue(m_targetTex);

            // The sprite's start UV and UV size come from the atlas entry for m_texKey, so the key
            // must exist in bigTextureAtlas.
            Effect.Parameters["startUV"].SetValue(atlas.GetCoord(m_texKey).StartUV);
            Effect.Parameters["dimensionUV"].SetValue(atlas.GetCoord(m_texKey).DimUV);
            Effect.Parameters["RotateSpeed"].SetValue(m_rotateSpeed);
            Effect.Parameters["ViewportHeight"].SetValue(ExGraphics.Instance.Viewport.Height);
            Effect.Parameters["FadeOut"].SetValue(false);
            Effect.Parameters["Size"].SetValue(m_size);


        }
        private ExTask.ReturnType UpdateData(Microsoft.Xna.Framework.GameTime gameTime)
        {
            m_currentTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            Effect.Parameters["CurrentTime"].SetValue(m_currentTime);

            // The world transform is resent every update, so moving the node moves the sprite
            // while it runs.
            Effect.Parameters["World"].SetValue(GetWorldTransform());
            // Size is resent every update, so a value set through SetPointSpriteSize takes effect
            // on the next update.
            Effect.Parameters["Size"].SetValue(m_size);
            if (m_fadeOut && m_normalAge <= 1)
            {
                // The step is 0.02 per update and is not scaled by elapsed time. Starting from 0,
                // the fade reaches 0.6 after about 30 updates.
                m_normalAge += 0.02f;
                Effect.Parameters["FadeOut"].SetValue(m_fadeOut);
                Effect.Parameters["NormalizedAge"].SetValue(m_normalAge);
            }
            // The fade ends at 0.6, so the m_normalAge <= 1 bound above is never what stops the
            // increase.
            if (m_normalAge >= 0.6f)
            {
                End();
            }
            return ExTask.ReturnType.Continue;
        }
        //hide a 2d targetFX
        public void End()
        {
            Hide = true;
            IsEnd = true;
            m_fadeOut = false;
            m_normalAge = 0;
            m_currentTime = 0;
            // The texture coordinates are zeroed while the positions are kept. Start does the same
            // reset.
            this[0] = new VertexPositionTexture(this[0].Position, Vector2.Zero);
            this[1] = new VertexPositionTexture(this[1].Position, Vector2.Zero);
            Effect.Parameters["CurrentTime"].SetValue(m_currentTime);
            Effect.Parameters["FadeOut"].SetValue(m_fadeOut);
            Effect.Parameters["NormalizedAge"].SetValue(m_normalAge);
            // Unregistering stops UpdateData, so CurrentTime stays at zero until Start registers
            // the task again.
            ExTask.Instance.UnRegister(m_UpdateData);
        }

        //Start a targetFX
        public void Start()
        {
            Hide = false;
            //reset
            m_fadeOut = false;
            IsEnd = false;
            m_normalAge = 0;
            m_currentTime = 0;
            this[0] = new VertexPositionTexture(this[0].Position, Vector2.Zero);
            this[1] = new VertexPositionTexture(this[1].Position, Vector2.Zero);
            Effect.Parameters["CurrentTime"].SetValue(m_currentTime);
            Effect.Parameters["FadeOut"].SetValue(m_fadeOut);
            Effect.Parameters["NormalizedAge"].SetValue(m_normalAge);


            // The update task runs only between Start and End. Without it, CurrentTime, World and
            // the fade are never updated.
            ExTask.Instance.Register(m_UpdateData);
        }
        public void FadeOut()
        {
            // This only sets the flag. UpdateData carries out the fade and calls End once the fade
            // reaches 0.6.
            m_fadeOut = true;
        }
        public void SetRenderTag(RenderTag tag)
        {
            // The node's existing tagging is reset before the new tag is applied.
            NextGenUtil.Instance.ResetTagNode(this);
            NextGenUtil.Instance.TagNode(this, tag);          
        }

        public void SetPointSpriteSize(float size)
        {
            // Only the field is stored here. The shader receives the new size on the next
            // UpdateData, which runs only after Start.
            m_size = size;
        }

    }
}
