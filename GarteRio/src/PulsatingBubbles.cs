/*
 * Draws an animated bubble on a plane model using the PulsatingBubble shader, attached under the
 * node passed to the constructor. Construction sets the shader constants and a random starting
 * rotation, then loads the model, effect and particle atlas and attaches the plane. Start shows
 * the plane with a chosen atlas image and registers UpdateData as a recurring task. Each update
 * sends the time and a rotation to the shader; while a fade-out is active, it also raises
 * NormalizedAge toward 1 and then calls End, which hides the plane and unregisters the task.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;


namespace GarteRio
{
    public class PulsatingBubbles
    {
        ExModelNode obj;
        ExNode root;
        ExTextureAtlas atlas;
        Texture2D FX_texture;
        Matrix FX_rotateMatrix;
        float FX_frequency;
        float FX_scaleFactor;
        float rotateAngle;
        Boolean m_fadeOut;
        float m_normalAge;
        float m_fadeOutlength;
        ExTask.TASK m_Update;

        public PulsatingBubbles(ExNode parent)
        {
            root = parent;
            Initialize();
        }

        /// <summary>
        /// The FX values must be set before LoadContent, because SetShaderInputs copies them into
        /// the effect. The task delegate is cached so Start and End register and unregister the
        /// same instance.
        /// </summary>
        protected void Initialize()
        {
            FX_frequency = 5f;
            FX_scaleFactor = 0.5f;
            // The starting angle is random in the range 0 to 360 degrees, so bubbles created
            // together do not turn in step.
            rotateAngle = (float)Main.random.NextDouble() * 360;
            FX_rotateMatrix = Matrix.CreateRotationY(MathHelper.ToRadians(rotateAngle));

            m_Update = UpdateData;

            LoadContent();
        }

        protected void LoadContent()
        {
            obj = ExSingleton<ExContent>.Instance.Load<ExModelNode>("Models\\Effects\\plane_1");
            obj.Effect = ExSingleton<ExContent>.Instance.LoadEffect("Shaders\\PulsatingBubble", true);
            atlas = ExSingleton<ExContent>.Instance.Load<ExTextureAtlas>(
                "Images\\ParticleImages\\bigTextureAtlas");
            FX_texture = ExSingleton<ExContent>.Instance.Load<Texture2D>("Images\\ParticleImages\\bigTexture");

            SetShaderInputs(obj.Effect);

            obj.SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
            obj.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            obj.SetLocalRotate(new Vector3(90, 0, 0));

            root.AttachChild(obj);
        }

        /// <summary>
        /// Every parameter name used here must exist in the PulsatingBubble shader. bubble_blue is
        /// the atlas region shown until Start or SetTexture selects another.
        /// </summary>
        private void SetShaderInputs(Effect demoEffect)
        {
            demoEffect.Parameters["frequency"].SetValue(FX_frequency);
            demoEffect.Parameters["scaleFactor"].SetValue(FX_scaleFactor);
            demoEffect.Parameters["Texture"].SetValue(FX_texture);
            demoEffect.Parameters["startUV"].SetValue(atlas.GetCoord("bubble_blue").StartUV);
            demoEffect.Parameters["dimensionUV"].SetValue(atlas.GetCoord("bubble_blue").DimUV);
            demoEffect.Parameters["RotationMatrix"].SetValue(FX_rotateMatrix);
        }

        public ExTask.ReturnType UpdateData(GameTime gameTime)
        {
            float currentTime = (float)gameTime.TotalGameTime.TotalSeconds;
            // The angle grows by one degree per update regardless of elapsed time, so the spin
            // speed follows the update rate.
            rotateAngle += 1;
            FX_rotateMatrix = Matrix.CreateRotationY(MathHelper.ToRadians(rotateAngle));

            Effect myeffect = obj.Effect;
            myeffect.Parameters["CurrentTime"].SetValue(currentTime);
            myeffect.Parameters["RotationMatrix"].SetValue(FX_rotateMatrix);
            myeffect.Parameters["FadeOut"].SetValue(m_fadeOut);

            if (m_fadeOut)
            {
                if (m_normalAge < 1)
                {
                    myeffect.Parameters["NormalizedAge"].SetValue(m_normalAge);
                    // Each update adds 1/(length*60), so at 60 updates a second a 2-second fade
                    // takes 120 updates to reach 1.
                    m_normalAge += 1f / (m_fadeOutlength * 60);
                }
                else
                {
                    // Clears the fade parameters in the shader before End hides the plane, leaving
                    // the effect unfaded while hidden.
                    m_fadeOut = false;
                    m_normalAge = 0f;
                    myeffect.Parameters["FadeOut"].SetValue(m_fadeOut);
                    myeffect.Parameters["NormalizedAge"].SetValue(m_normalAge);
                    End();
                }
            }

            // Always returns Continue, so the task is removed only when End unregisters it.
            return ExTask.ReturnType.Continue;
        }

        public void SetPosition(Vector3 newPosition)
        {
            obj.SetLocalTranslate(newPosition);
        }

        public void SetScale(Vector3 newScale)
        {
            obj.SetLocalScale(newScale);
        }

        public void Start(String texture)
        {
            m_normalAge = 0;
            m_fadeOut = false;
            obj.Hide = false;
            String textureKey = GetTextureKey(texture);

            obj.Effect.Parameters["startUV"].SetValue(atlas.GetCoord(textureKey).StartUV);
            obj.Effect.Parameters["dimensionUV"].SetValue(atlas.GetCoord(textureKey).DimUV);
            obj.Effect.Parameters["FadeOut"].SetValue(m_fadeOut);
            obj.Effect.Parameters["NormalizedAge"].SetValue(m_normalAge);
            ExSingleton<ExTask>.Instance.Register(m_Update);
        }

        /// <summary>
        /// Strips everything up to the last backslash to get the atlas key, so "a\\b\\name" gives
        /// "name". With no backslash, LastIndexOf returns -1 and Substring(0) keeps the whole
        /// string.
        /// </summary>
        private String GetTextureKey(String filename)
        {
            int k = filename.LastIndexOf('\\');
            return filename.Substring(k + 1);
        }

        public void End()
        {
            obj.Hide = true;
            ExSingleton<ExTask>.Instance.UnRegister(m_Update);
        }

        /// <summary>
        /// Only arms the fade. The age advances in UpdateData, so the fade progresses only while
        /// the task registered by Start is running.
        /// </summary>
        public void FadeOut(float fadeOutLength)
        {
            m_fadeOutlength = fadeOutLength;
            m_fadeOut = true;
        }

        /// <summary>
        /// Cancels a fade without hiding the plane or unregistering its update task.
        /// </summary>
        public void StopFadeOut()
        {
            m_normalAge = 0f;
            m_fadeOut = false;
            obj.Effect.Parameters["FadeOut"].SetValue(m_fadeOut);
            obj.Effect.Parameters["NormalizedAge"].SetValue(m_normalAge);
        }

        /// <summary>
        /// Changes only the atlas region. Unlike Start, it neither resets the fade state nor
        /// registers the update task.
        /// </summary>
        public void SetTexture(String newFileName)
        {
            String textureKey = GetTextureKey(newFileName);
            obj.Effect.Parameters["startUV"].SetValue(atlas.GetCoord(textureKey).StartUV);
            obj.Effect.Parameters["dimensionUV"].SetValue(atlas.GetCoord(textureKey).DimUV);
        }
    }
}
