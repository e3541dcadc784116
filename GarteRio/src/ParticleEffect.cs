/*
 * Wraps one particle system as a playable game effect. The constructor picks a settings asset by
 * index from XmlSource and loads it as one of three setting kinds. It points the texture name at
 * the shared atlas texture while the sprite is built, gives the shader the sub-image's UV start
 * and size, then restores the name. The Play overloads attach the sprite to a root, place it at a
 * point or a triangle's centroid, and start it at once or after a delay. Stop either detaches at
 * once or fades out first.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ExEngine;
using ExEngine.SceneGraph;

namespace GarteRio
{
	class ParticleEffect : GameEffect
	{
		private ExParticleSystemNode m_Sprite;
		/// <summary>
		/// This is the node the sprite was attached to by Play, or null once Stop has detached it.
		/// The Stop(root) overloads act only when their argument matches it.
		/// </summary>
		private ExNode m_Root;
		private Vector3 m_Pos;
		private List<Vector3> m_Points;
		private Vector3 m_MidPoint;
		private float m_emitterSize;

		/// <summary>
		/// Runs m_WaitInterval and then PlaySprite, which gives the delayed Play overload its start
		/// delay.
		/// </summary>
		private ExSequence m_EffectDelayPlay;
		private ExWaitInterval m_WaitInterval;

		/// <summary>
		/// Runs m_PlayWaitInterval and then StopSprite, so a fade-out from Stop(root, fadeTime)
		/// ends with the sprite stopped but still attached.
		/// </summary>
		private ExSequence m_EffectTimedPlay;
		private ExWaitInterval m_PlayWaitInterval;

		/// <summary>
		/// True only when no delayed start is in progress and the particle system itself has
		/// stopped.
		/// </summary>
		public override Boolean IsWaiting()
		{
			return m_EffectDelayPlay.GetStatus() == ExInterval.Status.Stop && m_Sprite.IsStopped;
		}

		/// <summary>
		/// Indexed by the constructor's type argument, and the trailing comments give each index. A
		/// type outside 0 to 40 throws.
		/// </summary>
		string[] XmlSource = new string[] {
			"Particles\\SolarEclipse",			//0
			"Particles\\EP_Eaten_Blue",			//1
			"Particles\\EP_Eaten_Orange",		//2
			"Particles\\EPointEatenByEnemyFX",	//3
			"Particles\\PlayerEvolveFX",		//4
			"Particles\\BlueLightExplosion",	//5
			"Particles\\BoundaryPointFX",		//6
			"Particles\\BoundaryPointFX_boss",	//7
			"Particles\\ConvexPointActivatedFX",//8
			"Particles\\TargetFX",				//9
			"Particles\\triangle_bomb_rays",	//10	
			"Particles\\triangle_bomb_rings",	//11
			"Particles\\Triangle_Bomb_Flash",	//12
			"Particles\\MultiShields_Debris",	//13
			"Particles\\MultiShields_Debris_Smoke",	//14
			"Particles\\Triangle_Breaker_Sign",	//15
			"Particles\\Trino_Avoider_Tail",	//16
			"Particles\\Trino_Avoider_Tail_Blue",	//17
			"Particles\\Triangle_Dodger_Bounce_Tail",//18
			"Particles\\Triangle_Breaker_Acc",	//19
			"Particles\\Triangle_Breaker_Bounce",	//20
			"Particles\\Triangle_Broken_Blue",	//21
			"Particles\\Triangle_Broken_Red",	//22
			"Particles\\Triangle_Trace",		//23
			"Particles\\Enemy_Explosion_BrightFlame",	//24
			"Particles\\Enemy_Explosion_FadeCircle",	//25
			"Particles\\Enemy_Explosion_BrightFlame_small",	//26
			"Particles\\Enemy_Explosion_FadeCircle_small",	//27	
			"Particles\\Enemy_Explosion_BrightFlame_Green",	//28
			"Particles\\Enemy_Explosion_FadeCircle_Green",	//29
			"Particles\\Enemy_Explosion_Smoke",	//30
			"Particles\\CP_Waiting_Green",	//31
			"Particles\\CP_Flying_Tail_Green_Smoke", //32
			"Particles\\LifeItem_Waiting_Swirl",	//33
			"Particles\\BombItem_Waiting_Swirl",	//34
			"Particles\\Boss_Explosion_Flash",	        //35
            "Particles\\Boss_Explosion_BrightFlame",    //36
            "Particles\\Boss_Explosion_FadeCircle",	    //37
            "Particles\\Boss_Explosion_Smoke",	        //38
            "Particles\\Boss_Explosion_Rays",           //39
            "Particles\\BossEP_Smoke",                  //40
		};

		public ParticleEffect(Int32 type, Boolean renderAfterModels, Int32 particleType, Single emitterScale)
		{
			String xmlSource = XmlSource[type];

			ExTextureAtlas atlas = ExSingleton<ExContent>.Instance.Load<ExTextureAtlas>("Images\\ParticleImages\\bigTextureAtlas");
			Vector2 startUV = Vector2.Zero;
			Vector2 dimUV = Vector2.Zero;				

			// particleType 0, 1 and 2 select the fixed, variable and mesh-sprite setting classes,
			// and each branch follows the same swap, build and restore steps.
			switch (particleType) 
			{
				case 0:	//ExFixedParticleSetting 
					ExFixedParticleSetting setting = ExSingleton<ExContent>.Instance.Load<ExFixedParticleSetting>(xmlSource);
					String tempTextureName = setting.TextureName;
        			String key = GetTextureKey(setting.TextureName);

					// The texture name points at the shared atlas texture only while the sprite is
					// constructed. It is set back afterwards so the loaded settings object keeps
					// its own name.
					setting.TextureName = "Images\\ParticleImages\\bigTexture";
					startUV = atlas.GetCoord(key).StartUV;
					dimUV = atlas.GetCoord(key).DimUV;

					m_Sprite = new ExPointSpritePS(type.ToString(), setting);

					// The shader receives where the sub-image starts in the atlas and its size in
					// UV units, looked up by the file-name key.
					m_Sprite.Effect.Parameters["startUV"].SetValue(startUV);
					m_Sprite.Effect.Parameters["dimensionUV"].SetValue(dimUV);

					setting.TextureName = tempTextureName;
					break;

				case 1:	//ExVariableParticleSetting 
					ExVariableParticleSetting variableSetting = ExSingleton<ExContent>.Instance.Load<ExVariableParticleSetting>(xmlSource);
					String tempTextureName2 = variableSetting.TextureName;
					String key2 = GetTextureKey(variableSetting.TextureName);

					variableSetting.TextureName = "Images\\ParticleImages\\bigTexture";
					startUV = atlas.GetCoord(key2).StartUV;
					dimUV = atlas.GetCoord(key2).DimUV;

					m_Sprite = new ExPointSpritePS(type.ToString(), variableSetting);

					m_Sprite.Effect.Parameters["startUV"].SetValue(startUV);
					m_Sprite.Effect.Parameters["dimensionUV"].SetValue(dimUV);

					variableSetting.TextureName = tempTextureName2;
					break;

				case 2:	//ExMeshSpriteParticleSetting
					ExMeshSpriteParticleSetting meshSetting = ExSingleton<ExContent>.Instance.Load<ExMeshSpriteParticleSetting>(xmlSource);
					String tempTextureName3 = meshSetting.TextureName;
					String key3 = GetTextureKey(meshSetting.TextureName);

					meshSetting.TextureName = "Images\\ParticleImages\\bigTexture";
					startUV = atlas.GetCoord(key3).StartUV;
					dimUV = atlas.GetCoord(key3).DimUV;

					m_Sprite = new ExMeshSpritePS(type.ToString(), meshSetting);

					m_Sprite.Effect.Parameters["startUV"].SetValue(startUV);
					m_Sprite.Effect.Parameters["dimensionUV"].SetValue(dimUV);

					meshSetting.TextureName = tempTextureName3;
					break;
			}
			

			m_Points = new List<Vector3>(3);

			m_WaitInterval = new ExWaitInterval(0);
			m_EffectDelayPlay = new ExSequence(
					m_WaitInterval,
					new ExFuncInterval(this.PlaySprite)
				);

			m_PlayWaitInterval = new ExWaitInterval(0);
			m_EffectTimedPlay = new ExSequence();
			m_EffectTimedPlay.Add(m_PlayWaitInterval);
			m_EffectTimedPlay.Add(new ExFuncInterval(this.StopSprite));

			if (renderAfterModels)
			{
				ExSingleton<NextGenUtil>.Instance.TagNode(m_Sprite, RenderTag.Effects);
			}

			m_emitterSize = emitterScale;

			if (type == 15 || type == 13)
			{
				m_Sprite.SetAlphaBlending(ExEngine.Graphics.ExAlphaBlendingMode.AdditiveBlending, true);
			}

		}

		/// <summary>
		/// Returns the part after the last backslash: for a\b\spark the last backslash is at 3, so
		/// Substring(4) gives spark. With no backslash, LastIndexOf is -1 and the whole name comes
		/// back.
		/// </summary>
		private String GetTextureKey(String filename)
		{
			Int32 lastSlash = filename.LastIndexOf('\\');
			return filename.Substring(lastSlash + 1);
		}

		/// <summary>
		/// Shared start for the public Play overloads. It stops the effect if it is still attached
		/// where this instance put it, and attaches it to the new root. It also cancels any pending
		/// delayed start and resets the wait to zero.
		/// </summary>
		private void Play(ExNode root)
		{
			if (m_Sprite.Parent != null)
				Stop(m_Sprite.Parent);

			m_Root = root;
			m_Root.AttachChild(m_Sprite);

			m_EffectDelayPlay.Stop();
			m_WaitInterval.WaitTime = 0.0;
		}

		/******
		 * Use this for effects on points
		 */
		public void Play(ExNode root, Vector3 pos)
		{
			Play(root);

			SetParticlePos(pos);
			m_Sprite.SetLocalScale(m_emitterSize);

			PlaySprite();
		}

		/*****
		 * Use this for effects for triangles
		 */
		public void Play(ExNode root, Vector3 trianglePoint1, Vector3 trianglePoint2, Vector3 trianglePoint3)
		{
			Play(root);

			SetTriangleParticlePos(trianglePoint1, trianglePoint2, trianglePoint3);
			m_Sprite.SetLocalScale(m_emitterSize);

			PlaySprite();
		}

		/******
		 * This play method adds the ability to delay the effect
		 */ 
		public void Play(ExNode root, Vector3 pos, Single delayTime)
		{
			Play(root);

			SetParticlePos(pos);

			// The delay goes into the wait interval, so PlaySprite runs after delayTime through
			// m_EffectDelayPlay instead of at once.
			m_WaitInterval.WaitTime = delayTime;
			m_Sprite.SetLocalScale(m_emitterSize);

			m_EffectDelayPlay.Play();

		}

		private void SetParticlePos(Vector3 pos)
		{
			m_Pos = pos;
			m_Sprite.SetLocalTranslate(pos);
		}

		private void SetTriangleParticlePos(Vector3 trianglePoint1, Vector3 trianglePoint2, Vector3 trianglePoint3)
		{
			// The emitter is placed at the centroid and given the corners relative to it.
			m_MidPoint = (trianglePoint1 + trianglePoint2 + trianglePoint3) / 3f;

			m_Points.Add(trianglePoint1 - m_MidPoint);
			m_Points.Add(trianglePoint2 - m_MidPoint);
			m_Points.Add(trianglePoint3 - m_MidPoint);

			Single totalLength = Vector3.Distance(m_Points[0], m_Points[1]);
			totalLength += Vector3.Distance(m_Points[1], m_Points[2]);
			totalLength += Vector3.Distance(m_Points[2], m_Points[0]);

			// The cast applies before the division: a perimeter of 31.9 becomes 31, and 31 / 3
			// gives 10 particles.
			Int32 maxParticles = (Int32) totalLength / 3;
			m_Sprite.SetMaxParticles(maxParticles);

			m_Sprite.SetLocalTranslate(m_MidPoint);
			m_Sprite.Emitter.SetTrianglePos(m_Points, false);

			// The list is cleared so the next triangle starts from an empty list.
			m_Points.Clear();
		}

		public override void Stop()
		{
			// Stops the particles and both sequences so no delayed start or timed stop fires
			// later, then detaches the sprite if it is attached.
			m_Sprite.Stop();

			m_EffectTimedPlay.Stop();
			m_EffectDelayPlay.Stop();

			if (m_Root != null)
			{
				m_Root.DetachChild(m_Sprite);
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

		public void Stop(ExNode root, Single fadeTime)
		{
			if (m_Root == root)
			{
				// Particles fade over fadeTime, and the timed sequence waits the same time before
				// stopping them. A root that does not match m_Root is ignored.
				m_Sprite.FadeOut(fadeTime);

				m_PlayWaitInterval.WaitTime = fadeTime;
				m_EffectTimedPlay.Play();
				}
		}

		private void DetachParent()
		{
			// Expects m_Root to be set; when it is null, this line throws.
			m_Root.DetachChild(m_Sprite);
			m_Root = null;
		}

		private void PlaySprite()
		{
			m_Sprite.Play();
		}

		private void StopSprite()
		{
			m_Sprite.Stop();
		}
	}
}
