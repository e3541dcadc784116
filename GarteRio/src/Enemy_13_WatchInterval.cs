namespace GarteRio
{
    using ExEngine;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Watch phase before a lunge: for Time seconds the head turns toward the ship and creeps on,
    /// with the body trailing.
    /// </summary>
    internal class Enemy_13_WatchInterval : Enemy_13_Interval
    {
        /// <summary>
        /// The watch length; like Duration it takes effect from the next start.
        /// </summary>
        public float Time
        {
            get { return Duration; }

            set { Duration = value; }
        }

        public Enemy_13_WatchInterval(Enemy_13 boss, float time, float speed, float angularSpeed)
            : base(boss, time, speed, angularSpeed)
        {
        }

        protected override void IntervalUpdate(GameTime time)
        {
            base.IntervalUpdate(time);

            Enemy_13_Part head = Boss.GetEnemy(0);
            head.SetDirection(time, Boss.GetShipPos() - head.GetPos(), AngularSpeed);
            head.Move(time, Speed);

            for (int i = 1; i < Boss.PartsCount; i++)
            {
                Boss.GetEnemy(i).UpdatePosition();
                Boss.GetEnemy(i).UpdateDirection();
            }
        }
    }
}
