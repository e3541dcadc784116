/*
 * An enemy that alternates between chasing the ship and pausing in place, and switches to a
 * shelled defense state while it is targeted, after a bomb hit, or while a triangle it reacted to
 * still exists. Ship tracking goes through the messenger: RequestShipPos sends m_OnShipPos, and
 * the OnShipPos reply turns the ship position into m_Direction for Steer and Move. SetOnBoss pins
 * it to a boss leg, which replaces all steering with copying the leg's position and strips several
 * outer collision channels. Begin registers for the ship-death message, and End must run to
 * unregister it and stop every interval.
 */
using System;
using Microsoft.Xna.Framework;

using ExEngine;

namespace GarteRio
{
    class Enemy_18 : Enemy
    {
        const string STATE_CHASE_SHIP = "STATE_CHASE_SHIP";
        const string STATE_STANDBY     = "STATE_STANDBY";
        const string STATE_DEFENSE     = "STATE_DEFENSE";

        /// <summary>
        /// Base durations in seconds. EnterChaseShip and EnterStandby add a random share of up to
        /// the same amount again, so a chase lasts 0.4 to under 0.8 s and a standby 0.2 to under
        /// 0.4 s.
        /// </summary>
        const float TERM_CHASING = 0.4f;
        const float TERM_STANDBY = 0.2f;

        const float ANIM_PLAY_RATE = 2f;

        const float TIME_ON_BOSS_EFFECT = 5f;

        const float WAIT_BOMB_TIME = 2f;

        ExWaitInterval m_WaitChaseInv;
        ExWaitInterval m_WaitStandbyInv;
        /// <summary>
        /// Wrapped in a sequence so its Stop status can gate leaving the defense state after a
        /// bomb hit.
        /// </summary>
        ExSequence m_WaitBombInv;

        /// <summary>
        /// Delegates are built once in LoadAction and kept, so End unregisters the same delegate
        /// instance that Begin registered.
        /// </summary>
        Action<Vector3> m_OnShipPos;
        Action m_OnShipDie;

        ExColCallBack m_ColBossCallback;

        /// <summary>
        /// Non-null only after SetOnBoss; each Update* method then copies this node's world
        /// position instead of steering.
        /// </summary>
        ExEngine.SceneGraph.ExNode m_BossLeg = null;

        ShellEffect m_Effect;
        public override ScoreData.Source GetScoreType() { return ScoreData.Source.Enemy_18; }

        public override void Init(string type, bool test)
        {
            base.Init(type, test);

            // The intervals are created after base.Init, so every state callback can rely on them
            // being non-null.
            LoadInterval();
        }
        protected override void LoadFSM()
        {
            base.LoadFSM();

            m_FSM.AddState(STATE_CHASE_SHIP, EnterChaseShip, UpdateChaseShip, LeaveChaseShip);
            m_FSM.AddState(STATE_STANDBY, EnterStandby, UpdateStandby, LeaveStandby);
            m_FSM.AddState(STATE_DEFENSE, EnterDefense, UpdateDefense, LeaveDefense);
        }
        protected override void LoadAction()
        {
            base.LoadAction();

            m_OnShipDie = OnShipDie;
            m_OnShipPos = OnShipPos;
            m_ColBossCallback = new ExColCallBack(OnColBoss);
        }
        void LoadInterval()
        {
            m_WaitChaseInv = new ExWaitInterval(TERM_CHASING);
            m_WaitStandbyInv = new ExWaitInterval(TERM_STANDBY);
            m_WaitBombInv = new ExSequence();
            m_WaitBombInv.Add(new ExWaitInterval(WAIT_BOMB_TIME));
        }
        public void SetOnBoss(ExEngine.SceneGraph.ExNode leg)
        {
            // Stores the leg, removes the outer collision channels this enemy ignores while on a
            // boss, and snaps the root to the leg at once rather than waiting for the next update.
            m_BossLeg = leg;

            m_OuterColNode.RemoveIntoID((int)Config.COL_ID.ENEMY_ENEMY);
            m_OuterColNode.RemoveFromID((int)Config.COL_ID.ENEMY_TRIANGLE);
            m_OuterColNode.RemoveFromID((int)Config.COL_ID.TRIANGLEBOMB_ENEMY);
            m_OuterColNode.RemoveFromID((int)Config.COL_ID.ENEMY_ENEMY);

            m_Root.SetLocalTranslate(m_BossLeg.GetWorldPosition());
        }
        protected override void EnableCollision(bool enable)
        {
            base.EnableCollision(enable);

            if (enable)
                m_InnerColNode.AddFromID((int)Config.COL_ID.ENEMY18_BOSS, m_ColBossCallback);
            else
                m_InnerColNode.RemoveFromID((int)Config.COL_ID.ENEMY18_BOSS);

            // Repeats the removals from SetOnBoss after the base call, so a boss-attached enemy
            // still has those channels off once collision is toggled.
            if (m_BossLeg != null)
            {
                m_OuterColNode.RemoveIntoID((int)Config.COL_ID.ENEMY_ENEMY);
                m_OuterColNode.RemoveFromID((int)Config.COL_ID.ENEMY_TRIANGLE);
                m_OuterColNode.RemoveFromID((int)Config.COL_ID.TRIANGLEBOMB_ENEMY);
                m_OuterColNode.RemoveFromID((int)Config.COL_ID.ENEMY_ENEMY);
            }
        }
        public override void Begin(Vector3 pos)
        {
            base.Begin(pos);

            // Asks for the ship position before aiming; the reply arrives through OnShipPos, which
            // sets m_Direction.
            RequestShipPos();

            LookAtTarget();

            m_FSM.SetState(STATE_CHASE_SHIP);

            ExSingleton<ExMessenger>.Instance.Register("MSG_SHIP_DIE", m_OnShipDie);
        }
        public override void End()
        {
            base.End();

            m_WaitChaseInv.Stop();
            m_WaitStandbyInv.Stop();
            m_WaitBombInv.Stop();

            m_BossLeg = null;

            ExSingleton<ExMessenger>.Instance.UnRegister("MSG_SHIP_DIE", m_OnShipDie);
        }
        void RequestShipPos()
        {
            ExSingleton<ExMessenger>.Instance.Send<Action<Vector3>>("MSG_REQ_SHIP_POS", m_OnShipPos);
        }
        public void OnShipPos(Vector3 pos)
        {
            // m_Direction is left unnormalized: a root at (1,0,0) and a ship at (4,4,0) give
            // (3,4,0).
            m_Direction = pos - m_Root.GetLocalTranslate();
        }
        void OnShipDie()
        {
            // Drops targeting and the remembered triangle. A trapped enemy dies only when it is
            // attached to a boss leg.
            m_Targeted = false;
            m_Triangle = null;

            if (m_FSM.GetState() == STATE_TRAPPED && m_BossLeg != null)
                m_FSM.SetState(STATE_DIE);
        }
        protected override void OnTriangleCreate(Triangle triangle)
        {
            // A trapped enemy ignores new triangles. A targeted one shelters in defense and
            // remembers the triangle. An untargeted one is trapped only by a shadow triangle whose
            // area holds its outer collision node.
            if (m_FSM.GetState() == STATE_TRAPPED)
                return;

            if (m_Targeted)
            {
                if (m_FSM.GetState() != STATE_DEFENSE)
                    m_FSM.SetState(STATE_DEFENSE);

                m_Triangle = triangle;
            }
            else
            {
                if (triangle.IsShadow && triangle.CheckInside(m_OuterColNode.GetWorldPosition(), 0))
                {
                    triangle.EnemyTrapped = true;

                    m_Targeted = false;
                    StopTargetEffect();

                    m_FSM.SetState(STATE_TRAPPED);
                    m_Triangle = triangle;
                }
            }
        }
        protected override void OnTriangleShrink(Triangle triangle)
        {
            // Only the remembered triangle matters. In defense, a clear-map triangle ends the
            // enemy outright; otherwise it resumes chasing unless still targeted. In any other
            // state, such as trapped, the shrink kills it and reports a shadow kill.
            if (m_Triangle == triangle)
            {
                if (m_FSM.GetState() == STATE_DEFENSE)
                {
                    if (m_Triangle.IsClearMap)
                        End();
                    else
                    {
                        if (!m_Targeted)
                            m_FSM.SetState(STATE_CHASE_SHIP);
                    }
                }
                else
                {
                    m_FSM.SetState(STATE_DIE);
                    ExSingleton<ExMessenger>.Instance.Send("MSG_ENEMY_KILLED_BY_SHADOW");
                }

                // Cleared in every branch, which lets UpdateDefense leave once targeting and the
                // bomb wait are also over.
                m_Triangle = null;
            }
        }
        protected override void OnTriangleBroken(Triangle triangle)
        {
            if (m_Triangle == triangle)
            {
                // Out of defense, an untargeted enemy returns to chasing with collision back on.
                // In any other state the base class handles the break.
                if (m_FSM.GetState() == STATE_DEFENSE)
                {
                    if (!m_Targeted)
                    {
                        m_FSM.SetState(STATE_CHASE_SHIP);
                        EnableCollision(true);
                    }
                }
                else
                    base.OnTriangleBroken(triangle);

                m_Triangle = null;
            }
        }
        void OnColBoss(ref ExColInfo colInfo)
        {
            // Passes both this enemy and the boss node it touched, so the receiver knows which
            // pair collided.
            ExSingleton<ExMessenger>.Instance.Send<Enemy_18, ExColNode>("MSG_ENEMY18_COL_BOSS", this, colInfo.IntoSolid.ColNode);
        }
        protected override void OnColBomb(ref ExColInfo info)
        {
            // Starting the bomb wait holds the defense state for at least WAIT_BOMB_TIME (2 s),
            // because UpdateDefense exits only once this sequence is stopped.
            m_WaitBombInv.Play();
            m_FSM.SetState(STATE_DEFENSE);
        }
        void EnterChaseShip()
        {
            m_Model.Speed = ANIM_PLAY_RATE;
            m_Model.Play("swim", true);

            m_WaitChaseInv.WaitTime = TERM_CHASING + TERM_CHASING * Main.random.NextDouble();
            m_WaitChaseInv.Play();
        }
        void UpdateChaseShip(GameTime time)
        {
            // Targeting is checked first and returns at once, so a targeted enemy neither moves
            // nor advances its timer this frame.
            if (m_Targeted)
            {
                m_FSM.SetState(STATE_DEFENSE);
                return;
            }

            if (m_BossLeg != null)
                m_Root.SetLocalTranslate(m_BossLeg.GetWorldPosition());
            else
            {
                RequestShipPos();
                Steer(time, m_Content.ANGULAR_SPEED);
                Move(time, m_Content.SPEED);
            }

            // When the randomized chase time runs out, the enemy switches to standby; standby then
            // switches back, so the two states alternate.
            if (m_WaitChaseInv.GetStatus() == ExInterval.Status.Stop)
                m_FSM.SetState(STATE_STANDBY);
        }
        void LeaveChaseShip()
        {
            m_Model.Pause();

            // Stopping here matters when chase is left early, for example for defense; re-entering
            // re-randomizes and restarts the wait.
            m_WaitChaseInv.Stop();
        }
        void EnterStandby()
        {
            m_Model.Speed = ANIM_PLAY_RATE;
            m_Model.Play("swim", true);

            m_WaitStandbyInv.WaitTime = TERM_STANDBY + TERM_STANDBY * Main.random.NextDouble();
            m_WaitStandbyInv.Play();
        }
        void UpdateStandby(GameTime time)
        {
            if (m_Targeted)
            {
                m_FSM.SetState(STATE_DEFENSE);
                return;
            }

            if (m_BossLeg != null)
                m_Root.SetLocalTranslate(m_BossLeg.GetWorldPosition());
            else
            {
                RequestShipPos();
                // Standby only turns toward the ship and never calls Move, so the enemy pauses
                // while facing it.
                Steer(time, m_Content.ANGULAR_SPEED);
            }

            if (m_WaitStandbyInv.GetStatus() == ExInterval.Status.Stop)
                m_FSM.SetState(STATE_CHASE_SHIP);
        }
        void LeaveStandby()
        {
            m_Model.Pause();

            m_WaitStandbyInv.Stop();
        }
        void EnterDefense()
        {
            m_Model.Speed = ANIM_PLAY_RATE;
            m_Model.Play("shelled", true);

            // A fresh effect is taken on every entry and stored, so LeaveDefense stops the same
            // instance it started.
            m_Effect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.SHELLENEMY_SHELL) as ShellEffect;
            m_Effect.Play(m_Root, 1f);
        }
        void UpdateDefense(GameTime time)
        {
            // All three conditions must hold before leaving: not targeted, no remembered triangle,
            // and the bomb wait finished. The exit goes to standby, not chase.
            if (!m_Targeted && m_Triangle == null && m_WaitBombInv.GetStatus() == ExInterval.Status.Stop)  
            {
                m_FSM.SetState(STATE_STANDBY);
                return;
            }

            if (m_BossLeg != null)
                m_Root.SetLocalTranslate(m_BossLeg.GetWorldPosition());
            else
            {
                RequestShipPos();
                Steer(time, m_Content.ANGULAR_SPEED);
            }
        }
        void LeaveDefense()
        {
            m_Model.Pause();

            m_Effect.Stop(m_Root);
        }
    }
}
