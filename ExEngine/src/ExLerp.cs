/*
 * A timed interval that adds elapsed game seconds while playing and turns them into a fraction t
 * of the duration, clamped at 1. It passes t to DoAction, where subclasses turn it into a value
 * for the stored action. On reaching the end it loops or stops according to the base loop flag,
 * and both Play and Loop reset the clock to zero.
 */
using System;

using Microsoft.Xna.Framework;

namespace ExEngine
{
    public class ExLerp<T> : ExInterval
    {
        protected Action<T> m_Action;
        protected float m_Time;
        protected T m_Start;
        protected T m_End;
        protected float m_Current;

        public float Time
        {
            get { return this.m_Time; }
            set { this.m_Time = value; }
        }

        public T Start
        {
            get { return this.m_Start; }
            set { this.m_Start = value; }
        }

        public T End
        {
            get { return this.m_End; }
            set { this.m_End = value; }
        }

        public ExLerp(Action<T> action, float time, T start, T end)
            : base()
        {
            this.m_Action = action;
            this.m_Time = time;
            this.m_Start = start;
            this.m_End = end;
            this.m_Current = 0;
        }

        //
        // ExTaskBase Methods
        //
        public override void Play()
        {
            base.Play();
            this.m_Current = 0;
        }

        public override void Loop()
        {
            base.Loop();
            this.m_Current = 0;
        }

        private void CheckStop(float elapsed)
        {
            this.m_Current += elapsed;
            // Clamping makes the last step use exactly t = 1 and lets the equality test below
            // hold.
            if (this.m_Current >= this.m_Time)
                this.m_Current = this.m_Time;

            float t = 0.0f;
            // For example, with Time 2 and 0.5 seconds per update, t runs 0.25, 0.5, 0.75, 1, and
            // then the interval loops or stops. A Time of 0 gives a single DoAction(0) and
            // finishes at once.
            if (this.m_Time > 0.0f)
                t = this.m_Current / this.m_Time;

            this.DoAction(t);

            if (this.m_Current == this.m_Time)
            {
                if (this.loop)
                {
                    this.Loop();
                }
                else
                {
                    this.Stop();
                }
            }
        }

        protected virtual void DoAction(float t)
        { }

        /// <summary>
        /// Paused and stopped intervals return Continue so the task stays scheduled. Any other
        /// status reports Done.
        /// </summary>
        public override ExTask.ReturnType Update(GameTime time)
        {
            switch (this.status)
            {
                case Status.Play:
                    this.CheckStop((float)time.ElapsedGameTime.TotalSeconds);
                    return ExTask.ReturnType.Continue;
                case Status.Stop:
                case Status.Pause:
                    return ExTask.ReturnType.Continue;
            }

            return ExTask.ReturnType.Done;
        }
        //
        // ~ExTaskBase Methods
        //
    }
}
