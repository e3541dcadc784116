/*
 * Drives a PhysicsEnemy toward a scene node while the interval plays. Each IntervalUpdate first
 * runs the base duration countdown. It then ends the interval once the enemy is closer than
 * stopDistance to the target's world position, and otherwise moves the enemy at its current speed.
 * Re-aiming at the target is limited by a countdown that ResetVar refills whenever Play, Loop or
 * Stop runs.
 */
using Microsoft.Xna.Framework;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;

namespace GarteRio {

    /// <summary>
    /// 追逐
    /// </summary>
    class EnemyChaseInterval : EnemyInterval<PhysicsEnemy> {

        /// <summary>
        /// 追逐目标
        /// </summary>
        private ExNode targetNode;

        /// <summary>
        /// 停止和目标的距离
        /// </summary>
        private float stopDistance;

        /// <summary>
        /// the direction update period
        /// </summary>
        private float updateDirPeriod;

        /// <summary>
        /// the remainning time for direction update.
        /// </summary>
        private float remainUpdateDirTime;

        public ExNode TargetNode {
            get { return targetNode; }
            set { targetNode = value; }
        }

        public float StopDistance {
            get { return stopDistance; }
            set { stopDistance = value; }
        }

        public float UpdateDirPeriod {
            get { return updateDirPeriod; }
            set { updateDirPeriod = value; }
        }

        /// <summary>
        /// With infinite duration the base countdown never ends the interval. A period of 0 keeps
        /// the countdown from ever being above zero, so the enemy re-aims on every update.
        /// </summary>
        public EnemyChaseInterval(PhysicsEnemy enemy, ExNode targetNode, float stopDistance)
            : this(enemy, float.PositiveInfinity, targetNode, stopDistance, 0) {
        }

        public EnemyChaseInterval(PhysicsEnemy enemy, float duration, ExNode targetNode, float stopDistance, float updateDirPeriod)
            : base(enemy, duration) {
            this.targetNode = targetNode;
            this.stopDistance = stopDistance;
            this.updateDirPeriod = updateDirPeriod;
        }

        protected override void ResetVar() {
            base.ResetVar();
            // The first re-aim waits one full period after Play. For example, a period of 0.5
            // gives no steering until about 0.5 seconds have elapsed.
            remainUpdateDirTime = updateDirPeriod;
        }

        protected override void IntervalUpdate(GameTime time) {
            base.IntervalUpdate(time);
            // The test is strict, so a distance exactly equal to stopDistance keeps the chase
            // going.
            if (Vector3.Distance(Enemy.GetPos(), targetNode.GetWorldPosition()) < stopDistance) {
                IntervalComplete();
            } else {
                // Steering happens only when the period has run out; the enemy moves every update.
                if (remainUpdateDirTime > 0) {
                    // This branch only counts down. The steer happens on the first update after
                    // the countdown is at or below zero, not on the update that crosses zero.
                    remainUpdateDirTime -= (float)time.ElapsedGameTime.TotalSeconds;
                } else {
                    //更新方向
                    Enemy.SetDirection(time, targetNode.GetWorldPosition() - Enemy.GetPos(), Enemy.GetCurrentAngularSpeed());
                    //重新变为最大时间
                    remainUpdateDirTime = updateDirPeriod;
                }
                //更新位置
                Enemy.Move(time, Enemy.GetCurrentSpeed());
            }
        }
    }
}
