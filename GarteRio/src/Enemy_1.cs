/*
 * Adds a chase state to the base enemy. Begin aims at the ship at once and enters the chase; in
 * that state, each frame asks for the ship position by message, steers toward it and moves.
 */
using System;
using ExEngine;
using Microsoft.Xna.Framework;

namespace GarteRio
{

    class Enemy_1 : Enemy
    {
        private const string STATE_CHASE_SHIP = "STATE_CHASE_SHIP";
        
        private Action<Vector3> m_OnShipPos;

        public override ScoreData.Source GetScoreType()
        {
            return ScoreData.Source.Enemy_1;
        }

        protected override void LoadFSM()
        {
            base.LoadFSM();

            m_FSM.AddState(STATE_CHASE_SHIP, EnterChaseShip, UpdateChaseShip, LeaveChaseShip);
        }

        protected override void LoadAction()
        {
            base.LoadAction();

            m_OnShipPos = OnShipPos;
        }

        public override void Begin(Vector3 pos)
        {
            base.Begin(pos);

            RequestShipPos();

            LookAtTarget();

            // Entered after base.Begin, so this state also restarts whenever OnTriangleBroken
            // resets the enemy.
            m_FSM.SetState(STATE_CHASE_SHIP);
        }

        private void RequestShipPos()
        {
            ExSingleton<ExMessenger>.Instance.Send("MSG_REQ_SHIP_POS", m_OnShipPos);
        }

        /// <summary>
        /// Sets m_Direction to the vector from the root's local position to the ship, which Steer
        /// reads.
        /// </summary>
        public void OnShipPos(Vector3 pos)
        {
            m_Direction = pos - m_Root.GetLocalTranslate();
        }

        private void EnterChaseShip()
        {
            m_Model.Play("spin", true);
        }

        private void UpdateChaseShip(GameTime time)
        {
            RequestShipPos();
            
            Steer(time, m_Content.ANGULAR_SPEED);
            Move(time, m_Content.SPEED);
        }

        private void LeaveChaseShip()
        {
            m_Model.Stop();
        }
    }
}
