/*
 * Defines the base type for poolable game effects and the enum naming every effect kind.
 * Subclasses override IsWaiting to report when an instance is idle, and override Stop to end
 * playback; the defaults report never idle and do nothing. The nested comparer lets Type serve as
 * a key in hashed collections.
 */
using System.Collections.Generic;
using ExEngine;



namespace GarteRio
{
	public class GameEffect : IPoolable
	{
		public enum Type
		{
			PLAYER_DIE				= 0,

			EP_EATEN				,
			EP_EATEN_ORANGE			,
			POINT_EATEN_ENEMY		,
			PLAYER_EVOLVE			,

			TRIANGLE_POINT			,
			CONVEX_ARROW			,

			CONVEX_ACTIVATED_BOSS	,
			CONVEX_ACTIVATED		,
			CONVEX_PUTDOWN			,
			TRI_BOMB_RAY			,
			TRI_BOMB_RING			,
			TRI_BOMB_FLASH			,
			MULTISHIELD_DEBRIS		,
			MULTISHIELD_DEBRIS_SMOKE,
			TRIANGLE_BREAKER_SIGN	,
			TRINO_AVOIDER_TAIL		,
			TRINO_AVOIDER_TAIL_BLUE	,
			TRIANGLE_DODGER_BOUNCE	,
			TRIANGLE_BREAKER_TRAIL	,
			TRIANGLE_BREAKER_BOUNCE	,
			TRIANGLE_BROKEN			,
			TRIANGLE_BROKEN_RED		,
			TRIANGLE_TRACE			,

			EXPLOSION_BRIGHTFLAME	,
			EXPLOSION_FADECIRCLE	,
			EXPLOSION_BRIGHTFLAME_SMALL	,
			EXPLOSION_FADECIRCLE_SMALL	,
			EXPLOSION_BRIGHTFLAME_GREEN	,
			EXPLOSION_FADECIRCLE_GREEN	,
			EXPLOSION_SMOKE			,

			CP_WAIT_BLINK			,
			CP_FLY_TAIL				,
			LIFE_WAIT				,
			BOMB_WAIT				,

			BOSS_EXPLOSION_FLASH	,
			BOSS_EXPLOSION_BRIGHTFLAME,
			BOSS_EXPLOSION_FADECIRCLE,
			BOSS_EXPLOSION_SMOKE	,
			BOSS_EXPLOSION_RAYS		,

			BOSSEP_SMOKE			,
			SHELLENEMY_SHELL		,
			BOSS_EP					,

			BOUNDARY_CIRCLE			,
			EVOLUTION				,

			WARNING					,
			CLOSE_MAP				,
			LEVEL_START				,
			LEVEL_CLEAR				,
			COMBO					,
			SCORE					,
			MISSED					,
			LIFE_UP					,
			BOMB_UP					,

			CONVEX_NEAR				,

			BOSS_LEG_ACTIVE			,

			EP_FLYING				,

			TARGET					,

			ITEM_ENEMY_GLOW_BLUE	,
			ITEM_ENEMY_GLOW_YELLOW	,
			ITEM_ENEMY_GLOW_GREEN	,

			/// <summary>
			/// Members run from 0 without gaps, so MAX equals the number of effect kinds above it.
			/// </summary>
			MAX						,
		}

		/// <summary>
		/// Compares kinds by value and hashes each one to its underlying integer, so distinct kinds
		/// get distinct hash codes.
		/// </summary>
		public class TypeComparer : IEqualityComparer<Type>
		{
			public bool Equals( Type lhs, Type rhs )
			{
				return (lhs == rhs);
			}

			public int GetHashCode( Type type )
			{
				return (int) type;
			}
		}

		public virtual bool IsWaiting()
		{
			return false;
		}

		public virtual void Stop()
		{

		}

	}
}
