using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;


namespace GarteRio
{
    /// <summary>Wrap particle system around, so it seems like visual effect
    /// for game input usage.</summary>
    public class BoundaryCircleFX :GameEffect
    {
        private ExNode m_Root;
        private ExParticleSystemNode m_Sprite;

        /// <summary>Determine whether sprite is still animate, if not loop can be exited.</summary>
        /// <returns>True if the sprite has stopped, otherwise false.</returns>
        public override bool IsWaiting()
        {
            return m_Sprite.IsStopped;
        }

        /// <summary>
        /// Loads the per-effect setting, takes the sub-image key from its texture name, and renders
        /// from the shared big texture using that region's UVs.
        /// </summary>
        public BoundaryCircleFX(string effectName, string xml)
        {
            // Use the 512x512 texture atlas instead-----
            ExTextureAtlas texAtlas = ExSingleton<ExContent>.Instance.Load<ExTextureAtlas>(@"Images\ParticleImages\bigTextureAtlas");

            // Have default variables-----
            Vector2 _startUV = Vector2.Zero;
            Vector2 _dimUV = Vector2.Zero;

            // This is to override the texture data obtain from the XML file---
            ExFixedParticleSetting setting = ExSingleton<ExContent>.Instance.Load<ExFixedParticleSetting>(xml);
            string originalTexName = setting.TextureName;

            // Get the effect specific texture UV-----
            string texKey = GetTextureKey(setting.TextureName);
            // The shared setting is changed only for the construction of the sprite and is
            // restored at the end.
            setting.TextureName = @"Images\ParticleImages\bigTexture";
    
            _startUV = texAtlas.GetCoord(texKey).StartUV;
            _dimUV = texAtlas.GetCoord(texKey).DimUV;

            // Use the point sprite system to use the 512x512 texture atlas
            m_Sprite = new ExPointSpritePS(effectName, setting);
            m_Sprite.Effect.Parameters["startUV"].SetValue(_startUV);
            m_Sprite.Effect.Parameters["dimensionUV"].SetValue(_dimUV);
            m_Sprite.SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
            m_Sprite.SetPointSprite(2048, true);
                       

            // Tag the node to special rendering queue-
            ExSingleton<NextGenUtil>.Instance.TagNode(m_Sprite, RenderTag.WallEffect);

            // Restore back-----
            setting.TextureName = originalTexName;
        }
                

        private string GetTextureKey(string filename)
        {
            // Without a backslash LastIndexOf gives -1, and the whole name is used as the key.
            int i = filename.LastIndexOf('\\');
            return filename.Substring(i + 1);
        }
        

        /// <summary>Play the effect by given root node.
        /// Effect will attact to that node and play.
        /// Note: multiple set of effects with different nodes allow.
        ///       single set of effects can play only once.</summary>
        /// <param name="root"></param>
        public void Play(ExNode root)
        {
            m_Root = root;
            m_Root.AttachChild(m_Sprite);
            m_Sprite.Play();
        }

        
        /// <summary>Stop effect animations for previous
        /// attached node.</summary>
        /// <remarks>Effect will stop regardless of last node or
        /// any specific node.</remarks>
        public override void Stop()
        {
            if (m_Root != null)
            {
                m_Root.DetachChild(m_Sprite);
                m_Root = null;
            }
            
            m_Sprite.Stop();
        }

        
        /// <summary>Effect will only stop if the given node is
        /// same as the node set.</summary>
        /// <param name="root">The node to check whether it is
        /// play the effect before.</param>
        public void Stop(ExNode root)
        {
            // Reference comparison; a null root matches when no root is set.
            if (m_Root == root)
            {
                Stop();
            }
        }
    }
}
