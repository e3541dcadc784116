/*
 * Drives an enemy that swims back and forth along one axis and reverses whenever a probe sphere
 * offset from its model meets the world boundary. Begin and a broken trap both pass through Init,
 * which zeroes speed, orients the model, requests the boundary planes by message and enters
 * STATE_MOVE. STATE_MOVE accelerates along m_Direction and arms world collision once the probe is
 * clear of every plane. A world hit disarms it and switches to STATE_CHANGE_DIRECTION, which slows
 * down while sweeping the model through 180 degrees, then reverses the heading and returns to
 * STATE_MOVE. Speed also sets the animation play rate throughout.
 */
using System;

using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using ExEngine.Helper;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace GarteRio
{
    class Enemy_11 : Enemy
    {
        #region Content Interface
        public override ScoreData.Source GetScoreType()
        {
            return ScoreData.Source.Enemy_11;
        }

        /// <summary>
        /// MAX_SPEED is read from content after base.Init, so it reflects the values just loaded.
        /// </summary>
        public override void Init(string type, bool test)
        {
            base.Init(type, test);

            LoadInterval();

            MAX_SPEED = m_Content.SPEED;
        }
        #endregion

        protected override void LoadFSM()
        {
            base.LoadFSM();

            m_FSM.AddState(STATE_MOVE, EnterMove, UpdateMove, LeaveMove);
            m_FSM.AddState(STATE_CHANGE_DIRECTION, EnterChangeDirection, UpdateChangeDirection, LeaveChangeDirection);
        }


        private void LoadInterval()
        {
        }

        protected override void LoadAction()
        {
            base.LoadAction();

            // The delegate is stored once, so Init and IsInsideWorld send the same instance with
            // each boundary request.
            onUpdateWorldBoundary = OnUpdateWorldBoundary;
        }

        /// <summary>
        /// Only reacts when this enemy is trapped in the broken triangle. It then restarts the
        /// enemy in place through End, base.Begin and Init(false), and restores the item type
        /// captured beforehand.
        /// </summary>
        protected override void OnTriangleBroken(Triangle triangle)
        {
            if (m_FSM.GetState() == STATE_TRAPPED
                    && m_Triangle == triangle)
            {
                Item.Type itemType = m_ItemType;

                End();
                // This calls base.Begin rather than this class's Begin, so PickDirection is
                // skipped and the enemy keeps its current direction.
                base.Begin(GetPos());
                Init(false);
                SetItemType(itemType);

                // Cleared after the restart, so a later break of the same triangle no longer
                // matches.
                m_Triangle = null;
            }
        }

        protected override void SetCollision()
        {
            base.SetCollision();

            //Common Collision
            m_ColWithWorldCallback = new ExColCallBack(OnColWithWorld);
            m_EnemyTriangleStopper = new ExColStopper(m_Root);

            //World
            m_WorldColNode = new ExColNode("WorldColNode");
            // The probe sits CHANGE_DIRECTION_DISTANCE along the joint's local X (-30 here, -20 in
            // Enemy_14) and uses the inner collision radius; IsInsideWorld and the world callback
            // both work on this sphere.
            m_WorldColSphere = new ExColSphere("PatternLineColSphere", new Vector3(CHANGE_DIRECTION_DISTANCE, 0, 0), m_Content.INNER_COL_RADIUS);

            m_WorldColNode.SetColSolid(m_WorldColSphere);

            // Attached to the inner collision joint so the probe moves with that joint.
            m_Model.GetJointNode(m_Content.INNER_COL_JOINT).AttachChild(m_WorldColNode);
        }

        /// <summary>
        /// Keeps enableWorldCollision in step with the registration on ID 8, so UpdateMove can tell
        /// when it must re-arm it.
        /// </summary>
        private void EnableWorldCollision(bool enable)
        {
            enableWorldCollision = enable;

            if (enable)
            {
                m_WorldColNode.AddFromID(8, m_ColWithWorldCallback);
            }
            else
            {
                m_WorldColNode.RemoveFromID(8);
            }
        }

        /// <summary>
        /// The enable and disable branches touch the same IDs (inner into 2, outer from 7, 12 and
        /// 11), so an ID added to one branch must also be added to the other.
        /// </summary>
        protected override void EnableCollision(bool enable)
        {
            if (enable)
            {
                m_InnerColNode.AddIntoID(2);

                m_OuterColNode.AddFromID(7, m_EnemyTriangleStopper);
                m_OuterColNode.AddFromID(12, m_EnemyTriangleBombSlider);
                m_OuterColNode.AddFromID(11, m_BombEnemyCallback);
            }
            else
            {
                m_InnerColNode.RemoveIntoID(2);

                m_OuterColNode.RemoveFromID(7);
                m_OuterColNode.RemoveFromID(12);
                m_OuterColNode.RemoveFromID(11);
            }
        }


        /// <summary>
        /// A fresh start picks a new direction from the spawn position, whereas OnTriangleBroken
        /// uses Init(false) instead.
        /// </summary>
        public override void Begin(Vector3 pos)
        {
            base.Begin(pos);
            Init(true);
        }

        /// <summary>
        /// World collision is also turned off, so a stopped enemy cannot trigger a turn.
        /// </summary>
        public override void End()
        {
            base.End();
            EnableWorldCollision(false);
        }

        private void Init(bool forceUpdateDirection)
        {
            if (forceUpdateDirection)
            {
                PickDirection();
            }

            speed = 0;

            EnableWorldCollision(false);

            // This matches the rate CalculateAnimRateFromSpeed gives at MIN_SPEED, while speed
            // itself starts at 0.
            m_Model.Speed = MIN_PLAYRATE;

            UpdateDirection(m_Direction);

            // Cleared before the request so a reply replaces any boundary left from the previous
            // run; IsInsideWorld asks again while it stays null.
            worldBoundary = null;
            ExSingleton<ExMessenger>.Instance.Send<Action<ExColNode[]>>("MSG_REQ_WORLD_BOUNDARY", onUpdateWorldBoundary);

            m_FSM.SetState(STATE_MOVE);
        }

        private void OnUpdateWorldBoundary(ExColNode[] worldColNode)
        {
            worldBoundary = worldColNode;
        }

        private void OnColWithWorld(ref ExColInfo colInfo)
        {
            // Trapped enemies ignore the world entirely.
            if (m_FSM.GetState() == STATE_TRAPPED)
            {
                return;
            }

            // Disarmed first so further contacts during the turn do not restart
            // STATE_CHANGE_DIRECTION; UpdateMove re-arms it once the probe is clear again.
            EnableWorldCollision(false);
            m_FSM.SetState(STATE_CHANGE_DIRECTION);
        }

        private void UpdateDirection(Vector3 direction)
        {
            ModelDirection.LookAtTarget(m_Dummy, direction);
            ModelDirection.Correction(m_Dummy.GetLocalRotate(), m_Model, m_Content.DIRECTIONS);
        }
        
        /// <summary>
        /// Maps speed linearly onto play rate. With MIN_SPEED 1 and MAX_SPEED 5, speed 3 gives
        /// blend 0.5 and rate 0.75. The result is not clamped, so speeds below MIN_SPEED give a
        /// rate below MIN_PLAYRATE.
        /// </summary>
        private float CalculateAnimRateFromSpeed(float speed)
        {
            float blend = (speed - MIN_SPEED) / (MAX_SPEED - MIN_SPEED);
            return (1 - blend) * MIN_PLAYRATE + blend * MAX_PLAYRATE;
        }

        /// <summary>
        /// Heads toward x = 0. At x 40 the direction is -X, and at x -40 or exactly 0 it is +X.
        /// </summary>
        protected virtual void PickDirection()
        {
            if (Vector3.Dot(GetPos(), Vector3.UnitX) > 0)
            {
                m_Direction = -Vector3.UnitX;
            }
            else
            {
                m_Direction = Vector3.UnitX;
            }
        }

        

        /// <summary>
        /// Requests the boundary again if none has arrived, and reports outside while it is still
        /// missing. The probe counts as inside only when its distance to every boundary plane is at
        /// least its radius; touching any plane returns false.
        /// </summary>
        private bool IsInsideWorld()
        {
            if (worldBoundary == null)
            {
                ExSingleton<ExMessenger>.Instance.Send<Action<ExColNode[]>>("MSG_REQ_WORLD_BOUNDARY", onUpdateWorldBoundary);

                if (worldBoundary == null)
                {
                    return false;
                }
            }
            for (int i = 0; i < worldBoundary.Length; i++)
            {
                ExColPlaneSegment planeSegment = worldBoundary[i].ColSolid as ExColPlaneSegment;

                if (ExMathHelper.DistancePointToPlane(m_WorldColSphere.OriginInWorldSpace, planeSegment.OriginInWorldSpace, planeSegment.NormalInWorldSpace) < m_WorldColSphere.RadiusInWorldSpace)
                {
                    return false;
                }
            }
            return true;
        }

        private void EnterMove()
        {
            m_Model.Play("swim", true);
        }

        private void UpdateMove(GameTime gameTime)
        {
            // World collision is armed only once the probe is clear of every plane. A probe still
            // overlapping a boundary, as right after a turn, therefore cannot trigger another turn
            // straight away.
            if (!enableWorldCollision && IsInsideWorld())
            {
                EnableWorldCollision(true);
            }

            // ACCEL is per second, so a 0.5 s frame adds 1, and the result is capped at MAX_SPEED.
            speed = speed + ACCEL * (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (speed > MAX_SPEED)
            {
                speed = MAX_SPEED;
            }

            m_Model.Speed = CalculateAnimRateFromSpeed(speed);

            // Each step is speed times SPEED_SCALE per update, not scaled by elapsed time.
            m_Root.AddTranslate(m_Direction * speed * Config.SPEED_SCALE); 
        }

        private void LeaveMove()
        {
        }

        private void EnterChangeDirection()
        {
            // range is the speed to shed before the turn completes, and sign picks the turn's
            // rotation direction at random.
            range = speed - MIN_SPEED;
            prevDirection = m_Direction;
            sign = ExMathHelper.Random(0f, 1f) < 0.5f ? 1 : -1;
        }

        private void UpdateChangeDirection(GameTime gameTime)
        {
            speed = speed - ACCEL * (float)gameTime.ElapsedGameTime.TotalSeconds;
            // If the enemy entered already at or below MIN_SPEED, this branch runs on the first
            // update and range is never divided by.
            if (speed <= MIN_SPEED)
            {
                // Snaps to the exact reverse of the stored heading rather than to the last swept
                // direction.
                m_Direction = -prevDirection;

                UpdateDirection(m_Direction);

                m_FSM.SetState(STATE_MOVE);
            }
            else
            {
                // The angle grows from 0 to 180 as speed falls. With range 4 and speed MIN_SPEED +
                // 1, the angle is 180 * (1 - 0.25) = 135 degrees, rotated about Z in the direction
                // given by sign.
                float angleDegree = 180 * (1 - (speed - MIN_SPEED) / range);
                Vector3 updatedDirection = Vector3.TransformNormal(prevDirection, Matrix.CreateRotationZ(MathHelper.ToRadians(sign * angleDegree)));

                UpdateDirection(updatedDirection);

                m_Model.Speed = CalculateAnimRateFromSpeed(speed);
                // Only the model's facing sweeps; the body keeps moving along m_Direction, the old
                // heading, while it slows.
                m_Root.AddTranslate(m_Direction * speed * Config.SPEED_SCALE); 
            }
        }

        private void LeaveChangeDirection()
        {
        }

        #region Fields

        /// <summary>
        /// Local X offset of the probe sphere. SetCollision reads it, and Enemy_14 sets it before
        /// calling base.Init.
        /// </summary>
        protected float CHANGE_DIRECTION_DISTANCE = -30;

        const string STATE_MOVE = "STATE_MOVE";
        const string STATE_CHANGE_DIRECTION = "STATE_CHANGE_DIRECTION"; 

        const float ACCEL = 2;
        const float MIN_PLAYRATE = 0.5f;
        const float MAX_PLAYRATE = 1.0f;

        ExColNode m_WorldColNode;
        ExColSphere m_WorldColSphere;
        ExColCallBack m_ColWithWorldCallback;

        ExColStopper m_EnemyTriangleStopper;

        Action<ExColNode[]> onUpdateWorldBoundary;

        /// <summary>
        /// Speed bounds for acceleration, turning and play-rate blending; MAX_SPEED is loaded from
        /// content in Init.
        /// </summary>
        internal float MIN_SPEED;
        internal float MAX_SPEED;

        private Vector3 prevDirection;
        private float speed;
        private float range;
        private float sign;
        private bool enableWorldCollision;
        /// <summary>
        /// Boundary plane nodes from the MSG_REQ_WORLD_BOUNDARY reply; null until a reply arrives.
        /// </summary>
        private ExColNode[] worldBoundary;
        #endregion
    }

}
