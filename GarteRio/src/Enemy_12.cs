/*
 * An enemy that chases the player's ship from behind or from afar, and circles around it once it
 * is close and in front. Ship position and heading come from messenger requests whose callbacks
 * write m_ShipPos and m_ShipDir, so those fields hold whatever the latest reply delivered. Each
 * state shows its own tail particle effect, which is stopped on leaving the state and again in End
 * if it is still set.
 */
using System;
using Microsoft.Xna.Framework;
using ExEngine;

using ExEngine.SceneGraph;
using ExEngine.Graphics;

namespace GarteRio
{
    class Enemy_12 : Enemy
    {
        private const string STATE_CHASE_SHIP = "STATE_CHASE_SHIP";
        private const string STATE_AVOID_SHIP = "STATE_VOID_SHIP";

        /// <summary>
        /// The cosine of 90° is about 0, so the dot test below only separates the half-space ahead
        /// of the ship from the rest.
        /// </summary>
        static float MAX_DOT_ANGLE = (float)Math.Cos(MathHelper.ToRadians(90));
        static float MAX_DISTANCE = Config.LEVEL_WIDTH / 4f;

        Action<Vector3> m_OnShipPos;
        Action<Vector3> m_OnShipDir;

        Vector3 m_ShipPos;
        Vector3 m_ShipDir;

        float m_Sign;
        ParticleEffect m_RedEffect = null;
        ParticleEffect m_BlueEffect = null;
        public override ScoreData.Source GetScoreType()
        {
            return ScoreData.Source.Enemy_12;
        }
        protected override void LoadFSM()
        {
            base.LoadFSM();
            m_FSM.AddState(STATE_CHASE_SHIP, EnterChaseShip, UpdateChaseShip, LeaveChaseShip);
            m_FSM.AddState(STATE_AVOID_SHIP, EnterAvoidShip, UpdateAvoidShip, LeaveAvoidShip);
        }

        protected override void LoadAction()
        {
            base.LoadAction();
            m_OnShipPos = OnShipPos;
            m_OnShipDir = OnShipDir;
        }

        public override void Begin(Vector3 pos)
        {
            base.Begin(pos);

            //Get ship position
            RequestShipPos();

            //Start seek State : STATE_CHASE_SHIP
            m_Direction = m_ShipPos - m_Root.GetWorldPosition();
            LookAtTarget();

            m_FSM.SetState(STATE_CHASE_SHIP);
        }

        public override void End()
        {
            base.End();
            if (m_RedEffect != null)
            {
                m_RedEffect.Stop(m_Root);
                m_RedEffect = null;
            }
            if (m_BlueEffect != null)
            {
                m_BlueEffect.Stop(m_Root);
                m_BlueEffect = null;
            }
        }

        void RequestShipPos()
        {
            ExSingleton<ExMessenger>.Instance.Send<Action<Vector3>>("MSG_REQ_SHIP_POS", m_OnShipPos);
        }

        void OnShipPos(Vector3 pos)
        {
            m_ShipPos = pos;
        }

        void RequestShipDir()
        {
            ExSingleton<ExMessenger>.Instance.Send<Action<Vector3>>("MSG_REQ_SHIP_DIR", m_OnShipDir);
        }

        void OnShipDir(Vector3 dir)
        {
            m_ShipDir = Vector3.Normalize(dir);
        }

        bool CheckBehindShip()
        {
            RequestShipPos();
            RequestShipDir();

            // True when the enemy is beside or behind the ship. For a ship facing +X, an enemy
            // ahead at +X gives a dot of 1 (not behind), and one at -X gives -1 (behind).
            Vector3 toEnemy = Vector3.Normalize(m_Root.GetWorldPosition() - m_ShipPos);

            if (Vector3.Dot(toEnemy, m_ShipDir) > MAX_DOT_ANGLE)
                return false;
            return true;
        }

        /// <summary>
        /// Uses m_ShipPos from the request made in CheckBehindShip, which the callers always
        /// evaluate first.
        /// </summary>
        bool CheckTooFar()
        {
            if (Vector3.Distance(m_ShipPos, m_Root.GetWorldPosition()) > MAX_DISTANCE)
                return true;
            return false;
        }

        private void EnterChaseShip()
        {
            m_RedEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.TRINO_AVOIDER_TAIL) as ParticleEffect;
            m_RedEffect.Play(m_Root, Microsoft.Xna.Framework.Vector3.Zero);
        }

        private void UpdateChaseShip(GameTime time)
        {
            // The enemy keeps chasing until it is both ahead of the ship and within MAX_DISTANCE,
            // and only then switches to avoiding.
            if (CheckBehindShip() || CheckTooFar())
            {
                m_Direction = m_ShipPos - m_Root.GetWorldPosition();
                Steer(time, m_Content.ANGULAR_SPEED);
                Move(time, m_Content.SPEED);
            }
            else
            {
                m_FSM.SetState(STATE_AVOID_SHIP);
            }
        }

        private void LeaveChaseShip()
        {
            m_RedEffect.Stop(m_Root, 0.5f);
        }

        private void EnterAvoidShip()
        {
            m_Direction = m_Root.GetWorldPosition() - m_ShipPos;
            LookAtTarget();
            //Sign for direction
            m_Sign = (Main.random.Next(2) == 0) ? 1f : -1f;
            m_BlueEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.TRINO_AVOIDER_TAIL_BLUE) as ParticleEffect;
            m_BlueEffect.Play(m_Root, Microsoft.Xna.Framework.Vector3.Zero);
        }

        private void UpdateAvoidShip(GameTime time)
        {
            if (CheckBehindShip() || CheckTooFar())
            {
                m_FSM.SetState(STATE_CHASE_SHIP);
            }
            else
            {
                Vector3 toDot = m_Root.GetWorldPosition() - m_ShipPos;
                // Crossing with ±Z turns the outward vector by 90° in the XY plane, so the enemy
                // orbits the ship, turning four times faster and moving at 0.7 speed.
                m_Direction = Vector3.Cross(toDot, m_Sign * Vector3.UnitZ);
                Steer(time, m_Content.ANGULAR_SPEED * 4f);
                Move(time, m_Content.SPEED * 0.7f);
            }
        }

        private void LeaveAvoidShip()
        {
            m_BlueEffect.Stop(m_Root, 0.5f);
        }
    }
}
