/*
 * Keeps one pool of enemies per full type name and fills it by reflection. AddEnemy and
 * AddEnemyFromFile create a pool on first use, register a create callback, then top the pool up to
 * the requested size; the two paths differ only in the flag passed to Enemy.Init. GetEnemy stores
 * the requested type in m_CurType before asking the pool, because the registered callbacks read
 * that field to know what to build. RemoveEnemy disposes a pool and forgets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExEngine;

namespace GarteRio
{
    /// <summary>
    /// One object pool per enemy type name. The type string is a full type name in this assembly,
    /// such as "GarteRio.X", and is created by reflection.
    /// </summary>
    public class EnemyPoolMan : ExSingleton<EnemyPoolMan>
    {
        public int Count { get { return COUNT; } }
        #region Field
        Dictionary<string, Pool<Enemy>> m_EnemyPoolMap;
        /// <summary>
        /// Shared by GetEnemy and both create callbacks; it holds the type last requested through
        /// GetEnemy.
        /// </summary>
        string m_CurType;
        /// <summary>
        /// Running total of enemies created by AddEnemy only; neither AddEnemyFromFile nor
        /// RemoveEnemy changes it.
        /// </summary>
        int COUNT;
        #endregion
        #region Constructor
        public EnemyPoolMan()
        {
            m_EnemyPoolMap = new Dictionary<string, Pool<Enemy>>();
        }
        #endregion
        #region Method
        public void AddEnemy(string type, int count)
        {
            Pool<Enemy> enemyPool = null; 
            if (!m_EnemyPoolMap.TryGetValue(type, out enemyPool))
            {
                enemyPool = new Pool<Enemy>(); 
                enemyPool.RegisterToCreate(new Pool<Enemy>.FuncCreateObject(CreateNewEnemy));
                m_EnemyPoolMap.Add(type, enemyPool);
            }
            // Only the shortfall is created: a pool of 3 asked for 5 gives c = 2 and COUNT grows
            // by 2, while a pool of 3 asked for 2 gives c = -1, so nothing is added.
            int c = count - enemyPool.Count;
            for (int i = 0; i < c; i++)
			{
                enemyPool.AddObject(CreateEnemy(type));
			} 
            if (c > 0)
            {
                COUNT += c;
            }
        }
        public Enemy GetEnemy(string type)
        {
            m_CurType = type;
            return m_EnemyPoolMap[type].GetObject();
        }
        private Enemy CreateNewEnemy()
        {
            return CreateEnemy(m_CurType); 
        }
        /// <summary>
        /// The type must name an Enemy subclass in this assembly with a parameterless constructor;
        /// Init gets the name without its namespace, so "GarteRio.X" becomes "X".
        /// </summary>
        private Enemy CreateEnemy(string type)
        {
            Enemy enemy = Assembly.GetExecutingAssembly().CreateInstance(type) as Enemy;
            enemy.Init(type.Replace("GarteRio.", ""), false);
            return enemy;
        }
        public void RemoveEnemy(string type)
        {
            Pool<Enemy> pool = null;
            if(!m_EnemyPoolMap.TryGetValue(type, out pool))
            {
                return;
            }
            pool.Dispose();
            m_EnemyPoolMap.Remove(type);
        }
		public void AddEnemyFromFile(string type, int count)
		{
            // Because the pool is removed first, the lookup below always misses and a fresh pool
            // with the file-based callback is built.
            RemoveEnemy(type);
			Pool<Enemy> pool = null;
			if (!m_EnemyPoolMap.TryGetValue(type, out pool))
			{
				pool = new Pool<Enemy>();
				pool.RegisterToCreate(new Pool<Enemy>.FuncCreateObject(CreateNewEnemyFromFile));
				m_EnemyPoolMap.Add(type, pool);
			}
            // The fresh pool starts from its own Count, so the private overload receives a
            // positive count and its != loop ends.
            if (pool.Count < count)
            {
                AddEnemyFromFile(pool, type, (count - pool.Count));
            }
		}
        private void AddEnemyFromFile(Pool<Enemy> pool, string type, int count)
        { 
			for (int i = 0; i != count; i++)
			{
				pool.AddObject(CreateEnemyFromFile(type));
			}
		}
		private Enemy CreateNewEnemyFromFile()
		{
			return CreateEnemyFromFile(m_CurType);
		} 
		
		private Enemy CreateEnemyFromFile(string type)
		{

			Enemy enemy = Assembly.GetExecutingAssembly().CreateInstance(type) as Enemy;
            enemy.Init(type.Replace("GarteRio.", ""), true);
			return enemy;

		}
        #endregion
    }
}
