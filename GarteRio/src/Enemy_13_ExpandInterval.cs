namespace GarteRio
{
    using ExEngine;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Lunge phase: the head dashes toward TargetPos, at most MaxDistance, and the contracted body
    /// stretches out behind it. It ends on arrival, or earlier through ShouldStop.
    /// </summary>
    internal class Enemy_13_ExpandInterval : Enemy_13_Interval
    {
        private float maxDistance;

        private Vector3 targetPos;

        private float travelled;

        public float MaxDistance
        {
            get { return maxDistance; }

            set { maxDistance = value; }
        }

        public Vector3 TargetPos
        {
            get { return targetPos; }

            set { targetPos = value; }
        }

        public Enemy_13_ExpandInterval(Enemy_13 boss, float speed, float angularSpeed, float maxDistance, Vector3 targetPos)
            : base(boss, float.PositiveInfinity, speed, angularSpeed)
        {
            this.maxDistance = maxDistance;
            this.targetPos = targetPos;
        }

        protected override void ResetVar()
        {
            base.ResetVar();
            travelled = 0;
        }

        protected override void IntervalUpdate(GameTime time)
        {
            base.IntervalUpdate(time);

            Enemy_13_Part head = Boss.GetEnemy(0);
            Vector3 toTarget = targetPos - head.GetPos();
            float step = Speed * Config.SPEED_SCALE * (float)time.ElapsedGameTime.TotalSeconds;

            // Arrived, or the lunge has covered its full reach.
            if (toTarget.Length() <= step || travelled >= maxDistance)
            {
                IntervalComplete();
                return;
            }

            head.SetDirection(time, toTarget, AngularSpeed);
            head.Move(time, Speed);
            travelled += step;

            for (int i = 1; i < Boss.PartsCount; i++)
            {
                Boss.GetEnemy(i).UpdatePosition();
                Boss.GetEnemy(i).UpdateDirection();
            }
        }
    }
}
