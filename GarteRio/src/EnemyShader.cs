/*
 * Replaces an enemy actor's effect with a custom animated-model shader. The shader reuses the
 * actor's existing diffuse texture and adds a gloss map and a cube reflection map, a fixed
 * directional light and a second point light that starts switched off. Begin registers a per-frame
 * task that keeps the shader's eye position on the camera, and subscribes to
 * MSG_ENEMY_UPDATELIGHTING so the second light follows LightingMan's lightning state. End removes
 * both registrations and switches the second light off. Begin and End are meant to be called in
 * pairs, since they register and unregister the same cached delegates.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;

namespace GarteRio
{
    /// <summary>
    /// This class manages all Enemy 3D model's custom shader effect and other animation.
    /// </summary>
    /// <remarks>
    /// If there is no more dynamic style shader effect, this class combines with EnemyController.
    /// </remarks>
    public class EnemyShader
    {
        #region Variables
        private ExActorNode actor;
        private ExTask.TASK m_UpdateShaderData;
        
        private Effect customFX;

        /// <summary>
        /// Light2On and Light2Position are kept as parameter handles because they change on every
        /// lightning message. The other parameters are looked up by name.
        /// </summary>
        private EffectParameter effectParamLight2On;        //for light 2, the lightning bolt's light;
        private EffectParameter effectParamLight2Position;

        // Used to update the lightning bolt light
        private Action m_UpdateLightningLight;
        #endregion Variables
        #region Methods
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="actor">The enemy model to apply custom effect.</param>
        /// <param name="glossMap">The model's gloss map</param>
        public EnemyShader(ExActorNode actor, Texture2D glossMap)
        {
            this.actor = actor;
            // The diffuse texture must be read before actor.Effect is replaced at the end of the
            // constructor, because after that the actor's effect is customFX.
            Texture2D diffuseMap = actor.Effect.Parameters.GetParameterBySemantic("DIFFUSEMAP0").GetValueTexture2D();

            customFX = ExContent.Instance.LoadEffect("Shaders\\AnimModelShader", true);
            TextureCube reflectionMap = ExContent.Instance.Load < TextureCube>("Images\\FXTextures\\reflectionMap");            
            
            customFX.Parameters["EnvironmentMap"].SetValue(reflectionMap);
            customFX.Parameters["DiffuseTexture0"].SetValue(diffuseMap);
            customFX.Parameters["GlossTexture0"].SetValue(glossMap);


            customFX.Parameters["Contrast"].SetValue(1f);
            customFX.Parameters["Brightness"].SetValue(1f);
            customFX.Parameters["AmbientColor"].SetValue(new Vector3(0.20f, 0.20f, 0.20f));

            customFX.Parameters["Light1On"].SetValue(true);
            // Normalizing (1, 0, -1) gives about (0.707, 0, -0.707), a unit direction for the main
            // light.
            customFX.Parameters["Light1Direction"].SetValue(Vector3.Normalize(new Vector3(1f, 0, -1.0f)));
            customFX.Parameters["Light1DiffuseColor"].SetValue(new Vector3(0.8f, 0.8f, 0.8f));
            customFX.Parameters["Light1SpecularColor"].SetValue(new Vector3(1f, 1f, 1f));
            customFX.Parameters["Light1Shininess"].SetValue(16.578f);            


            effectParamLight2On = customFX.Parameters["Light2On"];
            effectParamLight2Position = customFX.Parameters["Light2Position"];
            // Light 2 starts switched off at the origin, and only UpdateLightningLight turns it
            // on.
            effectParamLight2On.SetValue(false);
            effectParamLight2Position.SetValue(new Vector3(0, 0, 0));
            customFX.Parameters["Light2DiffuseColor"].SetValue(new Vector3(0.28f, 0.28f, 1f));
            customFX.Parameters["Light2SpecularColor"].SetValue(new Vector3(0.28f, 0.29f, 1f));
            customFX.Parameters["Light2Shininess"].SetValue(16f);
                        
            customFX.Parameters["Light2Modifier"].SetValue(new Vector4(2, 60, 100, 1));

            actor.Effect = customFX;
            m_UpdateShaderData = UpdateShaderData;
            m_UpdateLightningLight = UpdateLightningLight;
        }

        private ExTask.ReturnType UpdateShaderData(GameTime time)
        {
            // Hidden or detached enemies skip the camera lookup, so EyePosition keeps its last
            // value until the enemy is shown and attached again.
            if (!actor.Hide && actor.Parent!=null)
            {
                customFX.Parameters["EyePosition"].SetValue(ExSingleton<Camera>.Instance.Cam.GetWorldPosition());
            }
            // Returning Continue keeps the task registered, so it runs every frame until End
            // unregisters it.
            return ExTask.ReturnType.Continue;
        }

        public void Begin()
        {
            // Detect lightning bolts
            ExMessenger.Instance.Register("MSG_ENEMY_UPDATELIGHTING", m_UpdateLightningLight); 
            // Keeps the eye position on the camera while the enemy plays.
            ExTask.Instance.Register(m_UpdateShaderData);

            // Resetting and then updating sets light 2 from LightingMan's current state right
            // away, rather than waiting for the next lightning message.
            ResetLightningLight();
            UpdateLightningLight();
        }

        public void End()
        {
            // Stop detecting lightning bolts
            ExMessenger.Instance.UnRegister("MSG_ENEMY_UPDATELIGHTING", m_UpdateLightningLight); 
            ExTask.Instance.UnRegister(m_UpdateShaderData);
                        
            ResetLightningLight();           
        }

        public void ResetLightningLight()
        {
            effectParamLight2On.SetValue(false);
        }

        private void UpdateLightningLight()
        {
            // Light 2 is on only while LightingMan reports at least one active triangle. When the
            // light is off, its position is left as it was last set.
            bool on = LightingMan.Instance.ActiveTriCount > 0;
            effectParamLight2On.SetValue(on);
            if (on)
            {
                effectParamLight2Position.SetValue(LightingMan.Instance.LightPos);
            }
        }
        #endregion Methods
    }    
}
