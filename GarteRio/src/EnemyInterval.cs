using Microsoft.Xna.Framework;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;

namespace GarteRio {
    /// <summary>
    /// 敌人Interval基类
    /// </summary>
    abstract class EnemyInterval<T> : ExInterval where T : Enemy {

        /// <summary>
        /// 敌人引用
        /// </summary>
        private T enemy;

        /// <summary>
        /// the duration of this interval.the enemy's state will be restored after duration out
        /// </summary>
        private float duration;

        /// <summary>
        /// the remainning duration for this interval.
        /// </summary>
        private float remainingDuration;

        public T Enemy {
            get { return enemy; }
            set { enemy = value; }
        }

        public float Duration {
            get { return duration; }
            set { duration = value; }
        }

        /// <summary>
        /// Duration may be float.PositiveInfinity, meaning the interval never times out by itself.
        /// </summary>
        public EnemyInterval(T enemy, float duration) {
            this.enemy = enemy;
            this.duration = duration;
        }

        public override void Stop() {
            base.Stop();
            ResetVar();
        }

        public override void Play() {
            base.Play();
            ResetVar();
        }

        public override void Loop() {
            base.Loop();
            ResetVar();
        }

        /// <summary>
        /// Every Play, Loop and Stop restarts the countdown from the full duration.
        /// </summary>
        protected virtual void ResetVar() {
            remainingDuration = duration;
        }

        /// <summary>
        /// A looping interval restarts and a one-shot interval stops when it ends.
        /// </summary>
        protected void IntervalComplete() {
            if (loop) {
                Loop();
            } else {
                Stop();
            }
        }

        protected virtual void IntervalUpdate(GameTime time) {
            // Infinite duration is skipped so it never counts down.
            if (!float.IsPositiveInfinity(remainingDuration)) {
                remainingDuration -= (float)time.ElapsedGameTime.TotalSeconds;
                if (remainingDuration <= 0f) {
                    IntervalComplete();
                }
            }
        }

        /// <summary>
        /// Only Play advances time; Pause and Stop keep the task alive, and any other status
        /// tells the owner to drop it.
        /// </summary>
        public override ExTask.ReturnType Update(GameTime time) {
            switch (status) {
                case Status.Play:
                    IntervalUpdate(time);
                    return ExTask.ReturnType.Continue;
                case Status.Pause:
                case Status.Stop:
                    return ExTask.ReturnType.Continue;
                default:
                    return ExTask.ReturnType.Done;
            }
        }
    }
}
