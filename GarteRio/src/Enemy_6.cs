/*
 * Enemy that chases the ship and bounces away through the nearest triangle edge when a triangle
 * guide reaches it while it is targeted. STATE_CHASE_SHIP requests the ship position every frame
 * and steers toward it. CheckAvoidTriangle mirrors the collider across the closest plane, points
 * m_Direction at that mirrored point and enters STATE_AVOID_TRIANGLE. That state spins the model
 * and accelerates, and after TIME_AVOID_TRIANGLE seconds m_ChaseStateInv returns the enemy to
 * chasing. The triangle-slider collision under ID 7 is attached only while chasing.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using ExEngine;
using ExEngine.SceneGraph;


namespace GarteRio
{
    class Enemy_6 : Enemy
    {
        const string STATE_CHASE_SHIP = "STATE_CHASE_SHIP";
        const string STATE_AVOID_TRIANGLE = "STATE_AVOID_TRIANGLE";
        /// <summary>
        /// Seconds for one full 360-degree turn about Z; the turn is looped while avoiding.
        /// </summary>
        const float ROT_TIME = 0.11f;
        const float TIME_AVOID_TRIANGLE = 0.5f;
        const float AVOID_SPEED_SCALE = 2.5f;
        /// <summary>
        /// Units per second added to m_AvoidSpeed for every second of the avoid phase.
        /// </summary>
        const float AVOID_ACCEL = 1000f;

        ExRotInterval m_RotInv;
        ExSequence m_ChaseStateInv;
        Action<Vector3> m_OnShipPos;
        float m_AvoidSpeed;

        ParticleEffect m_TailEffect;

        #region Init
        //----------------------------------
        public override ScoreData.Source GetScoreType()
        {
            return ScoreData.Source.Enemy_6;
        }
        //----------------------------------
        public override void Init(string type, bool test)
        {
            base.Init(type, test);

            LoadInterval();
        }
        //----------------------------------
        protected override void LoadFSM()
        {
            base.LoadFSM();

            m_FSM.AddState(STATE_CHASE_SHIP, EnterChaseShip, UpdateChaseShip, LeaveChaseShip);
            m_FSM.AddState(STATE_AVOID_TRIANGLE, EnterAvoidTriangle, UpdateAvoidTriangle, LeaveAvoidTriangle);
        }
        //----------------------------------
        protected override void LoadAction()
        {
            base.LoadAction();

            // Stored once, so every per-frame position request sends the same delegate instance
            // instead of converting the method group anew on each call.
            m_OnShipPos = OnShipPos;
        }
        //----------------------------------
        public void LoadInterval()
        {
            m_RotInv = new ExRotInterval(m_Root, ROT_TIME, new Vector3(0, 0, 0), new Vector3(0, 0, 360));
            m_ChaseStateInv = new ExSequence(
                new ExWaitInterval(TIME_AVOID_TRIANGLE),
                new ExFuncInterval<string>(m_FSM.SetState, STATE_CHASE_SHIP)
                );
        }
        #endregion
        #region Update
        //-------------------------------------
        public override void Begin(Vector3 pos)
        {
            base.Begin(pos);

            // Asks for the ship position before turning to face the target; OnShipPos writes the
            // reply into m_Direction.
            RequestShipPos();
            LookAtTarget();

            m_Root.SetLocalRotate(Vector3.Zero);

            m_FSM.SetState(STATE_CHASE_SHIP);
        }
        //-------------------------------------
        public override void End()
        {
            base.End();

            // The tail effect is only created in an avoid phase. It is null-checked here and
            // cleared so that a later End does not stop it again.
            if (m_TailEffect != null)
            {
                m_TailEffect.Stop(m_Root);
                m_TailEffect = null;
            }

            m_ChaseStateInv.Stop();
            m_RotInv.Stop();
        }
        //-------------------------------------
        void RequestShipPos()
        {
            ExSingleton<ExMessenger>.Instance.Send<Action<Vector3>>(Config.MSG_REQ_SHIP_POS, m_OnShipPos);
        }
        public void OnShipPos(Vector3 pos)
        {
            // Target minus own local position, not normalised, so its length is the distance to
            // the ship.
            m_Direction = pos - m_Root.GetLocalTranslate();
        }
        //-------------------------------------
        protected override void OnTriangleGuide(List<Plane> listPlane)
        {
            base.OnTriangleGuide(listPlane);

            CheckAvoidTriangle(listPlane);
        }
        //-------------------------------------
        void CheckAvoidTriangle(List<Plane> listPlane)
        {
            // A bounce already in progress, or an enemy that is not targeted, ignores the guide.
            if (m_FSM.GetState() == STATE_AVOID_TRIANGLE)
            {
                return;
            }

            if (m_Targeted == false)
            {
                return;
            }

            float minPosDist = float.MaxValue;
            // listPlane must hold at least one plane. The loop keeps the plane with the smallest
            // DotCoordinate for the outer collider's world position, which is the smallest signed
            // distance when the plane normals are unit length.
            Plane minPlane = listPlane[0];
            foreach (var plane in listPlane)
            {
                var planeDist = plane.DotCoordinate(m_OuterColNode.GetWorldPosition());
                if (planeDist < minPosDist)
                {
                    minPosDist = planeDist;
                    minPlane = plane;
                }
            }

            Matrix reflectMat;
            // Reflecting the collider position through that plane gives its mirror point on the
            // other side. m_Direction then points from the root to that mirror point, so the enemy
            // bounces across the nearest edge.
            Matrix.CreateReflection(ref minPlane, out reflectMat);

            Vector3 reposPos = Vector3.Transform(m_OuterColNode.GetWorldPosition(), reflectMat);
            m_Direction = reposPos - m_Root.GetWorldPosition();

            // EnterAvoidTriangle removes the ID 7 collision until chasing resumes.
            m_FSM.SetState(STATE_AVOID_TRIANGLE);
        }
        //-------------------------------------
        void EnterChaseShip()
        {
            m_Model.Play("flaptarded", true);

            // 如果與 EnemyTriangleSlider 碰撞，則去反彈三角形方向 
            m_OuterColNode.AddFromID(7, m_EnemyTriangleSlider);
        }
        void UpdateChaseShip(GameTime time)
        {
            RequestShipPos();

            Steer(time, m_Content.ANGULAR_SPEED);
            Move(time, m_Content.SPEED);
        }
        void LeaveChaseShip()
        {
            m_Model.Stop();
        }
        //-------------------------------------
        void EnterAvoidTriangle()
        {
            m_Model.Play("flaptarded", true);
            // After TIME_AVOID_TRIANGLE seconds this sequence sets STATE_CHASE_SHIP again.
            m_ChaseStateInv.Play();
            m_RotInv.Loop();
            LookAtTarget();

            m_OuterColNode.RemoveFromID(7);

            m_TailEffect = ExSingleton<EffectMan>.Instance.GetEffect(GameEffect.Type.TRIANGLE_DODGER_BOUNCE) as ParticleEffect;
            m_TailEffect.Play(m_Root, Vector3.Zero);

            // Speed restarts from zero each bounce and is ramped up in UpdateAvoidTriangle.
            m_AvoidSpeed = 0;
        }
        void UpdateAvoidTriangle(GameTime time)
        {
            // Ramps up by AVOID_ACCEL per second and is capped at 2.5 times the chase speed. With
            // SPEED 100 the cap is 250, reached after 0.25 s. Steer is not called here, unlike in
            // the chase state.
            m_AvoidSpeed += AVOID_ACCEL * (float)(time.ElapsedGameTime.TotalSeconds);
            if (m_AvoidSpeed > m_Content.SPEED * AVOID_SPEED_SCALE)
                m_AvoidSpeed = m_Content.SPEED * AVOID_SPEED_SCALE;
            Move(time, m_AvoidSpeed);
        }
        void LeaveAvoidTriangle()
        {
            m_Model.Stop();
            m_RotInv.Stop();
            // Clears the spin left by m_RotInv so the enemy chases upright again.
            m_Root.SetLocalRotate(Vector3.Zero);
            m_TailEffect.Stop(m_Root, TIME_AVOID_TRIANGLE);
        }
        //-------------------------------------
        protected override void EnterTrapped()
        {
            base.EnterTrapped();

            // Stops the pending sequence, which would otherwise switch a trapped enemy back to
            // STATE_CHASE_SHIP.
            m_ChaseStateInv.Stop();
        }
        #endregion
    }
}
