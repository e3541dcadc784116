/*
 * Each Update while the status is Play runs the subclass's Call once, then calls Loop or Stop
 * depending on the loop flag, and returns Continue. Stop and Pause also return Continue without
 * calling anything, and any other status returns Done.
 */
using Microsoft.Xna.Framework;

namespace ExEngine
{
    public abstract class ExBaseFuncInterval : ExInterval
    {
        public override ExTask.ReturnType Update(GameTime time)
        {
            switch (status)
            {
                case ExInterval.Status.Play:
                    Call();

                    if (loop)
                    {
                        Loop();
                    }
                    else
                    {
                        Stop();
                    }

                    return ExTask.ReturnType.Continue;

                case ExInterval.Status.Stop:
                case ExInterval.Status.Pause:
                    return ExTask.ReturnType.Continue;

                default:
                    return ExTask.ReturnType.Done;
            }
        }

        public abstract void Call();
    }
}
