/*
 * An enemy that steers toward the position reported for a point, and chases the ship at a third of
 * its turn and move rates whenever the reply says no point exists. Positions come back through
 * callbacks: each frame the active state sends a request message carrying a cached delegate, and
 * that callback rewrites m_Direction and may switch the state machine. The request messages pass
 * the delegates set in LoadAction, so those fields are null until it has run. Begin asks for the
 * ship position, turns to the target and then starts in point chasing.
 */
using System;
using Microsoft.Xna.Framework;
using ExEngine;
using ExEngine.SceneGraph;

namespace GarteRio
{
   class Enemy_2 : Enemy
   {
      const string STATE_CHASE_POINT = "STATE_CHASE_POINT";
      const string STATE_CHASE_SHIP = "STATE_CHASE_SHIP";

      // The action that will be sent to Game to get heading to the nearest D point.
      Action<Vector3, bool> m_OnPointPos;

      // The action that will be sent to Game to get heading to the ship.
      Action<Vector3> m_OnShipPos;

      #region PUBLIC
      // Type.
      public override ScoreData.Source GetScoreType()
      {
         return ScoreData.Source.Enemy_2;
      }

      protected override void LoadFSM()
      {
         base.LoadFSM();

         // CHASE_POINT
         m_FSM.AddState(
            STATE_CHASE_POINT,
            EnterChasePoint,
            UpdateChasePoint,
            LeaveChasePoint);

         // CHASE_SHIP
         m_FSM.AddState(
            STATE_CHASE_SHIP,
            EnterChaseShip,
            UpdateChaseShip,
            LeaveChaseShip);         

      }

      protected override void LoadAction()
      {
         base.LoadAction();
         // The delegates are created once and reused, so the per-frame requests do not build a new
         // delegate from the method group each time.
         m_OnPointPos = OnPointPos;
         m_OnShipPos = OnShipPos;
      }

      // Show a new enemy.
      public override void Begin(Vector3 pos)
      {         
         base.Begin(pos);
         // Point chasing is entered even when no points exist, because the first reply to its
         // point request then switches to ship chasing.
         RequestShipPos();
         LookAtTarget();
         m_FSM.SetState(STATE_CHASE_POINT);

      }

      protected override void EnableCollision(bool enable)
      {
         base.EnableCollision(enable);
         if (enable)
         {
            // While collision is on, the outer node joins the POINT_ENEMY group, the group Point
            // registers its eaten callback against.
            m_OuterColNode.AddIntoID((int)Config.COL_ID.POINT_ENEMY);
         }
         else
         {
            m_OuterColNode.RemoveIntoID((int)Config.COL_ID.POINT_ENEMY);
         }
      }

      void RequestPointPos()
      {
         ExSingleton<ExMessenger>.Instance.Send<Action<Vector3, bool>>("MSG_REQ_POINT_POS", m_OnPointPos);
      }

      /// <summary>
      /// The bool reports whether any point exists, and pos is only used when it is true. Direction
      /// is target minus own position, e.g. a point at (10,0,0) and the enemy at (4,0,0) give
      /// (6,0,0).
      /// </summary>
      void OnPointPos(Vector3 pos, bool bExisting)
      {
         // There're D-points in the game.
         if (bExisting)
         {
            m_Direction = pos - m_Root.GetLocalTranslate();
            // If not chasing D-point, chase D-point.
            if (m_FSM.GetState() != STATE_CHASE_POINT)
            {
               m_FSM.SetState(STATE_CHASE_POINT);
            }
         }
         // No D-points exist.
         else
         {
            // If not chasing ship, chase ship.
            if (m_FSM.GetState() != STATE_CHASE_SHIP)
            {
               m_FSM.SetState(STATE_CHASE_SHIP);
            }
         }
      }

      void RequestShipPos()
      {
         ExSingleton<ExMessenger>.Instance.Send<Action<Vector3>>("MSG_REQ_SHIP_POS", m_OnShipPos);
      }

      public void OnShipPos(Vector3 pos)
      {
         m_Direction = pos - m_Root.GetLocalTranslate();
      }

      // The state: CHASE_POINT
      void EnterChasePoint()
      {
         // The animation runs at speed 2 while chasing points and at 1 while chasing the ship.
         m_Model.Speed = 2;
         m_Model.Play("wiggle", true);
      }

      // Update.
      void UpdateChasePoint(GameTime time)
      {
         // Polled every frame so the heading follows the reported point and the state moves to
         // ship chasing once the reply says none remain.
         RequestPointPos();
         Steer(time, m_Content.ANGULAR_SPEED);
         Move(time, m_Content.SPEED);
      }
      
      void LeaveChasePoint()
      {
         m_Model.Stop();
      }

      // The state: CHASE_SHIP
      void EnterChaseShip()
      {
         m_Model.Speed = 1;
         m_Model.Play("wiggle", true);
      }

      // Update.
      void UpdateChaseShip(GameTime time)
      {
         RequestShipPos();
         // A third of the configured rates, e.g. a SPEED of 9 moves at 3 here.
         Steer(time, m_Content.ANGULAR_SPEED / 3);
         Move(time, m_Content.SPEED/3);
         // Points are polled too, so the enemy goes back to point chasing as soon as a reply
         // reports one exists.
         RequestPointPos();
      }

      void LeaveChaseShip()
      {
         m_Model.Stop();
      }
      #endregion


   }


}
