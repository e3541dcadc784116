/*
 * Base for intervals that pick one of two child intervals. On Play or Loop it stops both children
 * and lets the subclass's CheckCondition start one of them. While it is playing, each Update waits
 * until both children have stopped, then either loops, which runs the choice again, or stops.
 */
using Microsoft.Xna.Framework;

namespace ExEngine
{
    public abstract class ExBaseConditionalInterval : ExInterval
    {
        protected ExInterval trueInterval;
        protected ExInterval falseInterval;

        public ExBaseConditionalInterval(ExInterval trueInterval, ExInterval falseInterval)
        {
            this.trueInterval = trueInterval;
            this.falseInterval = falseInterval;
        }

        protected abstract void CheckCondition();

        public override void Stop()
        {
            base.Stop();
            trueInterval.Stop();
            falseInterval.Stop();
        }

        public override void Play()
        {
            // Both children are stopped before the choice, so a branch still running from an
            // earlier play cannot overlap the newly chosen one.
            base.Play();
            trueInterval.Stop();
            falseInterval.Stop();
            CheckCondition();
        }

        public override void Loop()
        {
            base.Loop();
            trueInterval.Stop();
            falseInterval.Stop();
            CheckCondition();
        }

        private void CheckStop(double elapsed)
        {
            if (trueInterval.GetStatus() == Status.Stop && falseInterval.GetStatus() == Status.Stop)
            {
                if (loop)
                    Loop();
                else
                    Stop();
            }
        }

        /// <summary>
        /// Returns Done only for a status other than Play, Stop or Pause, so a stopped conditional
        /// keeps its task registered.
        /// </summary>
        public override ExTask.ReturnType Update(GameTime time)
        {
            switch (status)
            {
                case Status.Play:
                    CheckStop(time.ElapsedGameTime.TotalSeconds);
                    return ExTask.ReturnType.Continue;
                case Status.Stop:
                case Status.Pause:
                    return ExTask.ReturnType.Continue;
                default:
                    return ExTask.ReturnType.Done;
            }
        }
    }
}
