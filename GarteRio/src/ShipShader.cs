/*
 * Replaces an animated actor's effect with a custom shader. The shader reuses the actor's existing
 * diffuse texture, adds the given gloss map and an environment cube map, and sets fixed lighting
 * with one directional light on and a second light off. A task registered in the constructor then
 * updates the eye position from the camera each frame, but only while the actor is visible and
 * attached to a parent.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ExEngine;
using ExEngine.SceneGraph;

namespace GarteRio
{
    public class ShipShader
    {
        ExActorNode actor;
        /// <summary>
        /// Holds the delegate that is registered with ExTask.
        /// </summary>
        ExTask.TASK m_UpdateShaderData;

        Effect customFX;

        public ShipShader(ExActorNode actor, Texture2D glossMap)
        {
            this.actor = actor;

            // Read from the current effect by semantic before actor.Effect is replaced below,
            // since the custom shader needs the same diffuse texture.
            Texture2D diffuseMap = actor.Effect.Parameters.GetParameterBySemantic("DIFFUSEMAP0").GetValueTexture2D();

            customFX = ExSingleton<ExContent>.Instance.LoadEffect("Shaders\\AnimModelShader", true);

            TextureCube reflectionMap = ExSingleton<ExContent>.Instance.Load<TextureCube>("Images\\FXTextures\\reflectionMap");
        
            customFX.Parameters["EnvironmentMap"].SetValue(reflectionMap);
            customFX.Parameters["DiffuseTexture0"].SetValue(diffuseMap);
            customFX.Parameters["GlossTexture0"].SetValue(glossMap);

            customFX.Parameters["Contrast"].SetValue(1.5f);
            customFX.Parameters["Brightness"].SetValue(1.0f);
            customFX.Parameters["AmbientColor"].SetValue(new Vector3(0.2f, 0.2f, 0.2f));
            
            customFX.Parameters["Light1On"].SetValue(true);
            // The light points along normalized (1, 0, -1), about (0.707, 0, -0.707).
            customFX.Parameters["Light1Direction"].SetValue(Vector3.Normalize(new Vector3(1, 0, -1)));
            customFX.Parameters["Light1DiffuseColor"].SetValue(new Vector3(0.8f, 0.8f, 0.8f));
            customFX.Parameters["Light1SpecularColor"].SetValue(new Vector3(1.0f, 1.0f, 1.0f));
            customFX.Parameters["Light1Shininess"].SetValue(16.578f);

            customFX.Parameters["Light2On"].SetValue(false);
            customFX.Parameters["Light2Position"].SetValue(new Vector3(0f, 0f, 0f));
            customFX.Parameters["Light2DiffuseColor"].SetValue(new Vector3(0.0f, 0.0f, 0.0f));
            customFX.Parameters["Light2SpecularColor"].SetValue(new Vector3(1.0f, 0.29f, 0.28f));
            customFX.Parameters["Light2Shininess"].SetValue(16.000f);
            customFX.Parameters["Light2Modifier"].SetValue(new Vector4(0f, 0f, 0f, 0f));

            // The new effect is assigned only after all its parameters are set.
            actor.Effect = customFX;

            // Update Shader with the recent View/Projection matrix.
            m_UpdateShaderData = UpdateShaderData;
            ExSingleton<ExTask>.Instance.Register(m_UpdateShaderData);
            
        }
        

        ExTask.ReturnType UpdateShaderData(GameTime time)
        {
            // Skipped while the actor is hidden or detached; the task returns Continue either way,
            // so it keeps being called.
            if (!actor.Hide && actor.Parent != null)
            {
                customFX.Parameters["EyePosition"].SetValue(ExSingleton<Camera>.Instance.Cam.GetWorldPosition());
            }
            return ExTask.ReturnType.Continue;
        }
    }
}
