/*
 * Enemy that alternates between chasing the player's ship and pausing in place. Two states are
 * added to the FSM, and a looping ExSequence switches between them on a fixed timer. The ship
 * position comes back through the OnShipPos callback after MSG_REQ_SHIP_POS is sent, and it
 * becomes m_Direction. Both states request that position on every update and steer toward it, but
 * only the chase state moves and then clamps the position to the world bounds. End and
 * EnterTrapped stop the loop.
 */
using System;
using Microsoft.Xna.Framework;
using ExEngine;
using ExEngine.SceneGraph;

namespace GarteRio
{
    class Enemy_4 : Enemy
    {
        private const string STATE_CHASE_SHIP = "STATE_CHASE_SHIP";
        private const string STATE_STANDBY = "STATE_STANDBY";

        private const float TERM_CHASING = 1f;
        private const float TERM_STANDBY = 0.5f;

        private const float ANIM_PLAY_RATE = 3;

        private ExSequence m_StateInv;
        private Action<Vector3> m_OnShipPos;

        // ------ API ------
        public override ScoreData.Source GetScoreType()
        {
            return ScoreData.Source.Enemy_4;
        }

        // ------ initializing ------
        public override void Init(string type, bool test)
        {
            base.Init(type, test);
            // The sequence binds m_FSM.SetState as a delegate, so m_FSM must already be set when
            // this runs.
            LoadInterval();
        }

        protected override void LoadFSM()
        {
            base.LoadFSM();
            m_FSM.AddState(STATE_CHASE_SHIP, EnterChaseShip, UpdateChaseShip, LeaveChaseShip);
            m_FSM.AddState(STATE_STANDBY, EnterStandby, UpdateStandby, LeaveStandby);
        }

        protected override void LoadAction()
        {
            base.LoadAction();
            // Kept in a field so every request passes the same delegate instead of creating a new
            // one from the method group on each call.
            m_OnShipPos = OnShipPos;
        }

        private void LoadInterval()
        {
            // One cycle lasts 1.5 s: 1 s of chasing, a switch to standby, 0.5 s of standby, then a
            // switch back to chase. Loop in Begin repeats the cycle.
            m_StateInv = new ExSequence(
                new ExWaitInterval(TERM_CHASING),
                new ExFuncInterval<string>(m_FSM.SetState, STATE_STANDBY),
                new ExWaitInterval(TERM_STANDBY),
                new ExFuncInterval<string>(m_FSM.SetState, STATE_CHASE_SHIP)
                );
        }

        // ------ enemy'work ------
        public override void Begin(Vector3 pos)
        {
            base.Begin(pos);
            // The ship position is requested before LookAtTarget and before the state is set, and
            // the loop starts last.
            RequestShipPos();
            LookAtTarget();
            m_FSM.SetState(STATE_CHASE_SHIP);
            m_StateInv.Loop();
        }

        public override void End()
        {
            base.End();
            m_StateInv.Stop();
        }

        private void RequestShipPos()
        {
            ExSingleton<ExMessenger>.Instance.Send("MSG_REQ_SHIP_POS", m_OnShipPos);
        }

        // ------ FSM STATE ------
        public void OnShipPos(Vector3 pos)
        {
            // Not normalized: the vector runs from this enemy's position to the ship, so its
            // length is the distance.
            m_Direction = pos - m_Root.GetLocalTranslate();
        }

        // ------ STATE_CHASE_SHIP ------
        private void EnterChaseShip()
        {
            m_Model.Speed = ANIM_PLAY_RATE;
            m_Model.Play("swim", true);
        }

        private void UpdateChaseShip(GameTime time)
        {
            RequestShipPos();
            // Turns toward the ship, moves, then clamps, so a step past the edge is pulled back
            // within the same update.
            Steer(time, m_Content.ANGULAR_SPEED);
            Move(time, m_Content.SPEED);
            CheckPosValidity();
        }

        private void LeaveChaseShip()
        {
            m_Model.Stop();
        }

        private void CheckPosValidity()
        {
            Vector3 pos = m_Root.GetLocalTranslate();
            // Each axis is clamped to half the world size on both sides; for a world 800 wide, x =
            // 450 becomes 400 and x = -450 becomes -400.
            if (pos.X > Config.WORLD_WIDTH/2)
            {
                pos.X = Config.WORLD_WIDTH / 2;
            }
            else if (pos.X < -Config.WORLD_WIDTH/2)
            {
                pos.X = -Config.WORLD_WIDTH / 2;
            }
            if (pos.Y > Config.WORLD_HEIGHT/2)
            {
                pos.Y = Config.WORLD_HEIGHT / 2;
            }
            else if (pos.Y < -Config.WORLD_HEIGHT/2)
            {
                pos.Y = -Config.WORLD_HEIGHT / 2;
            }
            // Vector3 is a struct, so the clamped copy must be written back for the clamp to take
            // effect.
            m_Root.SetLocalTranslate(pos);
        }

        // ------ STATE_STANDBY ------
        private void EnterStandby()
        {
            m_Model.Speed = ANIM_PLAY_RATE;
            m_Model.Play("swim", true);
        }

        private void UpdateStandby(GameTime time)
        {
            RequestShipPos();
            // Standby only steers, so the enemy turns to face the ship without moving.
            Steer(time, m_Content.ANGULAR_SPEED);
        }

        private void LeaveStandby()
        {
            m_Model.Stop();
        }

        // ------ STATE_TRAPPED ------
        protected override void EnterTrapped()
        {
            base.EnterTrapped();
            // Stops the loop, so its queued SetState calls cannot pull the enemy out of the
            // trapped state.
            m_StateInv.Stop();
        }
    }
}
