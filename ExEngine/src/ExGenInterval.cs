/*
 * Drives a generic tween. While playing, each Update adds the frame time to a counter and calls
 * the supplied action with start, end and a progress fraction from 0 to 1. Once the duration is
 * reached the action gets exactly 1, and the interval then restarts if looping or stops. Stopped
 * and paused intervals still return Continue, so the task stays scheduled; any other status ends
 * it.
 */
using System;
using Microsoft.Xna.Framework;

namespace ExEngine
{
    public class ExGenInterval<T> : ExInterval
    {
        protected Action<T, T, float> m_Action;

        protected float m_Time;

        protected T m_Start;

        protected T m_End;

        protected float m_Current;

        public float Time { get { return m_Time; } set { m_Time = value; } }

        public T Start { get { return m_Start; } set { m_Start = value; } }

        public T End { get { return m_End; } set { m_End = value; } }

        public ExGenInterval(Action<T, T, float> action, float time, T start, T end)
        {
            m_Action = action;
            m_Time = time;
            m_Start = start;
            m_End = end;
            m_Current = 0f;
        }

        public override void Play()
        {
            base.Play();
            m_Current = 0f;
        }

        public override void Loop()
        {
            base.Loop();
            m_Current = 0f;
        }

        private void CheckStop(float elapsed)
        {
            m_Current += elapsed;
            if (m_Current >= m_Time)
            {
                // Clamping makes the last call pass progress 1 and lets the exact equality test
                // below succeed; leftover time is dropped, not carried into the next loop.
                m_Current = m_Time;
            }

            float progress = 0f;
            // With a zero duration the action is called once with progress 0 and the interval
            // finishes at once.
            if (m_Time > 0f)
            {
                // For example, 0.5 s accumulated over a 2 s duration gives progress 0.25.
                progress = m_Current / m_Time;
            }

            m_Action(m_Start, m_End, progress);

            if (m_Current == m_Time)
            {
                if (loop)
                {
                    Loop();
                    return;
                }

                Stop();
            }
        }

        public override ExTask.ReturnType Update(GameTime time)
        {
            switch (status)
            {
                case ExInterval.Status.Play:
                    CheckStop((float)time.ElapsedGameTime.TotalSeconds);
                    return ExTask.ReturnType.Continue;
                case ExInterval.Status.Stop:
                case ExInterval.Status.Pause:
                    return ExTask.ReturnType.Continue;
                default:
                    return ExTask.ReturnType.Done;
            }
        }
    }
}
