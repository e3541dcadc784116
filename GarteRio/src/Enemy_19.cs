/*
 * Runs a boss enemy made of one body and a ring of legs, where each leg can hold one Enemy_18 on
 * its hook joint. A state machine cycles the boss through several phases: it drifts toward the
 * ship, slows to a stop, and then either points legs that hold enemies at the ship to attack or
 * points empty legs at free Enemy_18s to catch them. A bomb hit, or a shadow triangle that
 * contains the root, stuns it instead. Global messages keep the list of free Enemy_18s current and
 * drive the polygon map whose points sit on the legs. That map activates once no leg holds an
 * enemy, and trapping and then clearing it kills the boss. Init must run before Begin, and End
 * undoes what Begin registered.
 */
#region

using System;
using System.Collections.Generic;
using ExEngine;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace GarteRio
{
    // 리아 BOSS
    internal class Enemy_19 : Enemy
    {
        // 상태
        private const string STATE_MOVE = "STATE_MOVE";
        private const string STATE_STOP = "STATE_STOP";
        /// <summary>
        /// The AIM/ATTACK TRINO pair turns a leg that holds an enemy toward the ship; the
        /// AIM_ENEMY/CATCH_ENEMY pair turns an empty leg toward a free Enemy_18.
        /// </summary>
        private const string STATE_AIM_TRINO = "STATE_AIM_TRINO";
        private const string STATE_ATTACK_TRINO = "STATE_ATTACK_TRINO";
        private const string STATE_AIM_ENEMY = "STATE_AIM_ENEMY";
        private const string STATE_CATCH_ENEMY = "STATE_CATCH_ENEMY";
        private const string STATE_STUNNED = "STATE_STUNNED";

        // 상수
        private const float MOVE_TIME = 4.0f;
        /// <summary>
        /// Playback speed of the swim clip; Leg.LoadConvexPoint also reuses this value as a scale
        /// on the hook offset.
        /// </summary>
        private const float MOVE_ANIM_SPPED = 0.25f;
        private const float MOVE_MIN_SPEED = 0.0f;
        /// <summary>
        /// Speeds are translation per update, not per second, because every move adds m_Direction
        /// or the heading times m_Speed each frame. MOVE_ACCEL changes m_Speed by 2 per second of
        /// game time, so going from 0 to the cap of 2 takes about one second.
        /// </summary>
        private const float MOVE_MAX_SPEED = 2.0f;
        private const float MOVE_ACCEL = 2.0f;
        /// <summary>
        /// Angular speeds handed to Steer; the turn rate falls as the boss commits, from 200 while
        /// moving to 15 during a leg attack.
        /// </summary>
        private const float MOVE_ANG_SPPED = 200.0f;
        private const float AIM_TRINO_ANG_SPPED = 50.0f;
        private const float ATTACK_TRINO_ANG_SPEED = 15.0f;
        private const float AIM_ENEMY_ANG_SPPED = 80.0f;
        private const float CATCH_ENEMY_ANG_SPEED = 30.0f;
        private const float WAIT_AIM = 1.0f;
        private const float WAIT_ATTACK = 2.0f;
        private const float WAIT_CATCH = 2.0f;
        /// <summary>
        /// WAIT_* values are the seconds used by the attack, catch and stun intervals below.
        /// </summary>
        private const float WAIT_STUNNED = 5.0f;
        private const float ATTACK_MAX_SPEED = 0.3f;
        /// <summary>
        /// ATTACK_ANGLE and CATCH_ANGLE are limits on the absolute value of
        /// ModelDirection.GetHeadingError; falling under them ends the matching aim state.
        /// </summary>
        private const float ATTACK_ANGLE = 3.0f;
        private const float CATCH_MAX_SPEED = 0.3f;
        private const float CATCH_ANGLE = 2.5f;

        // 적 모델 이름
        private const string ENEMY_MODEL_NAME = "Models\\shelled\\shelled";

        // 몸체
        private Body m_Body;

        // 다리
        private List<Leg> m_listLeg;

        // 잡은 적들
        private List<Enemy_18> m_listEnemy;

        // 콜백
        private ExColCallBack m_ColWorldCallback;
        /// <summary>
        /// Delegates are built once in LoadAction so that Begin and End pass the same objects to
        /// Register and UnRegister.
        /// </summary>
        private Action<Vector3> m_OnShipPos;
        private Action<EnemyMap> m_OnEnemyMapTrapped;
        private Action<EnemyMap> m_OnEnemyMapClear;
        private Action<Enemy> m_OnEnemySpawn;
        private Action<Enemy> m_OnEnemyDie;
        private Action<Enemy_18, ExColNode> m_OnEnemyAttached;
        private Action m_OnShipDie;

        // 인터벌
        private ExSequence m_StopInv;
        /// <summary>
        /// m_StopInv ends MOVE by switching to STOP after a wait; the other three waits are polled
        /// by the attack, catch and stunned updates, which leave their state once the wait reports
        /// Stop.
        /// </summary>
        private ExWaitInterval m_WaitAttackInv;
        private ExWaitInterval m_WaitCatchInv;
        private ExWaitInterval m_WaitStunnedInv;

        private ShellEffect m_ShellEffect;
        /// <summary>
        /// Polygon map whose points are the legs' ConvexPoints in leg order; its activation follows
        /// whether any leg holds an enemy.
        /// </summary>
        private EnemyMap m_Map;
        /// <summary>
        /// Current translation per update; it is carried across state changes, so each state
        /// accelerates or decelerates from whatever the previous one left.
        /// </summary>
        private float m_Speed;
        /// <summary>
        /// m_CurAttackLeg and m_CurCatchLeg index m_listLeg, with -1 meaning before the first leg;
        /// SetCurAttackLeg and SetCurCatchLeg search forward from one past the stored index.
        /// </summary>
        private int m_CurAttackLeg;
        private int m_CurCatchLeg;

        public override ScoreData.Source GetScoreType()
        {
            return ScoreData.Source.Enemy_19;
        }

        // 보스는 아이템이 없다
        public override void SetItemType(Item.Type type)
        {
            m_ItemType = Item.Type.NONE;
        }

        public override void Init(string type, bool test)
        {
            m_Body = new Body();
            // One leg per slot, User.MAX_LEVEL + Point.MAX - 1 of them; a leg's list index is also
            // its body joint suffix in AttachLeg and its position in the map polygon.
            m_listLeg = new List<Leg>(User.MAX_LEVEL + Point.MAX - 1);
            for (int i = 0; i != User.MAX_LEVEL + Point.MAX - 1; ++i)
            {
                m_listLeg.Add(new Leg());
            }
            m_listEnemy = new List<Enemy_18>();

            // Body and legs exist before base.Init; LoadMap runs afterwards because it needs
            // m_Root and each leg's ConvexPoint, which LoadModel and Leg.Load create.
            base.Init(type, test);

            // 인터벌
            LoadInterval();

            // 맵
            LoadMap();
        }

        protected override void LoadModel(bool test)
        {
            // Body
            m_Body.LoadModel();
            // The body model serves as the base class's m_Model.
            m_Model = m_Body.Model;

            // Leg
            for (int i = 0; i != m_listLeg.Count; ++i)
            {
                m_listLeg[i].Load();
                // Leg i is parented to the body joint named leg{i}, e.g. leg 0 under "leg0", so
                // the legs follow the body's animation.
                m_Body.AttachLeg(m_listLeg[i].Model, i);
            }

            // Root 노드
            m_Root = new ExNode("EnemyRootNode");
            // Root holds the body and, beside it, the dummy node whose local Right axis
            // MoveForward treats as the heading.
            m_Root.AttachChild(m_Body.Model);

            // Dummy 노드
            m_Dummy = new ExNode("EnemyDummyNode");
            m_Root.AttachChild(m_Dummy);
        }


        protected override void SetCollision()
        {
            // Body
            m_Body.SetCollision();

            // Leg
            for (int i = 0; i != m_listLeg.Count; ++i)
            {
                m_listLeg[i].SetCollision();
            }

            // 콜백 핸들러
            m_ColWorldCallback = new ExColCallBack(OnColWorld);
            // Body and legs only build their collision nodes here; handlers and IDs are attached
            // later through EnableCollision and EnableWorldCollision.
            m_BombEnemyCallback = new ExColCallBack(OnColBomb);
        }

        // FSM
        protected override void LoadFSM()
        {
            // Base states, including STATE_TRAPPED and STATE_DIE used below, are added first; the
            // seven boss states follow.
            base.LoadFSM();
            m_FSM.AddState(STATE_MOVE, EnterMove, UpdateMove, LeaveMove);
            m_FSM.AddState(STATE_STOP, EnterStop, UpdateStop, LeaveStop);
            m_FSM.AddState(STATE_AIM_TRINO, EnterAimTrino, UpdateAimTrino, LeaveAimTrino);
            m_FSM.AddState(STATE_ATTACK_TRINO, EnterAttackTrino, UpdateAttackTrino, LeaveAttackTrino);
            m_FSM.AddState(STATE_AIM_ENEMY, EnterAimEnemy, UpdateAimEnemy, LeaveAimEnemy);
            m_FSM.AddState(STATE_CATCH_ENEMY, EnterCatchEnemy, UpdateCatchEnemy, LeaveCatchEnemy);
            m_FSM.AddState(STATE_STUNNED, EnterStunned, UpdateStunned, LeaveStunned);
        }

        // 액션
        protected override void LoadAction()
        {
            base.LoadAction();
            m_OnShipPos = OnShipPos;
            m_OnEnemyMapTrapped = OnEnemyMapTrapped;
            m_OnEnemyMapClear = OnEnemyMapClear;
            m_OnEnemySpawn = OnEnemySpawn;
            m_OnEnemyDie = OnEnemyDie;
            m_OnEnemyAttached = OnEnemyAttached;
            m_OnShipDie = OnShipDie;
        }

        // 인터벌 로드
        private void LoadInterval()
        {
            // STOP시
            m_StopInv = new ExSequence();
            m_StopInv.Add(new ExWaitInterval(MOVE_TIME));
            // When the wait ends the sequence switches the FSM to STOP; EnterMove rewrites the
            // wait time before each replay.
            m_StopInv.Add(new ExFuncInterval<string>(m_FSM.SetState, STATE_STOP));

            // TRINO 공격시
            m_WaitAttackInv = new ExWaitInterval(WAIT_ATTACK);

            // 적 잡기시
            m_WaitCatchInv = new ExWaitInterval(WAIT_CATCH);

            // 스턴상태
            m_WaitStunnedInv = new ExWaitInterval(WAIT_STUNNED);
        }

        // 맵 로드
        private void LoadMap()
        {
            // 다각형 맵
            List<MapPoint> listInnerMapPoint = new List<MapPoint>();
            List<ConvexPoint> listConvexPoint = new List<ConvexPoint>();
            // The same ConvexPoint object goes into both lists, so the leg order is the point
            // order of the polygon.
            for (int i = 0; i != m_listLeg.Count; ++i)
            {
                // ConvexPoint가 EnemyMap에 등록되려면 상속이 필요해서 List 분리
                listInnerMapPoint.Add(m_listLeg[i].ConvexPoint);
                listConvexPoint.Add(m_listLeg[i].ConvexPoint);
            }

            // enemy map
            m_Map = new EnemyMap(m_Root, listInnerMapPoint, listConvexPoint);
        }

        // 시작
        public override void Begin(Vector3 pos)
        {
            // Each Leg.Begin spawns a held Enemy_18 and ends its ConvexPoint, so the boss starts
            // with every leg loaded.
            base.Begin(pos);
            m_Map.Begin();
            m_Body.Begin();
            for (int i = 0; i != m_listLeg.Count; ++i)
            {
                m_listLeg[i].Begin();
            }
            ExMessenger messenger = ExSingleton<ExMessenger>.Instance;
            messenger.Register("MSG_ENEMY_MAP_TRAPPED", m_OnEnemyMapTrapped);
            messenger.Register("MSG_ENEMY_MAP_CLEAR", m_OnEnemyMapClear);
            messenger.Register("MSG_ENEMY_SPAWN", m_OnEnemySpawn);
            messenger.Register("MSG_ENEMY_DIE", m_OnEnemyDie);
            // Both the boss and every leg listen to MSG_ENEMY18_COL_BOSS: the boss drops the enemy
            // from its free list, and a leg takes it only when the collision node is that leg's
            // own.
            messenger.Register("MSG_ENEMY18_COL_BOSS", m_OnEnemyAttached);
            messenger.Register("MSG_SHIP_DIE", m_OnShipDie);
            messenger.Send("MSG_BOSS_START");

            // 상태 초기화
            m_Speed = MOVE_MIN_SPEED;
            // Resetting the attack index makes the first AIM_TRINO start its search at leg 0;
            // entering MOVE last starts the random stop timer.
            m_CurAttackLeg = -1;
            m_FSM.SetState(STATE_MOVE);
        }

        // 끝
        public override void End()
        {
            base.End();
            // Intervals are stopped first so a pending STOP or wait cannot fire after the boss is
            // gone; m_listEnemy is emptied because the spawn messages that fill it are
            // unregistered below.
            m_StopInv.Stop();
            m_WaitAttackInv.Stop();
            m_WaitCatchInv.Stop();
            m_WaitStunnedInv.Stop();
            m_listEnemy.Clear();

            m_Body.End();
            for (int i = 0; i != m_listLeg.Count; ++i)
            {
                m_listLeg[i].End();
            }
            m_Map.End();
            ExMessenger messenger = ExSingleton<ExMessenger>.Instance;
            messenger.UnRegister("MSG_ENEMY_MAP_TRAPPED", m_OnEnemyMapTrapped);
            messenger.UnRegister("MSG_ENEMY_MAP_CLEAR", m_OnEnemyMapClear);
            messenger.UnRegister("MSG_ENEMY_SPAWN", m_OnEnemySpawn);
            messenger.UnRegister("MSG_ENEMY_DIE", m_OnEnemyDie);
            messenger.UnRegister("MSG_ENEMY18_COL_BOSS", m_OnEnemyAttached);
            messenger.UnRegister("MSG_SHIP_DIE", m_OnShipDie);
            messenger.Send("MSG_BOSS_END");
        }

        protected override ExTask.ReturnType UpdateDummyJoint(GameTime time)
        {
            return ExTask.ReturnType.Continue;
        }

        // 충돌 받기
        protected override void EnableCollision(bool enable)
        {
            // The body gets into-ID 2 and the bomb handler on from-ID 11; each leg applies into-ID
            // 2 to its own collision node list.
            m_Body.EnableCollision(enable, m_BombEnemyCallback);
            for (int i = 0; i != m_listLeg.Count; ++i)
            {
                m_listLeg[i].EnableCollision(enable);
            }
        }

        // 우주선의 위치를 요청
        private void RequestShipPos()
        {
            // Sends m_OnShipPos with MSG_REQ_SHIP_POS; m_Direction changes only when OnShipPos is
            // invoked with the ship position.
            ExSingleton<ExMessenger>.Instance.Send("MSG_REQ_SHIP_POS", m_OnShipPos);
        }

        // 가까운 적의 위치를 요청
        private void RequestEnemyPos()
        {
            // CatchLeg의 위치가 시작 위치이고 target은 적
            m_Direction = m_listEnemy[0].GetPos() - m_Root.GetWorldPosition();
            // m_Direction runs from the root's world position to the first free Enemy_18 in
            // m_listEnemy; both callers check that the list is not empty first.
            m_Direction.Normalize();
        }

        public void OnShipPos(Vector3 pos)
        {
            // Unlike RequestEnemyPos, this measures from the root's local translation; the result
            // is normalized so m_Speed alone sets the step length.
            m_Direction = pos - m_Root.GetLocalTranslate();
            m_Direction.Normalize();
        }

        // 다른 적을 파괴하는 도형 생성시
        protected override void OnTriangleGuide(List<Plane> listPlane)
        {
        }

        // 다른 적을 파괴하는 도형 생성
        protected override void OnTriangleCreate(Triangle triangle)
        {
            // Only shadow triangles count, and only when the boss root lies inside them with a
            // zero margin.
            if (triangle.IsShadow == false)
            {
                return;
            }
            if (triangle.CheckInside(m_Root.GetWorldPosition(), 0f) == false)
            {
                return;
            }
            m_FSM.SetState(STATE_STUNNED); //스턴으로 전이
        }

        // 다른 적을 파괴하는 도형 축소
        protected override void OnTriangleShrink(Triangle triangle)
        {
        }

        // 나를 파괴하는 도형 생성
        private void OnEnemyMapTrapped(EnemyMap map)
        {
            // Trap messages for other enemies' maps are ignored.
            if (map != m_Map)
            {
                return;
            }
            m_Triangle = map.GetTriangle();
            // The triangle is marked as holding an enemy before the base class's trapped state is
            // entered.
            m_Triangle.EnemyTrapped = true;
            m_FSM.SetState(STATE_TRAPPED);
        }

        // 나를 파괴하는 도형 소멸
        private void OnEnemyMapClear(EnemyMap map)
        {
            if (map != m_Map)
            {
                return;
            }
            m_FSM.SetState(STATE_DIE);
        }

        // 폭탄에 부딪힘
        protected override void OnColBomb(ref ExColInfo info)
        {
            // Bomb contact arrives through from-ID 11, which Body.EnableCollision binds to this
            // handler.
            m_FSM.SetState(STATE_STUNNED);
        }

        // 맵(벽)에 부딪힘
        private void OnColWorld(ref ExColInfo info)
        {
            // Wall contacts are reported only during MOVE, because EnterMove and LeaveMove toggle
            // world collision; hitting a wall re-aims the boss at the ship.
            RequestShipPos();
        }

        // 적 소환됨
        private void OnEnemySpawn(Enemy enemy)
        {
            // Only spawns whose content name exactly matches the shelled model are tracked as
            // catchable Enemy_18s.
            if (enemy.EnemyContent.NAME != ENEMY_MODEL_NAME)
            {
                return;
            }
            m_listEnemy.Add(enemy as Enemy_18);
        }

        // 적 사망
        private void OnEnemyDie(Enemy enemy)
        {
            // 다리
            int noAttach = 0;
            // Every death is forwarded to every leg before counting. For example, if the last held
            // enemy dies, its leg clears itself first, noAttach reaches the leg count, and the map
            // turns on.
            for (int i = 0; i != m_listLeg.Count; ++i)
            {
                // 적에게 보냄
                m_listLeg[i].OnEnemyDie(enemy);

                // 비어있음
                if (m_listLeg[i].HasEnemy == false)
                {
                    ++noAttach;
                }
            }

            // 맵 활성화
            if (noAttach == m_listLeg.Count)
            {
                // Activate is called on each enemy death that occurs while all legs are empty, not
                // only the first one.
                m_Map.Activate();
            }

            // 리스트
            if (enemy.EnemyContent.NAME != ENEMY_MODEL_NAME)
            {
                return;
            }
            // Removing a dead Enemy_18 stops RequestEnemyPos from aiming at it; Remove does
            // nothing for an enemy that is not in the list, such as one already held by a leg.
            m_listEnemy.Remove(enemy as Enemy_18);
        }

        // 적 잡힘
        private void OnEnemyAttached(Enemy_18 enemy, ExColNode colNode)
        {
            // A caught enemy is no longer free to catch, and the map turns off because a leg now
            // holds an enemy again.
            m_listEnemy.Remove(enemy);

            // 맵 비활성화
            if (m_Map.IsActivated == true)
            {
                m_Map.DeActivate();
            }
        }

        // 우주선 사망
        private void OnShipDie()
        {
            // Forgets all free enemies when the ship dies, so the catch states fall back to MOVE
            // until new spawns arrive.
            m_listEnemy.Clear();
        }

        // 전방으로 이동
        private void MoveForward()
        {
            // The heading is the dummy's local Right axis, so turning the dummy changes where the
            // root travels; the step is not scaled by elapsed time.
            Vector3 direction = m_Dummy.GetLocalTransform().Right;
            direction.Normalize();
            m_Root.AddTranslate(direction*m_Speed);
        }

        // 이동 상태 진입
        private void EnterMove()
        {
            // 데이터 리셋
            RequestShipPos();

            // 몸체 애니메이션
            m_Body.Model.Speed = MOVE_ANIM_SPPED;
            // Body and legs loop the swim clip; LeaveMove pauses only the body model.
            m_Body.Model.Play("swim", true);
            for (int i = 0; i != m_listLeg.Count; ++i)
            {
                m_listLeg[i].Model.Play("swim", true);
            }

            // 충돌
            m_Body.EnableWorldCollision(true, m_ColWorldCallback);

            // 일정 시간 후 이동 일시 정지 인터벌
            ExWaitInterval wait = m_StopInv.Children[0] as ExWaitInterval;
            // The random stop delay lies in [MOVE_TIME, 2*MOVE_TIME), i.e. 4 to under 8 seconds;
            // e.g. NextDouble 0.25 gives 5 seconds before STOP.
            wait.WaitTime = MOVE_TIME + Main.random.NextDouble()*MOVE_TIME;
            m_StopInv.Play();
        }

        // 이동 상태 갱신
        private void UpdateMove(GameTime time)
        {
            // 가속
            m_Speed += MOVE_ACCEL*(float) time.ElapsedGameTime.TotalSeconds;

            // 상한
            if (m_Speed > MOVE_MAX_SPEED)
            {
                // From rest, acceleration of 2 per second reaches this cap after one second; e.g.
                // at 60 updates per second each update adds about 0.033.
                m_Speed = MOVE_MAX_SPEED;
            }

            Steer(time, MOVE_ANG_SPPED);
            MoveForward();
        }

        // 이동 상태 종결
        private void LeaveMove()
        {
            m_Body.EnableWorldCollision(false, m_ColWorldCallback);
            m_Body.Model.Pause();
            // Stopping m_StopInv matters when MOVE is left early, e.g. through a stun or trap, so
            // it cannot force STOP later.
            m_StopInv.Stop();
        }

        // 일시 정지 상태 진입
        private void EnterStop()
        {
            // Aims at the ship once while coasting to a halt.
            RequestShipPos();
        }

        // 일시 정지 상태 갱신
        private void UpdateStop(GameTime time)
        {
            // 감속
            m_Speed -= MOVE_ACCEL*(float) time.ElapsedGameTime.TotalSeconds;

            // 하한
            if (m_Speed <= MOVE_MIN_SPEED)
            {
                // 감속 끝났을 때
                m_Speed = MOVE_MIN_SPEED;
                // Reached only after the speed hits zero; from the cap of 2 that takes about one
                // second of game time.
                SetNextActiveState();
            }
            else
            {
                // 감속 중
                Steer(time, MOVE_ANG_SPPED);
                MoveForward();
            }
        }

        // 일시 정지 상태 종결
        private void LeaveStop()
        {
        }

        // 공격할 타입 결정
        private void SetNextActiveState()
        {
            // Loaded legs are counted first. With none, the boss must catch; with no free enemy
            // known, it must attack. Otherwise TRINO wins with a probability equal to the loaded
            // share: with half the legs loaded, NextDouble <= 0.5 picks TRINO, and with every leg
            // loaded the ratio is 1, so TRINO is certain.
            int numEnemy = GetNumLegHasEnemy();

            // 잡은 적이 없으면 적 잡기
            if (numEnemy == 0)
            {
                m_FSM.SetState(STATE_AIM_ENEMY);
                return;
            }

            // 잡을 적이 없으면 TRINO
            if (m_listEnemy.Count == 0)
            {
                m_FSM.SetState(STATE_AIM_TRINO);
                return;
            }

            // 확률에 따라
            if (Main.random.NextDouble() <= (double) numEnemy/m_listLeg.Count)
            {
                // 적이 많으면 TRINO가 유리
                m_FSM.SetState(STATE_AIM_TRINO);
            }
            else
            {
                // TRINO가 많으면 적이 유리
                m_FSM.SetState(STATE_AIM_ENEMY);
            }
        }

        // enemy를 갖고 있는 leg의 수
        private int GetNumLegHasEnemy()
        {
            int numEnemy = 0;
            for (int i = 0; i != m_listLeg.Count; ++i)
            {
                if (m_listLeg[i].HasEnemy == false)
                {
                    continue;
                }
                ++numEnemy;
            }
            return numEnemy;
        }

        // 공격 대상 조준 상태 진입
        private void EnterAimTrino()
        {
            // Advances to the next loaded leg after m_CurAttackLeg; when none is left the index
            // resets to -1 and the boss returns to MOVE, so one attack round visits each loaded
            // leg at most once, in index order.
            if (SetCurAttackLeg() == false)
            {
                m_CurAttackLeg = -1;
                m_FSM.SetState(STATE_MOVE);
                return;
            }
        }

        // 공격 대상 조준 상태 갱신
        private void UpdateAimTrino(GameTime time)
        {
            // 데이터 리셋
            m_Speed += MOVE_ACCEL*(float) time.ElapsedGameTime.TotalSeconds;
            if (m_Speed > ATTACK_MAX_SPEED)
            {
                m_Speed = ATTACK_MAX_SPEED;
            }
            // The root steps along the straight-to-ship direction; only after that does
            // SetLegToDirection rotate m_Direction by the chosen leg's angular offset, and Steer
            // and the alignment test use the rotated direction.
            RequestShipPos();

            // 이동
            m_Root.AddTranslate(m_Direction*m_Speed);
            SetLegToDirection(m_CurAttackLeg);
            Steer(time, AIM_TRINO_ANG_SPPED);

            // 정렬 되었으면 공격
            if (Math.Abs(ModelDirection.GetHeadingError(m_Dummy, m_Direction)) < ATTACK_ANGLE)
            {
                // Reached once the absolute heading error against the rotated direction is under
                // ATTACK_ANGLE (3).
                m_FSM.SetState(STATE_ATTACK_TRINO);
            }
        }

        // 공격 대상 조준 상태 종결
        private void LeaveAimTrino()
        {
        }

        // 다음 공격할 TRINO 설정
        private bool SetCurAttackLeg()
        {
            // 공격할 대상
            int ltCurIndex = m_CurAttackLeg + 1;

            // 마지막 인덱스
            if (ltCurIndex == m_listLeg.Count)
            {
                // With m_CurAttackLeg already at the last index there is nothing further to try.
                return false;
            }

            // Empty legs are skipped; e.g. starting from -1 with only legs 1 and 3 loaded,
            // successive calls pick 1, then 3, then return false.
            for (int i = ltCurIndex; i != m_listLeg.Count; ++i)
            {
                // 적을 갖고 있는 노드
                if (m_listLeg[i].HasEnemy == true)
                {
                    m_CurAttackLeg = i;
                    return true;
                }
            }
            return false;
        }

        // 공격 상태 진입
        private void EnterAttackTrino()
        {
            // Plays the leg's attack clip and hook effect and starts the two-second timer that
            // UpdateAttackTrino polls.
            m_listLeg[m_CurAttackLeg].Attack();
            m_WaitAttackInv.Play();
        }

        // 공격 상태 갱신
        private void UpdateAttackTrino(GameTime time)
        {
            // 데이터 리셋
            m_Speed += MOVE_ACCEL*(float) time.ElapsedGameTime.TotalSeconds;
            if (m_Speed > ATTACK_MAX_SPEED)
            {
                m_Speed = ATTACK_MAX_SPEED;
            }
            RequestShipPos();

            // 이동
            m_Root.AddTranslate(m_Direction*m_Speed);
            SetLegToDirection(m_CurAttackLeg);
            Steer(time, ATTACK_TRINO_ANG_SPEED);

            // 일정 시간 후 공격 대상 재설정
            if (m_WaitAttackInv.GetStatus() == ExInterval.Status.Stop)
            {
                // Once WAIT_ATTACK (2 s) has run out, AIM_TRINO moves on to the next loaded leg.
                m_FSM.SetState(STATE_AIM_TRINO);
            }
        }

        // 공격 상태 종결
        private void LeaveAttackTrino()
        {
            // Stopping the timer here keeps an unfinished wait from carrying into a later attack
            // when the state is left early.
            m_WaitAttackInv.Stop();
        }

        // 적 잡기 조준 상태 진입
        private void EnterAimEnemy()
        {
            // Uses the same forward search as the attack but looks for empty legs, and it fails at
            // once when no free Enemy_18 is known.
            if (SetCurCatchLeg() == false)
            {
                m_CurCatchLeg = -1;
                m_FSM.SetState(STATE_MOVE);
                return;
            }
        }

        // 적 잡기 조준 상태 갱신
        private void UpdateAimEnemy(GameTime time)
        {
            // 잡을 적이 없음
            if (m_listEnemy.Count == 0)
            {
                // Free enemies can vanish mid-aim through death, capture or ship death, so this is
                // checked on every update before RequestEnemyPos indexes the list.
                m_CurCatchLeg = -1;
                m_FSM.SetState(STATE_MOVE);
                return;
            }

            // 데이터 리셋
            m_Speed += MOVE_ACCEL*(float) time.ElapsedGameTime.TotalSeconds;
            if (m_Speed > CATCH_MAX_SPEED)
            {
                m_Speed = CATCH_MAX_SPEED;
            }
            RequestEnemyPos();

            // 이동
            m_Root.AddTranslate(m_Direction*m_Speed);
            // The root approaches the first free enemy, and then m_Direction is rotated by the
            // chosen empty leg's offset for steering and the alignment test.
            SetLegToDirection(m_CurCatchLeg);
            Steer(time, AIM_ENEMY_ANG_SPPED);

            // 정렬 됬으면
            if (Math.Abs(ModelDirection.GetHeadingError(m_Dummy, m_Direction)) < CATCH_ANGLE)
            {
                // CATCH_ANGLE (2.5) is tighter than ATTACK_ANGLE (3).
                m_FSM.SetState(STATE_CATCH_ENEMY);
            }
        }

        // 적 잡기 조준 상태 종결
        private void LeaveAimEnemy()
        {
        }

        // 다음 잡을 TRINO 설정
        private bool SetCurCatchLeg()
        {
            // 잡을 적이 없음
            if (m_listEnemy.Count == 0)
            {
                return false;
            }

            // 잡을 대상
            int ltCurIndex = m_CurCatchLeg + 1;

            // 마지막 인덱스
            if (ltCurIndex == m_listLeg.Count)
            {
                return false;
            }

            // e.g. from -1 with legs 0 and 2 loaded, the first empty leg found is 1.
            for (int i = ltCurIndex; i != m_listLeg.Count; ++i)
            {
                // 적을 갖고 있지 않는 노드
                if (m_listLeg[i].HasEnemy == false)
                {
                    m_CurCatchLeg = i;
                    return true;
                }
            }
            return false;
        }

        // 적 잡기 상태 진입
        private void EnterCatchEnemy()
        {
            // Leg.Catch opens the leg's enemy collision for WAIT_CATCH seconds; a contact within
            // that window attaches the enemy.
            m_listLeg[m_CurCatchLeg].Catch();
            m_WaitCatchInv.Play();
        }

        // 적 잡기 상태 갱신
        private void UpdateCatchEnemy(GameTime time)
        {
            // 데이터 리셋
            m_Speed += MOVE_ACCEL*(float) time.ElapsedGameTime.TotalSeconds;
            if (m_Speed > CATCH_MAX_SPEED)
            {
                m_Speed = CATCH_MAX_SPEED;
            }

            // Without a free enemy the boss stays in place and waits out the timer.
            if (m_listEnemy.Count > 0)
            {
                RequestEnemyPos();

                // 이동
                m_Root.AddTranslate(m_Direction*m_Speed);

                // 잡지 않은 상태
                if (m_listLeg[m_CurCatchLeg].HasEnemy == false)
                {
                    // 잡힐때 까지
                    SetLegToDirection(m_CurCatchLeg);
                    // Steering runs only while the chosen leg is still empty; after a catch the
                    // boss keeps drifting toward the next free enemy without re-aiming.
                    Steer(time, CATCH_ENEMY_ANG_SPEED);
                }
            }

            // 일정 시간 후 적 타겟 재설정
            if (m_WaitCatchInv.GetStatus() == ExInterval.Status.Stop)
            {
                // Whether or not the catch succeeded, after WAIT_CATCH the boss aims again, and
                // AIM_ENEMY moves on to the next empty leg after this one.
                m_FSM.SetState(STATE_AIM_ENEMY);
            }
        }

        // 적 잡기 상태 종결
        private void LeaveCatchEnemy()
        {
            m_WaitCatchInv.Stop();
        }

        // 스턴 상태 진입
        private void EnterStunned()
        {
            // 애니메이션
            for (int i = 0; i != m_listLeg.Count; ++i)
            {
                // Only the legs switch to the stunned clip.
                m_listLeg[i].Model.Play("stunned", true);
            }
            m_WaitStunnedInv.Play();

            // 이펙트
            m_ShellEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.SHELLENEMY_SHELL) as ShellEffect;
            // The shell effect follows the root; LeaveStunned needs this reference to stop it.
            m_ShellEffect.Play(m_Root, CATCH_ANGLE);
        }

        // 스턴 상태 갱신
        private void UpdateStunned(GameTime time)
        {
            // 일정 시간 후 이동
            if (m_WaitStunnedInv.GetStatus() == ExInterval.Status.Stop)
            {
                // The stun ends after WAIT_STUNNED (5 s) and the boss resumes moving.
                m_FSM.SetState(STATE_MOVE);
            }
        }

        // 스턴 상태 종결
        private void LeaveStunned()
        {
            m_WaitStunnedInv.Stop();
            for (int i = 0; i != m_listLeg.Count; ++i)
            {
                // Legs are paused rather than reset; EnterMove restarts their swim clip.
                m_listLeg[i].Model.Pause();
            }
            m_ShellEffect.Stop(m_Root);
        }

        // 해당 다리를 쳐다보게 함
        private void SetLegToDirection(int nIndex)
        {
            // f is the signed angle in degrees between m_Direction and the root-to-leg direction.
            float f = GetLegHeadingError(m_listLeg[nIndex].Model);
            Quaternion previousLocalRotation = m_Dummy.GetLocalRotate();
            // Rotates the dummy about Z by f only long enough to read its world Right axis as the
            // new m_Direction; the previous rotation is then restored, so the dummy's actual
            // heading is unchanged.
            m_Dummy.AddLocalRotateZ(f);
            m_Direction = m_Dummy.GetWorldTransform().Right;
            m_Direction.Normalize();
            m_Dummy.SetLocalRotate(previousLocalRotation);
        }

        // 비행방향로 부터 대상 위치까지 각도
        private float GetLegHeadingError(ExNode leg)
        {
            // Angles of the root-to-leg vector and of m_Direction are measured in the XY plane
            // with Atan2 and converted to degrees.
            Vector3 targetDirection = leg.GetWorldPosition() - m_Root.GetWorldPosition();
            targetDirection.Normalize();
            float num = MathHelper.ToDegrees((float) Math.Atan2(targetDirection.Y, targetDirection.X));
            float num2 = MathHelper.ToDegrees((float) Math.Atan2(m_Direction.Y, m_Direction.X));
            float num3 = num2 - num;
            // Wraps the difference into [-180, 180]; e.g. m_Direction at 170 and the leg at -170
            // give 340, which becomes -20.
            if (num3 > 180f)
            {
                num3 -= 360f;
            }
            else if (num3 < -180f)
            {
                num3 += 360f;
            }
            return num3;
        }

        // 죽음 상태 진입
        protected override void EnterDie()
        {
            // 다른 객체에게 보냄
            SendScore();
            ExMessenger messenger = ExSingleton<ExMessenger>.Instance;
            messenger.Send("MSG_BOSS_DIE");
            // The boss itself, cast to Enemy, is the payload of MSG_ENEMY_DIE.
            messenger.Send("MSG_ENEMY_DIE", (Enemy) this);

            // 이펙트
            ParticleEffect effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.BOSS_EXPLOSION_FLASH) as
                                    ParticleEffect;
            // Five explosion layers play at GetPos() before End runs below; End also unregisters
            // the boss's messages before MSG_LEVEL_CLEAR is sent.
            effect.Play(ExScene.Render, GetPos(), 0.8f);
            effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.BOSS_EXPLOSION_RAYS) as ParticleEffect;
            effect.Play(ExScene.Render, GetPos());
            effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.BOSS_EXPLOSION_BRIGHTFLAME) as
                     ParticleEffect;
            effect.Play(ExScene.Render, GetPos());
            effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.BOSS_EXPLOSION_FADECIRCLE) as
                     ParticleEffect;
            effect.Play(ExScene.Render, GetPos(), 1f);
            effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.BOSS_EXPLOSION_SMOKE) as ParticleEffect;
            effect.Play(ExScene.Render, GetPos(), 1.5f);

            // 사운드
            ExSingleton<SoundMan>.Instance.PlayOtherBGM(SoundMan.Other_BGM_Type.BOSS_KILLED_BGM);

            // End
            End();

            // 레벨 성공
            ExSingleton<ExMessenger>.Instance.Send("MSG_LEVEL_CLEAR");
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////////

        // 몸통
        private class Body
        {
            // 컨텐트
            private EnemyContent m_Content;

            // 컴포넌트
            private ExActorNode m_Model;
            private EnemyShader m_Shader;
            private ExColNode m_ColNode;

            // 월드 보더
            private bool m_EnableWorldCol;
            private ExColNode[] m_WorldBoundary;
            private Action<ExColNode[]> m_OnUpdateWorldBoundary;

            // 프로퍼티
            public ExActorNode Model
            {
                get { return m_Model; }
            }

            /// <summary>
            /// Mirrors the argument of the last EnableWorldCollision call.
            /// </summary>
            public bool WorldColEnabled
            {
                get { return m_EnableWorldCol; }
            }

            // 생성자
            public Body()
            {
                // Content is loaded in the constructor, so LoadModel and SetCollision can read the
                // name, scale, gloss map and collision data from it.
                m_Content = ExSingleton<ExContent>.Instance.Load<EnemyContent>("Enemies\\Enemy_19_Body");
                m_OnUpdateWorldBoundary = OnUpdateWorldBoundary;
            }

            // 모델 로드
            public void LoadModel()
            {
                // 모델
                m_Model = ExSingleton<ExContent>.Instance.Load<ExActorNode>(m_Content.NAME);
                m_Model.Interpolation = ExInterpolationMode.Spherical;
                m_Model.SetLocalRotate(m_Content.DIRECTIONS[0]);
                m_Model.SetLocalScale(m_Content.SCALE);
                ExSingleton<NextGenUtil>.Instance.TagNode(m_Model, RenderTag.Glow);

                // 쉐이더
                m_Shader = new EnemyShader(m_Model,
                                           ExSingleton<ExContent>.Instance.Load<Texture2D>(m_Content.GLOSSMAP));
            }

            // 충돌
            public void SetCollision()
            {
                // 충돌
                m_ColNode = new ExColNode("BossBodyColNode");
                // The sphere uses the content's inner centre and radius and hangs from the joint
                // named by INNER_COL_JOINT, so it follows the animation.
                m_ColNode.SetColSolid(new ExColSphere("BossBodyColSphere", m_Content.INNER_COL_CENTER,
                                                      m_Content.INNER_COL_RADIUS));
                ExJointNode colPlace = m_Model.GetJointNode(m_Content.INNER_COL_JOINT);
                colPlace.AttachChild(m_ColNode);
            }

            // 팔에 부착
            public void AttachLeg(ExActorNode leg, int index)
            {
                // Joint names run leg0, leg1 and so on, so the body model needs a joint for every
                // leg index.
                ExJointNode legPlace = m_Model.GetJointNode(string.Format("leg{0}", index));
                legPlace.AttachChild(leg);
            }

            // 시작
            public void Begin()
            {
                m_Shader.Begin();
            }

            // 끝
            public void End()
            {
                m_Shader.End();
                // Null handlers are passed because the disabling branches never use them.
                EnableCollision(false, null);
                EnableWorldCollision(false, null);
            }

            // 적과 충돌
            public void EnableCollision(bool enable, ExColHandler colBombHandler)
            {
                if (enable == true)
                {
                    // Into-ID 2 and from-ID 11 are added and removed as a pair; only from-ID 11
                    // carries a handler.
                    m_ColNode.AddIntoID(2);
                    m_ColNode.AddFromID(11, colBombHandler);
                }
                else
                {
                    m_ColNode.RemoveIntoID(2);
                    m_ColNode.RemoveFromID(11);
                }
            }

            // 월드보더와 충돌
            public void EnableWorldCollision(bool enable, ExColHandler colWorldHandler)
            {
                // The flag is set before the ID change so WorldColEnabled matches the latest call.
                m_EnableWorldCol = enable;
                if (enable == true)
                {
                    m_ColNode.AddFromID(8, colWorldHandler);
                }
                else
                {
                    m_ColNode.RemoveFromID(8);
                }
            }

            // 월드보더와 충돌 중일 때
            private void OnUpdateWorldBoundary(ExColNode[] worldColNode)
            {
                m_WorldBoundary = worldColNode;
            }
        }

        // 다리
        private class Leg
        {
            // 상수
            private const float TIME_ATTACH_EFFECT = 3f;
            /// <summary>
            /// TIME_ATTACK_EFFECT and TIME_CATCH_EFFECT set how long the hook effect stays on in
            /// their sequences.
            /// </summary>
            private const float TIME_ATTACK_EFFECT = 2f;
            private const float TIME_CATCH_EFFECT = 2f;
            private const float TIME_CATCH = 2.0f;

            // 컨텐트
            private EnemyContent m_Content;

            // 컴포넌트
            private ExJointNode m_Center;
            private ExActorNode m_Model;
            private EnemyShader m_Shader;
            /// <summary>
            /// Enemy_18 currently held on the hook; null means the leg is empty, which is what
            /// HasEnemy reports.
            /// </summary>
            private Enemy_18 m_Enemy;
            /// <summary>
            /// This leg's corner of the boss's polygon map; it is ended while the leg holds an
            /// enemy and restarted when that enemy dies.
            /// </summary>
            private ConvexPoint m_ConvexPoint;

            // 충돌
            private List<ExColNode> m_listColNode;
            private Action<Enemy_18, ExColNode> m_ColEnemy;
            private ExColNode m_ColEnemyNode;

            // 인터벌
            private ExSequence m_AttackEffectInv;
            private ExSequence m_CatchEffectInv;
            /// <summary>
            /// Waits WAIT_CATCH seconds and then closes enemy collision; AttachEnemy stops it early
            /// on a catch.
            /// </summary>
            private ExSequence m_CatchWaitInv;

            // 이펙트
            private RotatingQuadEffect m_Effect;

            // 프로퍼티
            public ExActorNode Model
            {
                get { return m_Model; }
            }

            public bool HasEnemy
            {
                get { return m_Enemy != null; }
            }

            public ConvexPoint ConvexPoint
            {
                get { return m_ConvexPoint; }
            }


            // 생성자
            public Leg()
            {
                m_Content = ExSingleton<ExContent>.Instance.Load<EnemyContent>("Enemies\\Enemy_19_Leg");
                // The delegate is cached so Begin and End pass the same object to Register and
                // UnRegister.
                m_ColEnemy = OnColEnemy;
            }

            // 로드
            public void Load()
            {
                // LoadConvexPoint and LoadEffect use m_Center, which LoadModel sets from the
                // "hook" joint, so this order is required.
                LoadModel();
                LoadConvexPoint();
                LoadInterval();
                LoadEffect();
            }

            // 모델 로드
            private void LoadModel()
            {
                // 모델
                m_Model = ExSingleton<ExContent>.Instance.Load<ExActorNode>(m_Content.NAME);
                m_Model.Interpolation = ExInterpolationMode.Spherical;
                m_Model.SetLocalScale(m_Content.SCALE);
                ExSingleton<NextGenUtil>.Instance.TagNode(m_Model, RenderTag.Glow);

                // 쉐이더
                m_Shader = new EnemyShader(m_Model,
                                           ExSingleton<ExContent>.Instance.Load<Texture2D>(m_Content.GLOSSMAP));

                // 센터
                m_Center = m_Model.GetJointNode("hook");
            }

            // ConvexPoint 로드
            private void LoadConvexPoint()
            {
                // The point is anchored on the hook with zero offset; the third argument is the
                // hook's position relative to the leg model, scaled by 0.25.
                m_ConvexPoint = new ConvexPoint(m_Center, Vector3.Zero,
                                                m_Center.GetRelativePosition(m_Model)*MOVE_ANIM_SPPED);
                m_ConvexPoint.Root.SetLocalScale(0.2f);
                m_ConvexPoint.Root.SetLocalRotate(new Vector3(-90f, 0f, 0f));
            }

            // 인터벌 로드
            private void LoadInterval()
            {
                // 잡기
                m_CatchWaitInv = new ExSequence();
                m_CatchWaitInv.Add(new ExWaitInterval(WAIT_CATCH));
                m_CatchWaitInv.Add(new ExFuncInterval<bool>(EnableEnemyCollision, false));
            }

            // 이펙트 로드
            private void LoadEffect()
            {
                // 공격시
                m_AttackEffectInv = new ExSequence(new ExInterval[]
                                    {
                                        new ExFuncInterval(delegate
                                             {
                                                 // A fresh effect is fetched from EffectMan on each
                                                 // play and stored in m_Effect, which the catch
                                                 // sequence shares; End stops whatever is stored
                                                 // there.
                                                 m_Effect = ExSingleton<EffectMan>.Instance.
                                                                                       GetEffect(
                                                                                                 GameEffect.Type.
                                                                                                    BOSS_LEG_ACTIVE) as
                                                            RotatingQuadEffect;
                                                 m_Effect.Play(m_Center);
                                             }),
                                        new ExWaitInterval(TIME_ATTACK_EFFECT),
                                        new ExFuncInterval(delegate { m_Effect.Stop(m_Center); })
                                    });

                // 잡기시
                m_CatchEffectInv = new ExSequence(new ExInterval[]
                                   {
                                       new ExFuncInterval(delegate
                                            {
                                                m_Effect =
                                                    ExSingleton<EffectMan>.Instance.GetEffect(
                                                                                              GameEffect.Type.
                                                                                                 BOSS_LEG_ACTIVE) as
                                                    RotatingQuadEffect;
                                                m_Effect.Play(m_Center);
                                            }),
                                       new ExWaitInterval(TIME_CATCH_EFFECT),
                                       new ExFuncInterval(delegate { m_Effect.Stop(m_Center); })
                                   });
            }

            // 충돌 노드 로드
            public void SetCollision()
            {
                m_listColNode = new List<ExColNode>();

                // INTO
                m_ColEnemyNode = new ExColNode("BossLegColEnemyNode");
                m_ColEnemyNode.SetColSolid(new ExColSphere("BossLegColEnemySphere", m_Content.INNER_COL_CENTER,
                                                           m_Content.INNER_COL_RADIUS));
                // The enemy sphere hangs from the hook, the same joint a caught enemy is attached
                // to.
                m_Center.AttachChild(m_ColEnemyNode);
            }

            // FROM INTO ID 설정
            public void EnableCollision(bool enable)
            {
                for (int i = 0; i != m_listColNode.Count; ++i)
                {
                    if (enable == true)
                    {
                        m_listColNode[i].AddIntoID(2);
                    }
                    else
                    {
                        m_listColNode[i].RemoveIntoID(2);
                    }
                }
            }

            // 적 들어옴 충돌 ID 설정
            private void EnableEnemyCollision(bool enable)
            {
                if (enable == true)
                {
                    // Into-ID 14 is the channel on which an Enemy_18 contact reaches this node;
                    // Catch opens it and the catch timer or AttachEnemy closes it.
                    m_ColEnemyNode.AddIntoID(14);
                }
                else
                {
                    m_ColEnemyNode.RemoveIntoID(14);
                }
            }

            // 적 사망시
            public void OnEnemyDie(Enemy enemy)
            {
                // Only the death of this leg's own held enemy matters; while m_Enemy is null no
                // real enemy matches.
                if (enemy != m_Enemy)
                {
                    return;
                }

                // 적을 등록 해제하고 파괴
                ClearEnemy();

                // 맵을 활성화
                m_ConvexPoint.Begin();
                // Begin restarts the map point and SetDisable then sets it disabled; the leg is
                // empty again, so the catch search can pick it.
                m_ConvexPoint.SetDisable();
            }

            // 적 들어옴
            public void OnColEnemy(Enemy_18 enemy, ExColNode intoNode)
            {
                // Every leg receives every boss collision message; the node check lets only the
                // leg whose sphere was hit take the enemy.
                if (intoNode != m_ColEnemyNode)
                {
                    return;
                }
                AttachEnemy(enemy);
            }

            // 적을 생성
            private void CreateEnemy()
            {
                // Takes an Enemy_18 from the pool, starts it, gives it a SCORE item and attaches
                // it to the hook, so each leg begins loaded.
                m_Enemy = ExSingleton<EnemyPoolMan>.Instance.GetEnemy("GarteRio.Enemy_18") as Enemy_18;
                m_Enemy.Begin(Vector3.Zero);
                m_Enemy.SetItemType(Item.Type.SCORE);
                m_Enemy.SetOnBoss(m_Center);
            }

            // 적을 파괴
            private void ClearEnemy()
            {
                // The null check makes a repeated clear do nothing, since both End and OnEnemyDie
                // call it.
                if (m_Enemy != null)
                {
                    m_Enemy.End();
                    m_Enemy = null;
                }
            }

            // 적을 등록
            private void AttachEnemy(Enemy_18 enemy)
            {
                // 갖고 있으면
                if (m_Enemy != null)
                {
                    // A loaded leg ignores further contacts, which keeps one enemy per leg.
                    return;
                }

                // 적을 등록
                m_Enemy = enemy;
                // After attaching, the map point ends, the pending close timer is cancelled and
                // collision is closed directly, so no second enemy can enter.
                m_Enemy.SetOnBoss(m_Center);

                // 맵을 비활성화
                m_ConvexPoint.End();

                // 인터벌
                m_CatchWaitInv.Stop();

                // 충돌
                EnableEnemyCollision(false);
            }

            // 공격 시
            public void Attack()
            {
                // Attack only plays the clip and the timed hook effect.
                m_Model.Play("attack", false);
                m_AttackEffectInv.Play();
            }

            // 잡음
            public void Catch()
            {
                m_Model.Play("attack", false);
                // Opens into-ID 14 for WAIT_CATCH seconds; m_CatchWaitInv closes it unless
                // AttachEnemy does so first.
                EnableEnemyCollision(true);
                m_CatchWaitInv.Play();
                m_CatchEffectInv.Play();
                ExSingleton<SoundMan>.Instance.PlaySoundFX(SoundMan.SoundFX_Type.BOSS_JUMP_1);
            }

            // 시작
            public void Begin()
            {
                m_Shader.Begin();
                CreateEnemy();
                // The point is ended because the leg has just been loaded with an enemy;
                // OnEnemyDie brings it back.
                m_ConvexPoint.End();
                ExSingleton<ExMessenger>.Instance.Register<Enemy_18, ExColNode>("MSG_ENEMY18_COL_BOSS", m_ColEnemy);
            }

            // 끝
            public void End()
            {
                // Undoes what Begin, Catch and Attack may have started, including a running hook
                // effect, and then unregisters the collision handler.
                m_Shader.End();
                ClearEnemy();
                m_ConvexPoint.End();
                EnableCollision(false);
                m_CatchWaitInv.Stop();
                EnableEnemyCollision(false);
                m_AttackEffectInv.Stop();
                m_CatchEffectInv.Stop();
                if (m_Effect != null)
                {
                    m_Effect.Stop(m_Center);
                    m_Effect = null;
                }
                ExSingleton<ExMessenger>.Instance.UnRegister<Enemy_18, ExColNode>("MSG_ENEMY18_COL_BOSS", m_ColEnemy);
            }
        }
    }
}
