/*
 * Plays a three-layer particle burst under a scene node chosen by the caller, after a delay. The
 * constructor loads each particle system onto one shared atlas texture and groups the three under
 * a single holder node. Play moves that holder to the new root, sets the delay and starts a
 * sequence that waits and then starts all three emitters. Stop halts the emitters and detaches the
 * holder, and Stop(root) does this only when the given node is the current root. IsWaiting reports
 * whether the ball emitter has stopped.
 */
using System;
using Microsoft.Xna.Framework;

using ExEngine;
using ExEngine.SceneGraph;

namespace GarteRio
{
    class BossRewardBall : GameEffect
    {
        ExParticleSystemNode m_Ball;
        ExParticleSystemNode m_RedSmoke;
        ExParticleSystemNode m_PinkSoul;
        ExNode m_bossEP;
        ExNode m_Root;
        /// <summary>
        /// Runs m_WaitInterval and then PlaySprite; Play rewrites the wait time before each run.
        /// </summary>
        ExSequence m_EffectDelayPlay;
        ExWaitInterval m_WaitInterval;

        public override bool IsWaiting()
        {
            return m_Ball.IsStopped;
        }

        public BossRewardBall()
        {
            m_Ball = LoadParticleSettings("Particles\\BossEP_Center_Ball", "BossEPCenter");
            m_RedSmoke = LoadParticleSettings("Particles\\BossEP_Center_RedSmoke", "BossEPRedSmoke");
            m_PinkSoul = LoadParticleSettings("Particles\\BossEP_Center_PinkSoul", "BossEPPinkSoul");

            // The delay starts at zero; Play sets the real value each time.
            m_WaitInterval = new ExWaitInterval(0);
            m_EffectDelayPlay = new ExSequence(m_WaitInterval, new ExFuncInterval(PlaySprite));

            m_bossEP = new ExNode("BossEPNode");
            m_bossEP.AttachChild(m_Ball);
            m_bossEP.AttachChild(m_RedSmoke);
            m_bossEP.AttachChild(m_PinkSoul);
        }

        /// <summary>
        /// Loads the setting from xml and points it at the shared atlas texture while the
        /// point-sprite system is built. It passes the sub-image's UV start and size to the shader,
        /// then puts the original texture name back so the setting object keeps the name it was
        /// loaded with.
        /// </summary>
        private ExParticleSystemNode LoadParticleSettings(String xml, String name)
        {
            ExTextureAtlas bigTextureAtlas = ExSingleton<ExContent>.Instance.Load<ExTextureAtlas>("Images\\ParticleImages\\bigTextureAtlas");
            Vector2 startUV = Vector2.Zero;
            Vector2 dimUV = Vector2.Zero;

            ExFixedParticleSetting fixedParticleSetting = ExSingleton<ExContent>.Instance.Load<ExFixedParticleSetting>(xml);
            String originalTextureName = fixedParticleSetting.TextureName;
            // The atlas is keyed by the bare file name, not the full content path.
            String textureName = GetTextureKey(fixedParticleSetting.TextureName);
            fixedParticleSetting.TextureName = "Images\\ParticleImages\\bigTexture"; //The only texture we use for particles

            startUV = bigTextureAtlas.GetCoord(textureName).StartUV;
            dimUV = bigTextureAtlas.GetCoord(textureName).DimUV;

            ExParticleSystemNode pS = new ExPointSpritePS(name, fixedParticleSetting);

            pS.Effect.Parameters["startUV"].SetValue(startUV);
            pS.Effect.Parameters["dimensionUV"].SetValue(dimUV);
            fixedParticleSetting.TextureName = originalTextureName;
            
            return pS;
        }

        /// <summary>
        /// Returns the text after the last backslash; "Particles\\ball" gives "ball". With no
        /// backslash, LastIndexOf gives -1 and the whole string comes back.
        /// </summary>
        private String GetTextureKey(String filename)
        {
            int last = filename.LastIndexOf('\\');
            return filename.Substring(last + 1);
        }

        public void Play(ExNode root, float time)
        {
            // If the holder is still attached from an earlier Play, it is detached through its
            // current parent first, so it never hangs under two roots.
            if (m_bossEP.Parent != null)
            {
                Stop(m_bossEP.Parent);
            }
            
            m_Root = root;
            m_Root.AttachChild(m_bossEP);

            m_WaitInterval.WaitTime = time;
            m_EffectDelayPlay.Play();
        }

        public override void Stop()
        {
            StopSprite();
            // A null m_Root means nothing is attached, so a second Stop skips the detach.
            if (m_Root != null)
            {
                DetachAllParticles();
                m_Root = null;
            }
        }

        public void Stop(ExNode root)
        {
            if (m_Root == root)
            {
                Stop();
            }
        }

        private void DetachAllParticles()
        {
            m_Root.DetachChild(m_bossEP);
        }

        private void PlaySprite()
        {
            m_Ball.Play();
            m_RedSmoke.Play();
            m_PinkSoul.Play();
        }

        private void StopSprite()
        {
            m_Ball.Stop();
            m_RedSmoke.Stop();
            m_PinkSoul.Stop();
        }
    }
}
