/*
 * Spawns enemies of one pooled class on timers built from a content file, and adjusts that
 * spawning in response to game messages. The constructor loads the content, reserves pool slots,
 * builds the ExSequence timers and subscribes to messages about enemy, ship and boss deaths, level
 * clear and map activation. Start subscribes to per-run messages and plays the start and end
 * timers, or leaves them for the evolution or time-over messages to play. The start timer begins a
 * looping spawn sequence and an optional update sequence that adjusts spawn interval, count and
 * maximum. Live enemies are kept in a list that death messages shrink, and positions inside
 * tracked triangles are skipped.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Microsoft.Xna.Framework;
using ExEngine;


namespace GarteRio
{
    public class EnemyGen
    {
        private const string SPAWN_RANDOM = "random";
        private const string SPAWN_POINTS = "points";

        private const float SPAWN_PAUSE_INTERVAL = 3f;

        private EnemyGenContent m_Content;
        /// <summary>
        /// Taken from the content at construction; Start and OnLevelEndWarning assign it back to
        /// m_Content.SPAWN before spawning runs again.
        /// </summary>
        private EnemyGenContent.Spawn m_SpawnContent;
        /// <summary>
        /// Next index into SPAWN.Points for "points" spawning; it wraps to 0 once it reaches
        /// NumPoints.
        /// </summary>
        private int m_IndexPoints;
        /// <summary>
        /// Enemies spawned here that are still in play; its count is checked against SPAWN.Max and
        /// the pool size before each spawn.
        /// </summary>
        private LinkedList<Enemy> m_listEnemy;
        /// <summary>
        /// Reused buffer for the four edge positions in GetRandomPos, cleared on each call instead
        /// of allocated.
        /// </summary>
        private List<Vector3> m_listCandidatePos;
        /// <summary>
        /// Triangles currently in the world; a spawn position inside any of them is skipped.
        /// </summary>
        private List<Triangle> m_listTriangle;

        /// <summary>
        /// The handlers are kept as fields so that Register and UnRegister get the same delegate
        /// instances.
        /// </summary>
        private Action<Triangle> m_OnAddTriangle;
        private Action<Triangle> m_OnRemoveTriangle;
        private Action<Triangle, ExColNode> m_OnTriangleEaten;
        private Action<Vector3> m_OnShipPos;
        private Action<Enemy> m_OnEnemyDie;
        private Action m_OnShipDie;
        private Action<int> m_OnUserEvolved;
        private Action m_OnLevelBeignWarning;
        private Action m_OnLevelEndWarning;
        private Action m_OnBombExplode;
        private Action<Enemy_18, ExColNode> m_OnEnemyAttachedToBoss;
        private Action m_OnMapActivated;
        private Action m_OnLevelClear;
        private Action m_OnBossDie;

        private ExSequence m_StartInv;
        private ExSequence m_EndInv;
        private ExSequence m_SpawnInv;
        private ExSequence m_UpdateInv;
        private ExSequence m_ResumeSpawnInv;

        private Vector3 m_ShipPos;

        /// <summary>
        /// True from StartSpawnInterval until Stop or OnLevelEndWarning; PauseSpawn does nothing
        /// while it is false.
        /// </summary>
        private bool m_SpawnStarted;

        public EnemyGen(string contentFile, bool test)
        {
            // content -- enemy gen parameter
            if (test)
            {
                // In test mode, content is read from the Test folder through LoadFromFile and the
                // pool is filled through AddEnemyFromFile, instead of the regular content loaders.
                m_Content = ExContent.Instance.LoadFromFile<EnemyGenContent>("Test\\" + contentFile);
                EnemyPoolMan.Instance.AddEnemyFromFile(m_Content.ENEMY_CLASS.Name, m_Content.ENEMY_CLASS.PoolCount);
            }
            else
            {
                m_Content = ExContent.Instance.Load<EnemyGenContent>(contentFile);
                EnemyPoolMan.Instance.AddEnemy(m_Content.ENEMY_CLASS.Name, m_Content.ENEMY_CLASS.PoolCount);
            }
            m_SpawnContent = m_Content.SPAWN;

            // list
            m_listEnemy = new LinkedList<Enemy>();
            m_listCandidatePos = new List<Vector3>(4);
            m_listTriangle = new List<Triangle>();

            LoadInterval();
            LoadActions();

        }
        private void LoadInterval()
        {
            // Waits START.Time seconds, then OnStart begins spawning.
            m_StartInv = new ExSequence(new ExWaitInterval(m_Content.START.Time),
                                                 new ExFuncInterval(OnStart));

            // An end timer exists only when END.Time is positive; otherwise m_EndInv stays null
            // and the evolution or time-over handlers call Stop directly.
            if (m_Content.END.Time > 0)
            {
                m_EndInv = new ExSequence(new ExWaitInterval(m_Content.END.Time),
                                                     new ExFuncInterval(Stop));
            }

            // OnSpawn runs before the wait, so when this sequence loops the first wave comes at
            // once and later waves come every SPAWN.Interval. The wait is Children[1], which
            // StartSpawnInterval updates.
            m_SpawnInv = new ExSequence(new ExFuncInterval(OnSpawn),
                                                 new ExWaitInterval(m_Content.SPAWN.Interval));

            if (m_Content.UPDATE.Interval > 0)
            {
                m_UpdateInv = new ExSequence(new ExWaitInterval(m_Content.UPDATE.Interval),
                                                      new ExFuncInterval(OnUpdate));
            }

            // After a pause from a bomb or a ship death, spawning resumes once this sequence has
            // waited SPAWN_PAUSE_INTERVAL seconds.
            m_ResumeSpawnInv = new ExSequence(new ExWaitInterval(SPAWN_PAUSE_INTERVAL),
                                                       new ExFuncInterval(ResumeSpawn));
        }
        private void LoadActions()
        {
            m_OnShipPos = OnShipPos;
            m_OnEnemyDie = OnEnemyDie;
            m_OnShipDie = OnShipDie;
            m_OnUserEvolved = OnUserEvolved;
            m_OnLevelBeignWarning = OnLevelBeignWarning;
            m_OnLevelEndWarning = OnLevelEndWarning;
            m_OnBombExplode = OnBombExplode;
            m_OnAddTriangle = OnAddTriangle;
            m_OnRemoveTriangle = OnRemoveTriangle;
            m_OnTriangleEaten = OnTriangleEaten;
            m_OnEnemyAttachedToBoss = OnEnemyAttachedToBoss;
            m_OnMapActivated = OnMapActivated;
            m_OnLevelClear = OnLevelClear;
            m_OnBossDie = OnBossDie;

            // These subscriptions are made once here and are not removed by Stop, unlike the ones
            // Start adds.
            ExMessenger.Instance.Register<Enemy>("MSG_ENEMY_DIE", m_OnEnemyDie);
            ExMessenger.Instance.Register("MSG_SHIP_DIE", m_OnShipDie);
            ExMessenger.Instance.Register<Enemy_18, ExColNode>("MSG_ENEMY18_COL_BOSS", m_OnEnemyAttachedToBoss);
            ExMessenger.Instance.Register("MSG_MAP_ACTIVATED", m_OnMapActivated);
            ExMessenger.Instance.Register("MSG_LEVEL_CLEAR", m_OnLevelClear);
            ExMessenger.Instance.Register("MSG_BOSS_DIE", m_OnBossDie);
        }
        private void StartSpawnInterval()
        {
            m_SpawnStarted = true;

            // The loop starts only when stopped, so a running loop is not restarted; pausing and
            // resuming around the assignment updates the wait to the current SPAWN.Interval. For
            // example, Interval 2 with SpawnIntervalPlus -0.5 gives a 1.5 second wait after one
            // update.
            if (m_SpawnInv.GetStatus() == ExInterval.Status.Stop)
            {
                m_SpawnInv.Loop();
            }

            m_SpawnInv.Pause();
            (m_SpawnInv.Children[1] as ExWaitInterval).WaitTime = m_Content.SPAWN.Interval;
            m_SpawnInv.Resume();
        }
        public void Start()
        {
            m_SpawnStarted = false;
            // Resets per-run state so that each Start begins with SPAWN taken from m_SpawnContent
            // and "points" spawning back at the first point.
            m_Content.SPAWN = m_SpawnContent;
            m_IndexPoints = 0;

            // user -- after evolution
            if (m_Content.START.AfterEvolution || m_Content.END.AfterEvolution)
            {
                ExMessenger.Instance.Register<int>("MSG_USER_EVOLVED", m_OnUserEvolved);
            }

            // user -- after time over
            if (m_Content.START.AfterTimeOver || m_Content.END.AfterTimeOver)
            {
                ExMessenger.Instance.Register("MSG_LEVEL_BEGINWARNING", m_OnLevelBeignWarning);
                ExMessenger.Instance.Register("MSG_LEVEL_ENDWARNING", m_OnLevelEndWarning);
            }

            // bomb
            ExMessenger.Instance.Register("MSG_BOMB_EXPLODE", m_OnBombExplode);

            // triangle
            ExMessenger.Instance.Register<Triangle>("MSG_TRIANGLE_CREATE", m_OnAddTriangle);
            ExMessenger.Instance.Register<Triangle>("MSG_TRIANGLE_BROKEN", m_OnRemoveTriangle);
            ExMessenger.Instance.Register<Triangle>("MSG_TRIANGLE_SHRINK", m_OnRemoveTriangle);
            ExMessenger.Instance.Register<Triangle, ExColNode>("MSG_TRIANGLE_EATEN", m_OnTriangleEaten);

            // A phase that waits for evolution or time-over is not played here; OnUserEvolved or
            // OnLevelBeignWarning plays it later.
            if (!(m_Content.START.AfterEvolution || m_Content.START.AfterTimeOver))
            {
                m_StartInv.Play();
            }

            if (m_EndInv != null
             && !(m_Content.END.AfterEvolution || m_Content.END.AfterTimeOver))
            {
                m_EndInv.Play();
            }
        }
        public void Stop()
        {
            // Stop halts the timers and per-run subscriptions but leaves spawned enemies in place;
            // Clear removes those.
            m_SpawnStarted = false;

            m_StartInv.Stop();

            if (m_EndInv != null)
            {
                m_EndInv.Stop();
            }
            if (m_UpdateInv != null)
            {
                m_UpdateInv.Stop();
            }

            m_SpawnInv.Stop();

            // These conditions must stay in step with Start so that each subscription made there
            // is removed here.
            if (m_Content.START.AfterEvolution || m_Content.END.AfterEvolution)
            {
                ExMessenger.Instance.UnRegister<int>("MSG_USER_EVOLVED", m_OnUserEvolved);
            }

            if (m_Content.START.AfterTimeOver || m_Content.END.AfterTimeOver)
            {
                ExMessenger.Instance.UnRegister("MSG_LEVEL_BEGINWARNING", m_OnLevelBeignWarning);
                ExMessenger.Instance.UnRegister("MSG_LEVEL_ENDWARNING", m_OnLevelEndWarning);
            }

            ExMessenger.Instance.UnRegister("MSG_BOMB_EXPLODE", m_OnBombExplode);
            ExMessenger.Instance.UnRegister<Triangle>("MSG_TRIANGLE_CREATE", m_OnAddTriangle);
            ExMessenger.Instance.UnRegister<Triangle>("MSG_TRIANGLE_BROKEN", m_OnRemoveTriangle);
            ExMessenger.Instance.UnRegister<Triangle>("MSG_TRIANGLE_SHRINK", m_OnRemoveTriangle);
            ExMessenger.Instance.UnRegister<Triangle, ExColNode>("MSG_TRIANGLE_EATEN", m_OnTriangleEaten);

            m_ResumeSpawnInv.Stop();

            m_listTriangle.Clear();

            // Reorders the spawn points so that the next run visits them in a new order.
            ShufflePoints();

        }
        public void Clear()
        {
            foreach (Enemy enemy in m_listEnemy)
            {
                // Each enemy gets End and EndTip(true) before the list is emptied.
                enemy.End();
                enemy.EndTip(true);
            }


            m_listEnemy.Clear();
        }
        private void OnStart()
        {
            StartSpawnInterval();

            if (m_UpdateInv != null)
            {
                m_UpdateInv.Loop();
            }
        }
        private void OnUpdate()
        {
            // Each update tick adds the configured deltas; with Count 2 and SpawnCountPlus 1,
            // waves have 3 enemies after the first tick and 4 after the second.
            m_Content.SPAWN.Interval += m_Content.UPDATE.SpawnIntervalPlus;
            m_Content.SPAWN.Count += m_Content.UPDATE.SpawnCountPlus;
            m_Content.SPAWN.Max += m_Content.UPDATE.SpawnMaxPlus;

            StartSpawnInterval();
        }
        private void OnSpawn()
        {
            // With WaitUntilZero set, no wave spawns until every enemy from earlier waves has been
            // removed from the list.
            if (m_Content.SPAWN.WaitUntilZero)
            {
                if (m_listEnemy.Count > 0)
                {
                    return;
                }
            }

            for (int i = 0; i < m_Content.SPAWN.Count; i++)
            {
                // Spawning stops early when the list reaches SPAWN.Max or the pool size, so a wave
                // can be smaller than Count.
                if (m_listEnemy.Count >= m_Content.SPAWN.Max)
                {
                    return;
                }

                if (m_listEnemy.Count >= m_Content.ENEMY_CLASS.PoolCount)
                {
                    return;
                }

                Enemy enemy = EnemyPoolMan.Instance.GetEnemy(m_Content.ENEMY_CLASS.Name);
                Vector3 spawningPos = GetSpawningPos();

                // A position inside a triangle skips this one spawn; the loop goes on with the
                // next, so the wave ends up smaller.
                if (CheckInsideTriangles(ref spawningPos))
                {
                    continue;
                }

                enemy.Begin(spawningPos);
                m_listEnemy.AddLast(enemy);
                ExMessenger.Instance.Send<Enemy>("MSG_ENEMY_SPAWN", enemy);
            }
        }
        private bool CheckInsideTriangles(ref Vector3 spawningPos)
        {
            for (int i = 0; i < m_listTriangle.Count; i++)
            {
                if (m_listTriangle[i].CheckInside(spawningPos, 0f))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Only when ClearWhenTrinoDie is set does a ship death remove tracked triangles and all
        /// enemies and pause spawning for SPAWN_PAUSE_INTERVAL seconds.
        /// </summary>
        private void OnShipDie()
        {
            if (m_Content.SPAWN.ClearWhenTrinoDie)
            {
                m_listTriangle.Clear();
                Clear();
                PauseSpawn();
            }
        }
        private void PauseSpawn()
        {
            // Pausing happens only after spawning has started, so a bomb or ship death before
            // OnStart does not schedule a resume.
            if (m_SpawnStarted)
            {
                m_SpawnInv.Pause();
                if (m_UpdateInv != null)
                {
                    m_UpdateInv.Pause();
                }
                m_ResumeSpawnInv.Play();
            }
        }
        private void ResumeSpawn()
        {
            m_SpawnInv.Resume();
            if (m_UpdateInv != null)
            {
                m_UpdateInv.Resume();
            }
        }
        private void OnEnemyDie(Enemy enemy)
        {
            m_listEnemy.Remove(enemy);
        }
        /// <summary>
        /// An Enemy_18 that attaches to the boss leaves the list and no longer counts toward
        /// SPAWN.Max.
        /// </summary>
        private void OnEnemyAttachedToBoss(Enemy_18 enemy, ExColNode colNode)
        {
            m_listEnemy.Remove(enemy);
        }
        /// <summary>
        /// Triggers the phases that wait for evolution; an end phase with no end timer stops the
        /// generator at once.
        /// </summary>
        private void OnUserEvolved(int nPointMax)
        {
            if (m_Content.START.AfterEvolution)
            {
                m_StartInv.Play();
            }

            if (m_Content.END.AfterEvolution)
            {
                if (m_EndInv != null)
                {
                    m_EndInv.Play();
                }
                else
                {
                    Stop();
                }
            }
        }
        /// <summary>
        /// The start of the time-over warning plays the phases that wait for time-over, just as
        /// OnUserEvolved does for evolution.
        /// </summary>
        private void OnLevelBeignWarning()
        {
            if (m_Content.START.AfterTimeOver)
            {
                m_StartInv.Play();
            }

            if (m_Content.END.AfterTimeOver)
            {
                if (m_EndInv != null)
                {
                    m_EndInv.Play();
                }
                else
                {
                    Stop();
                }
            }
        }
        /// <summary>
        /// The end of the warning halts all timers and resets spawn state, but keeps the message
        /// subscriptions and leaves existing enemies alive.
        /// </summary>
        private void OnLevelEndWarning()
        {
            if (m_Content.START.AfterTimeOver)
            {
                m_StartInv.Stop();
            }

            if (m_Content.END.AfterTimeOver)
            {
                if (m_EndInv != null)
                {
                    m_EndInv.Stop();
                }
            }

            if (m_UpdateInv != null)
            {
                m_UpdateInv.Stop();
            }

            m_SpawnStarted = false;

            m_SpawnInv.Stop();
            m_ResumeSpawnInv.Stop();


            m_listTriangle.Clear();

            m_Content.SPAWN = m_SpawnContent;
            m_IndexPoints = 0;
        }
        private void ReqShipPos()
        {
            ExMessenger.Instance.Send<Action<Vector3>>("MSG_REQ_SHIP_POS", m_OnShipPos);
        }
        private void OnShipPos(Vector3 pos)
        {
            m_ShipPos = pos;
        }
        private void OnBombExplode()
        {
            PauseSpawn();
        }
        private void OnAddTriangle(Triangle triangle)
        {
            m_listTriangle.Add(triangle);
        }
        /// <summary>
        /// Triangles that are broken or shrunk are both dropped from spawn checks.
        /// </summary>
        private void OnRemoveTriangle(Triangle triangle)
        {
            m_listTriangle.Remove(triangle);
        }
        private void OnTriangleEaten(Triangle triangle, ExColNode colNode)
        {
            m_listTriangle.Remove(triangle);
        }

        private Vector3 GetSpawningPos()
        {
            // Any Type other than "random" or "points" falls back to random spawning.
            if (m_Content.SPAWN.Type == SPAWN_RANDOM)
            {
                return GetRandomPos();
            }
            else if (m_Content.SPAWN.Type == SPAWN_POINTS)
            {
                return GetSpecificPos();
            }
            else
            {
                return GetRandomPos();
            }
        }
        /// <summary>
        /// Picks a random point in the world and moves it onto one of the four edges. With a width
        /// of 800 and a height of 600, the point (120, -50) gives (-400,-50), (400,-50), (120,-300)
        /// and (120,300), and one of these is chosen at random. Z is always 0.
        /// </summary>
        private Vector3 GetRandomPos()
        {
            // Get temp pos
            Vector3 tempPos = new Vector3();

            float width = Config.WORLD_WIDTH / 2;
            float height = Config.WORLD_HEIGHT / 2;

            tempPos.X = Main.random.Next((int)-width, (int)width);
            tempPos.Y = Main.random.Next((int)-height, (int)height);

            // Create candidates
            m_listCandidatePos.Clear();
            m_listCandidatePos.Add(new Vector3(-width, tempPos.Y, tempPos.Z));
            m_listCandidatePos.Add(new Vector3(width, tempPos.Y, tempPos.Z));
            m_listCandidatePos.Add(new Vector3(tempPos.X, -height, tempPos.Z));
            m_listCandidatePos.Add(new Vector3(tempPos.X, height, tempPos.Z));

            return m_listCandidatePos[Main.random.Next(m_listCandidatePos.Count)];
        }
        private Vector3 GetSpecificPos()
        {
            // With no points configured, "points" spawning falls back to random edge positions.
            if (m_Content.SPAWN.NumPoints == 0)
            {
                return GetRandomPos();
            }
            else
            {
                if (m_IndexPoints >= m_Content.SPAWN.NumPoints)
                {
                    m_IndexPoints = 0;
                }

                // Points are stored as fractions of the half world size; (0.5, -1) in an 800 by
                // 600 world maps to (200, -300, 0).
                Vector3 specificPos = m_Content.SPAWN.Points[m_IndexPoints++];
                return new Vector3(specificPos.X * Config.WORLD_WIDTH / 2,
                                   specificPos.Y * Config.WORLD_HEIGHT / 2,
                                   0);
            }
        }
        private void ShufflePoints()
        {
            // Shuffles the points in place: at each step a random entry among the first i is moved
            // to index i - 1, and that part is then left alone. With 0 or 1 points the loop does
            // not run.
            for (int i = m_Content.SPAWN.NumPoints; i > 1; i--)
            {
                int nextIdx = Main.random.Next() % i;
                Vector3 next = m_Content.SPAWN.Points[nextIdx];
                m_Content.SPAWN.Points.RemoveAt(nextIdx);
                m_Content.SPAWN.Points.Insert(i - 1, next);
            }
        }
        // count num of item carriers
        public int GetNumItemCarrier(Item.Type type)
        {
            int num = 0;

            IEnumerator iter = m_listEnemy.GetEnumerator();
            while (iter.MoveNext())
            {
                Enemy enemy = (Enemy)(iter.Current);
                if (enemy.ItemType == type)
                {
                    num++;
                }
            }

            return num;
        }
        public int GetNumOfEnemyCloseBy(Vector3 pos, float distance)
        {
            int num = 0;

            IEnumerator iter = m_listEnemy.GetEnumerator();
            while (iter.MoveNext())
            {
                Enemy enemy = (Enemy)(iter.Current);
                // Only enemies strictly closer than distance are counted.
                if (Vector3.Distance(enemy.GetPos(), pos) < distance)
                {
                    num++;
                }
            }

            return num;
        }


        private void OnMapActivated()
        {
            IEnumerator iter = m_listEnemy.GetEnumerator();
            while (iter.MoveNext())
            {
                Enemy enemy = (Enemy)(iter.Current);
                // When the map activates, enemies that carry CP switch to carrying SCORE.
                if (enemy.ItemType == Item.Type.CP)
                {
                    enemy.SetItemType(Item.Type.SCORE);
                }
            }
        }
        private void OnLevelClear()
        {
            // Enemies are removed first, then timers and per-run subscriptions are stopped.
            Clear();
            Stop();
        }
        private void OnBossDie()
        {
            Clear();
            Stop();
        }
    }
}
