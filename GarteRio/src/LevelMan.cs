/*
 * Keeps a pool of loaded levels keyed by Level.MakeKey(chapter, level) and loads upcoming ones on
 * a background thread. A cursor made of m_nChapter and m_nLevel names the level to hand out next.
 * StartLoading marks that level ready if it is already pooled, or wakes LoadNextLevel to build it.
 * GetNextLevel waits on m_WaitLoading, makes the cursor's level current, advances the cursor and
 * starts loading the next one. The constructor starts the worker thread, and StopLoading ends it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Microsoft.Xna.Framework;

using ExEngine;
using ExEngine.SceneGraph;

namespace GarteRio
{
    /// <summary>
    /// 關卡管理
    /// </summary>
    public class LevelMan : ExSingleton<LevelMan>
    {
        const int CPU_AFFINITY = 3;

        Dictionary<int, Level> m_LevelPool;
        Level m_CurrentLevel = null;
        int m_nChapter = 0;
        int m_nLevel = 0;

        // 背景下載
        bool m_Loading;
        /// <summary>
        /// Auto-reset, so each Set wakes the worker for exactly one load.
        /// </summary>
        AutoResetEvent m_StartLoading;
        /// <summary>
        /// Manual-reset event that is signalled once the cursor's level is in the pool;
        /// StartLoading resets it each time the cursor moves.
        /// </summary>
        ManualResetEvent m_WaitLoading;
        Thread m_Thread;
        int[] m_CPUs = new int[] { CPU_AFFINITY };

        // 玩家
        User m_User = null;

        public LevelMan()
        {
            m_LevelPool = new Dictionary<int, Level>(Game.MAX_LEVEL * Game.MAX_CHAPTER);
            m_Loading = true;
            m_StartLoading = new AutoResetEvent(false);
            // Starts signalled, so a wait before any StartLoading returns at once.
            m_WaitLoading = new ManualResetEvent(true);
            m_Thread = new Thread(LoadNextLevel);
            m_Thread.Start();
        }

        /// <summary> 開始跑 </summary>
        public void SetStartLevelKey(int nLevelKey)
        {
            m_nChapter = Level.GetChapter(nLevelKey);
            m_nLevel = Level.GetLevel(nLevelKey);
            StartLoading();
        }

        /// <summary> 當前關卡 </summary>
        public int CurrentLevelKey
        {
            // Throws until GetNextLevel has set m_CurrentLevel, as do the other current-level
            // properties; only IsBossLevel checks for null.
            get { return m_CurrentLevel.KEY; }
        }
        /// <summary> 當前關卡主題 </summary>
        public int CurrentChapter
        {
            get { return m_CurrentLevel.CHAPTER; }
        }
        /// <summary> 當前關卡 </summary>
        public int CurrentLevel
        {
            get { return m_CurrentLevel.LEVEL; }
        }
        public bool IsBossLevel
        {
            get { return m_CurrentLevel != null && m_CurrentLevel.IsBossLevel; }
        }

        public bool IsTimeOver
        {
            get
            {
                return m_CurrentLevel.IsTimeOver;
            }
        }

        /// <summary> 下個關卡 (流程中) </summary>
        public int NextLevelKey
        {
            get { return Level.MakeKey(m_nChapter, m_nLevel); }
        }
        /// <summary> 下個關卡主題  (流程中) </summary>
        public int NextChapter
        {
            get { return m_nChapter; }
        }
        /// <summary> 下個關卡 (流程中) </summary>
        public int NextLevel
        {
            get { return m_nLevel; }
        }
        /// <summary> 玩家 </summary>
        public User User
        {
            set { m_User = value; }
        }
        public ManualResetEvent WaitLoading
        {
            get { return m_WaitLoading; } 
        }

        /// <summary> 下一關卡主題 </summary>
        public Level GetNextLevel()
        {
            m_WaitLoading.WaitOne();

            // Takes the level at the cursor, then advances. With MAX_LEVEL 5, chapter 0 level 4
            // moves to chapter 1 level 0.
            m_CurrentLevel = m_LevelPool[Level.MakeKey(m_nChapter, m_nLevel)];
            m_nLevel++;

            if (m_nLevel >= Game.MAX_LEVEL)
            {
                m_nLevel = 0;
                m_nChapter++;
            }

            // Past the last chapter the cursor wraps to the first level, which is loaded like
            // any other if it is not already pooled.
            if (m_nChapter >= Game.MAX_CHAPTER)
            {
                m_nChapter = 0;
                m_nLevel = 0;
            }
            StartLoading();

            return m_CurrentLevel;
        }

        public void LoadTestLevel(string fileName, int nChapter, int nLevel)
        {
            // The indexer replaces any level already pooled at this key, and a pooled key makes
            // StartLoading skip the worker.
            m_LevelPool[Level.MakeKey(nChapter, nLevel)] = new Level(fileName, nChapter, nLevel);
        }

        /// <summary> 開始讀取關卡 </summary>
        void StartLoading()
        {
            // Reset first, so GetNextLevel blocks until the level at the new cursor is available.
            m_WaitLoading.Reset();

            if (m_LevelPool.ContainsKey(Level.MakeKey(m_nChapter, m_nLevel)))
            {
                m_WaitLoading.Set();
            }
            else
            {
                m_StartLoading.Set();
            }
        }

        public void StopLoading()
        {
            // The flag is cleared before the worker is woken, so it breaks out instead of loading;
            // Join waits for the thread to exit.
            m_Loading = false;
            m_StartLoading.Set();
            m_Thread.Join();
        }

        void LoadNextLevel()
        {
            while (true)
            {
                m_StartLoading.WaitOne();

                if (m_Loading == false)
                {
                    break;
                }

                // Reads the cursor at the moment it runs. Add throws on a key that is already
                // pooled, but StartLoading only signals for missing keys.
                m_LevelPool.Add(Level.MakeKey(m_nChapter, m_nLevel), new Level(m_nChapter, m_nLevel));
                m_WaitLoading.Set();
            }
        }
    }
}
