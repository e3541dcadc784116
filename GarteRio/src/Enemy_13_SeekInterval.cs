/*
 * Moves an Enemy_13 as a chain chasing a target, with the head steering toward a position from the
 * GetTargetPos delegate and the other parts trailing it. The chase direction is re-evaluated only
 * every UpdateDirPeriod seconds, while the head turns toward it at AngularSpeed and advances at
 * Speed on every frame.
 */
namespace GarteRio
{
    using ExEngine;
    using Microsoft.Xna.Framework;

    internal class Enemy_13_SeekInterval : Enemy_13_Interval
    {
        public delegate Vector3 TargetPos();

        private float updateDirPeriod;

        /// <summary>
        /// Must be assigned before the first re-aim, because invoking a null delegate throws.
        /// </summary>
        public TargetPos GetTargetPos;

        private float remainUpdateDirTime;

        public float UpdateDirPeriod
        {
            get { return updateDirPeriod; }

            set { updateDirPeriod = value; }
        }

        public Enemy_13_SeekInterval(Enemy_13 boss, float duration, float updateDirPeriod, float speed, float angularSpeed)
            : base(boss, duration, speed, angularSpeed)
        {
            this.updateDirPeriod = updateDirPeriod;
        }

        protected override void ResetVar()
        {
            base.ResetVar();
            remainUpdateDirTime = updateDirPeriod;
        }

        protected override void IntervalUpdate(GameTime time)
        {
            base.IntervalUpdate(time);

            remainUpdateDirTime -= (float)time.ElapsedGameTime.TotalSeconds;
            // Example: a 0.5 s period with 0.2 s frames re-aims on the third frame (0.3, 0.1,
            // -0.1), and the overshoot is dropped on refill.
            if (remainUpdateDirTime <= 0)
            {
                UpdateDirection(time);
                remainUpdateDirTime = updateDirPeriod;
            }

            // 회전 속도를 고려하여 회전
            Boss.GetEnemy(0).SetDirection(time, Boss.GetDirection(), AngularSpeed);

            // 정해진 속도로 0번째 이동
            Boss.GetEnemy(0).Move(time, Speed);

            // 장애물 검사 고려 없이 0번째 뒤로 붙으며 이동
            for (int i = 1; i < Boss.PartsCount; i++)
            {
                Boss.GetEnemy(i).UpdatePosition();
                Boss.GetEnemy(i).UpdateDirection();
            }
        }

        private void UpdateDirection(GameTime time)
        {
            Vector3 target = GetTargetPos();
            Enemy head = Boss.GetEnemy(0);

            Vector3 headPos = head.GetPos();
            float headRadius = head.GetRadius();

            // 목표한 방향
            Vector3 desiredDir = target - head.GetPos();
            desiredDir.Normalize();

            // When the path to the target is blocked, the current heading is kept if it is clear;
            // if it is also blocked, the heading becomes -desiredDir reflected about it.
            if (Boss.HasObstacle(headPos, desiredDir, headRadius))
            {
                if (Boss.HasObstacle(headPos, Boss.GetDirection(), headRadius))
                {
                    Boss.SetDirection(time, Vector3.Reflect(-desiredDir, Boss.GetDirection()), 0);
                }
            }
            else
            {
                Boss.SetDirection(time, desiredDir, 0);
            }
        }
    }
}
