/*
 * Keeps a pool of preallocated game effects for each effect type and fills those pools on a
 * background thread. The constructor makes an empty pool for each integer type value from 0 to 60
 * and prepares the thread. StartLoading runs LoadEffects on it, which creates a fixed number of
 * effects per type, and StopLoading joins it. GetEffect hands out pooled effects, the Stop
 * overloads halt them, and CreateEffect maps each type to its concrete effect class.
 */
namespace GarteRio
{
	using ExEngine;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using System;
	using System.Collections.Generic;
	using System.Threading;
	
	public class EffectMan : ExSingleton<EffectMan>
	{
		#region Const
		const int CPU_AFFINITY = 4;
		#endregion
		
		#region Fields
		/// <summary>
		/// One pool per effect type, keyed through GameEffect.TypeComparer; indexing it with a type
		/// that has no pool throws KeyNotFoundException.
		/// </summary>
		Dictionary<GameEffect.Type, Pool<GameEffect>> m_PoolMap;
		/// <summary>
		/// Last type asked of GetEffect; CreateNewEffect reads it, so any effect that a pool builds
		/// through its callback takes this type.
		/// </summary>
		GameEffect.Type m_CurType;
		
		Thread m_Thread;
		int[] m_CPUs = new int[]{ CPU_AFFINITY };
		/// <summary>
		/// Static, so the Count of every instance reports the same running total of preloaded
		/// effects, which LoadEffects raises on the loading thread.
		/// </summary>
		static int COUNT = 0;
		public int Count { get { return COUNT; } }
		#endregion
		
		#region Methods
		public EffectMan()
		{
			m_PoolMap = new Dictionary<GameEffect.Type, Pool<GameEffect>>(new GameEffect.TypeComparer());
			
			// The thread is only created here; StartLoading starts it, and a Thread can be started
			// at most once.
			m_Thread = new Thread(LoadEffects);
			
			LoadPools();
		}
		
		void LoadPools()
		{
			// Casts each integer from 0 to 60 to an effect type, so every type value in that range
			// gets a pool before LoadEffects or GetEffect look one up.
			for (int i = 0; i != 61; ++i)
			{
				Pool<GameEffect> pool = new Pool<GameEffect>();
				// Lets the pool build more effects on its own through CreateNewEffect, which
				// relies on m_CurType.
				pool.RegisterToCreate(CreateNewEffect);
				m_PoolMap.Add((GameEffect.Type)i, pool);
			}
		}
		public void StartLoading()
		{
			m_Thread.Start();
		}
		/// <summary>
		/// Blocks until LoadEffects ends, but only once something has been loaded; while COUNT is
		/// still 0 it returns at once.
		/// </summary>
		public void StopLoading()
		{
			if (COUNT > 0)
			{
				m_Thread.Join();
			}
		}
		/// <summary>
		/// Runs on m_Thread and fills the pools in this order, a type at a time. A type that
		/// appears twice, such as EXPLOSION_SMOKE's neighbours, gets its counts added to the same
		/// pool.
		/// </summary>
		void LoadEffects()
		{
			AddEffect(GameEffect.Type.BOUNDARY_CIRCLE, 1);
			AddEffect(GameEffect.Type.LEVEL_START, 1);
			AddEffect(GameEffect.Type.CONVEX_ACTIVATED, User.MAX_LEVEL);
			AddEffect(GameEffect.Type.LEVEL_CLEAR, 1);
			AddEffect(GameEffect.Type.CLOSE_MAP, 1);
			AddEffect(GameEffect.Type.PLAYER_DIE, 1);
			AddEffect(GameEffect.Type.PLAYER_EVOLVE, 1);
			AddEffect(GameEffect.Type.TRIANGLE_POINT, Point.MAX * Triangle.MAX);
			
			AddEffect(GameEffect.Type.EP_FLYING, EvolutionItem.POOL_COUNT);
			AddEffect(GameEffect.Type.EP_EATEN, EvolutionItem.POOL_COUNT);
			AddEffect(GameEffect.Type.EP_EATEN_ORANGE, ScoreItem.POOL_COUNT);
			AddEffect(GameEffect.Type.ITEM_ENEMY_GLOW_BLUE, LifeItem.POOL_COUNT);
			AddEffect(GameEffect.Type.ITEM_ENEMY_GLOW_GREEN, CPItem.POOL_COUNT);
			AddEffect(GameEffect.Type.ITEM_ENEMY_GLOW_YELLOW, BombItem.POOL_COUNT);
			
			AddEffect(GameEffect.Type.LIFE_WAIT, LifeItem.POOL_COUNT);
			AddEffect(GameEffect.Type.BOMB_WAIT, BombItem.POOL_COUNT);
			
			AddEffect(GameEffect.Type.TARGET, 5);
			AddEffect(GameEffect.Type.MISSED, 5);
			AddEffect(GameEffect.Type.SCORE, 5);
			AddEffect(GameEffect.Type.WARNING, 1);
			AddEffect(GameEffect.Type.COMBO, 1);
			AddEffect(GameEffect.Type.EVOLUTION, 1);
			AddEffect(GameEffect.Type.LIFE_UP, 1);
			AddEffect(GameEffect.Type.BOMB_UP, 1);
			
			AddEffect(GameEffect.Type.CP_WAIT_BLINK, CPItem.POOL_COUNT);
			AddEffect(GameEffect.Type.CP_FLY_TAIL, CPItem.POOL_COUNT);
			
			AddEffect(GameEffect.Type.CONVEX_ARROW, User.MAX_LEVEL);
			AddEffect(GameEffect.Type.CONVEX_ACTIVATED_BOSS, User.MAX_LEVEL);
			AddEffect(GameEffect.Type.CONVEX_PUTDOWN, User.MAX_LEVEL);
			AddEffect(GameEffect.Type.CONVEX_NEAR, User.MAX_LEVEL);
			
			AddEffect(GameEffect.Type.EXPLOSION_BRIGHTFLAME_SMALL, 10);
			AddEffect(GameEffect.Type.EXPLOSION_FADECIRCLE_SMALL, 10);
			
			AddEffect(GameEffect.Type.EXPLOSION_BRIGHTFLAME_SMALL, 10);
			AddEffect(GameEffect.Type.EXPLOSION_FADECIRCLE_SMALL, 10);
			
			AddEffect(GameEffect.Type.EXPLOSION_BRIGHTFLAME, 10);
			AddEffect(GameEffect.Type.EXPLOSION_FADECIRCLE, 10);
			
			AddEffect(GameEffect.Type.EXPLOSION_BRIGHTFLAME, 10);
			AddEffect(GameEffect.Type.EXPLOSION_FADECIRCLE, 10);
			
			AddEffect(GameEffect.Type.EXPLOSION_SMOKE, 20);
			
			AddEffect(GameEffect.Type.BOSS_EXPLOSION_FLASH, 1);
			AddEffect(GameEffect.Type.BOSS_EXPLOSION_BRIGHTFLAME, 1);
			AddEffect(GameEffect.Type.BOSS_EXPLOSION_FADECIRCLE, 1);
			AddEffect(GameEffect.Type.BOSS_EXPLOSION_SMOKE, 1);
			AddEffect(GameEffect.Type.BOSS_EXPLOSION_RAYS, 1);
			
			AddEffect(GameEffect.Type.EXPLOSION_BRIGHTFLAME_GREEN, 5);
			AddEffect(GameEffect.Type.EXPLOSION_FADECIRCLE_GREEN, 5);
			
			AddEffect(GameEffect.Type.POINT_EATEN_ENEMY, EvolutionItem.POOL_COUNT);
			
			AddEffect(GameEffect.Type.TRIANGLE_BROKEN, Triangle.MAX);
			AddEffect(GameEffect.Type.TRIANGLE_BROKEN_RED, 3);
			
			
			AddEffect(GameEffect.Type.TRI_BOMB_RAY, 1);
			AddEffect(GameEffect.Type.TRI_BOMB_FLASH, 1);
			
			AddEffect(GameEffect.Type.TRIANGLE_TRACE, Triangle.MAX);
			AddEffect(GameEffect.Type.TRIANGLE_DODGER_BOUNCE, 5);
			
			AddEffect(GameEffect.Type.TRINO_AVOIDER_TAIL, 20);
			AddEffect(GameEffect.Type.TRINO_AVOIDER_TAIL_BLUE, 20);
			
			AddEffect(GameEffect.Type.MULTISHIELD_DEBRIS, 5);
			AddEffect(GameEffect.Type.MULTISHIELD_DEBRIS_SMOKE, 5);
			
			AddEffect(GameEffect.Type.TRIANGLE_BREAKER_SIGN, 5);
			AddEffect(GameEffect.Type.TRIANGLE_BREAKER_BOUNCE, 5);
			
			AddEffect(GameEffect.Type.SHELLENEMY_SHELL, 10);
			
			AddEffect(GameEffect.Type.BOSS_EP, 1);
			AddEffect(GameEffect.Type.BOSSEP_SMOKE, 1);
			
			AddEffect(GameEffect.Type.BOSS_LEG_ACTIVE, 1);
		}
		/// <summary>
		/// Adds count new effects of one type to its pool; for count 5 it waits five times, adds
		/// five effects, then raises COUNT by 5. With count 0 it adds nothing.
		/// </summary>
		void AddEffect(GameEffect.Type type, int count)
		{
			Pool<GameEffect> pool = m_PoolMap[type];
			for (int i = 0; i != count; ++i)
			{
				// Before each effect is made, the loading thread blocks until LevelMan's
				// WaitLoading handle lets it go on, so effect creation is paced by LevelMan.
				ExSingleton<LevelMan>.Instance.WaitLoading.WaitOne();
				pool.AddObject(CreateEffect(type));
			}
			// COUNT rises only after the whole batch is in the pool, so it trails the pool size
			// while a batch is being made.
			COUNT += count;
		}
		
		/// <summary>
		/// Returns null rather than an effect when the pool for this type reports no objects, so
		/// callers must handle a null result.
		/// </summary>
		public GameEffect GetEffect(GameEffect.Type type)
		{
			Pool<GameEffect> pool = m_PoolMap[type];
			if (pool.Count > 0)
			{
				// Set before GetObject so that, should the pool build a new effect through
				// CreateNewEffect, it builds one of this type.
				m_CurType = type;
				GameEffect o = pool.GetObject();
				return o;
			}
			return null;
		}
		
		/// <summary>
		/// Calls Stop on every effect in this type's pool list.
		/// </summary>
		public void Stop(GameEffect.Type type)
		{
			Pool<GameEffect> pool = m_PoolMap[type];
			foreach (GameEffect fx in pool.List)
			{
				fx.Stop();
			}
		}
		/// <summary>
		/// Same as Stop(type) but across the pools of all types.
		/// </summary>
		public void Stop()
		{
			foreach(KeyValuePair<GameEffect.Type, Pool<GameEffect>> kvp in m_PoolMap)
			{
				foreach (GameEffect fx in kvp.Value.List)
				{
					fx.Stop();
				}
			}
		}
		
		GameEffect CreateNewEffect()
		{
			return CreateEffect(m_CurType);
		}

		/// <summary>
		/// Builds one effect for a type. Types that share the same ParticleEffect arguments fall
		/// through to a single constructor call, and a type with no case returns null.
		/// </summary>
		GameEffect CreateEffect(GameEffect.Type type)
		{
			GameEffect fx = null;
			switch (type)
			{
				case GameEffect.Type.BOUNDARY_CIRCLE:
					fx = new BoundaryCircleFX("Boundary Circle", "Particles\\CornerCircleFX");
					break;
					
				case GameEffect.Type.LEVEL_START:fx = new LevelStartEffect();break;
				
				case GameEffect.Type.LEVEL_CLEAR:	fx = new LevelClearEffect();break;
				case GameEffect.Type.CLOSE_MAP:fx = new CloseMapEffect();break;
				
				case GameEffect.Type.WARNING:			fx = new WarningEffect();break;
				case GameEffect.Type.COMBO:				fx = new ComboEffect();break;
				case GameEffect.Type.EVOLUTION:		fx = new EvolutionEffect();break;
				case GameEffect.Type.TARGET:			fx = new EnemyIndicatorEffect("Target", 40f, -2f);break;
				case GameEffect.Type.EP_FLYING:		fx = new UIEffect_EP();break;
					
				case GameEffect.Type.MISSED:			fx = new MissedEffect();break;
				case GameEffect.Type.SCORE:				fx = new ScoreEffect();break;
				
				//button highlight
				case GameEffect.Type.CONVEX_NEAR:	fx = new RotatingQuadEffect("convex_point_close", 4f);break;
    
				//boss - 3 leg blinking
				case GameEffect.Type.BOSS_LEG_ACTIVE:fx = new RotatingQuadEffect("boss_3_activeLeg", 3f);break;
				
				//shell
				case GameEffect.Type.SHELLENEMY_SHELL:fx = new ShellEffect();break;
				
				//boss's ep
				case GameEffect.Type.BOSS_EP: fx = new BossRewardBall();break;
				
				case GameEffect.Type.LIFE_UP:			fx = new LifeUpEffect();break;
				case GameEffect.Type.BOMB_UP:			fx = new BombUpEffect();break;
				
				//item indicator
				case GameEffect.Type.ITEM_ENEMY_GLOW_BLUE:fx = new EnemyIndicatorEffect("ItemGlow_lifeYellow", 40f, -2f);break;
				case GameEffect.Type.ITEM_ENEMY_GLOW_GREEN:fx = new EnemyIndicatorEffect("ItemGlow_green", 40f, -2f);break;
				case GameEffect.Type.ITEM_ENEMY_GLOW_YELLOW:fx = new EnemyIndicatorEffect("ItemGlow_purple", 40f, -2f);break;
				
				//non cyclic effects
				case GameEffect.Type.PLAYER_DIE:
				case GameEffect.Type.POINT_EATEN_ENEMY:
				case GameEffect.Type.PLAYER_EVOLVE:
				//trinagles
				case GameEffect.Type.TRIANGLE_POINT:
				case GameEffect.Type.CONVEX_ARROW:
				case GameEffect.Type.CONVEX_ACTIVATED_BOSS:
				case GameEffect.Type.CONVEX_PUTDOWN:
				//trinagles-exceptions
				case GameEffect.Type.TRI_BOMB_RAY:
				case GameEffect.Type.TRI_BOMB_RING:
				case GameEffect.Type.TRI_BOMB_FLASH:
				//trinagles-exceptions-dodger
				case GameEffect.Type.MULTISHIELD_DEBRIS:
				case GameEffect.Type.MULTISHIELD_DEBRIS_SMOKE:
				//trinagles-exceptions-breaker
				case GameEffect.Type.TRIANGLE_BREAKER_SIGN:
				case GameEffect.Type.TRINO_AVOIDER_TAIL:
				case GameEffect.Type.TRINO_AVOIDER_TAIL_BLUE:
				case GameEffect.Type.TRIANGLE_DODGER_BOUNCE:
				case GameEffect.Type.TRIANGLE_BREAKER_TRAIL:
				//triangle-broken
				case GameEffect.Type.TRIANGLE_BROKEN:
				case GameEffect.Type.TRIANGLE_BROKEN_RED:
				//player-die
				case GameEffect.Type.EXPLOSION_BRIGHTFLAME:
				case GameEffect.Type.EXPLOSION_FADECIRCLE:
				//triangle-broken-small
				case GameEffect.Type.EXPLOSION_BRIGHTFLAME_SMALL:
				case GameEffect.Type.EXPLOSION_FADECIRCLE_SMALL:
				//eaten-enemy
				case GameEffect.Type.EXPLOSION_BRIGHTFLAME_GREEN:
				case GameEffect.Type.EXPLOSION_FADECIRCLE_GREEN:
				
				case GameEffect.Type.EXPLOSION_SMOKE:
				
				case GameEffect.Type.CP_WAIT_BLINK:
				case GameEffect.Type.CP_FLY_TAIL:
				
				case GameEffect.Type.BOSS_EXPLOSION_FADECIRCLE:
				case GameEffect.Type.BOSS_EXPLOSION_SMOKE:
				case GameEffect.Type.BOSS_EXPLOSION_RAYS:
					// Each ParticleEffect gets the type value as its first argument; the other
					// three arguments differ between the groups below.
					fx = new ParticleEffect((int)type, false, 0, 1f);
				break;
				
				//非循環engine
				//boss
				case GameEffect.Type.BOSSEP_SMOKE: fx = new ParticleEffect((int)type, false, 0, 5.5f);break;
				
				case GameEffect.Type.TRIANGLE_TRACE:
					fx = new ParticleEffect((int)type, false, 1, 1f);
				break;
				
				case GameEffect.Type.EP_EATEN:
				case GameEffect.Type.EP_EATEN_ORANGE:
					fx = new ParticleEffect((int)type, false, 2, 4.5f);
				break;
				
				//縮小
				//breaker
				case GameEffect.Type.TRIANGLE_BREAKER_BOUNCE:
				//boss
				case GameEffect.Type.BOSS_EXPLOSION_FLASH:
				case GameEffect.Type.BOSS_EXPLOSION_BRIGHTFLAME:
					fx = new ParticleEffect((int)type, false, 2, 1f);
				break;
				
				case GameEffect.Type.LIFE_WAIT:
				case GameEffect.Type.BOMB_WAIT:
					fx = new ParticleEffect((int)type, false, 2, 0.5f);
				break;
    
				case GameEffect.Type.CONVEX_ACTIVATED:
					// CONVEX_ACTIVATED is the only type here that passes true as the second
					// argument.
					fx = new ParticleEffect((int)type, true, 0, 1f);
				break;
			}
			return fx;
		}
		#endregion
	}
}
