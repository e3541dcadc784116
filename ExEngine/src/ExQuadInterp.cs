/*
 * Drives a value along a quadratic or cubic Bezier curve over a set number of seconds and feeds
 * each sampled value to a callback. While the status is Play, Update adds the frame's elapsed
 * seconds to the running time and clamps it to the total. It turns that time into a 0 to 1 ratio
 * for the subclass's DoAction, which evaluates the curve and invokes the action. When the total is
 * reached, the inherited loop flag chooses between Loop and Stop. Play and Loop reset the running
 * time to zero, and the cubic types add a fourth control point.
 */
using System;
using Microsoft.Xna.Framework;
using ExEngine.Helper;

namespace ExEngine
{
    public abstract class ExQuadInterp<T> : ExInterval
    {
        /// <summary>
        /// Receives each sampled curve value and is invoked directly by DoAction, so it must be set
        /// before playing.
        /// </summary>
        protected Action<T> m_Action;
        /// <summary>
        /// Total duration in seconds, because elapsed time is added from TotalSeconds.
        /// </summary>
        protected float m_Time;
        protected T m_ControlPoint0;
        protected T m_ControlPoint1;
        protected T m_ControlPoint2;
        /// <summary>
        /// Seconds played so far, kept between 0 and m_Time by the clamp in CheckStop.
        /// </summary>
        protected float m_Current;

        public float CurrentTime
        {
            get { return m_Current; }
        }

        public float Time
        {
            get { return m_Time; }
            set { m_Time = value; }
        }

        public T ControlPoint0
        {
            get { return m_ControlPoint0; }
            set { m_ControlPoint0 = value; }
        }

        public T ControlPoint1
        {
            get { return m_ControlPoint1; }
            set { m_ControlPoint1 = value; }
        }

        public T ControlPoint2
        {
            get { return m_ControlPoint2; }
            set { m_ControlPoint2 = value; }
        }

        public ExQuadInterp(Action<T> action, float time, T controlPoint0, T controlPoint1, T controlPoint2)
        {
            m_Action = action;
            m_Time = time;
            m_ControlPoint0 = controlPoint0;
            m_ControlPoint1 = controlPoint1;
            m_ControlPoint2 = controlPoint2;
            m_Current = 0.0f;
        }

        public override void Play()
        {
            base.Play();
            m_Current = 0.0f;
        }

        public override void Loop()
        {
            base.Loop();
            m_Current = 0.0f;
        }

        /// <summary>
        /// Example: m_Time 2, m_Current 1.5 and elapsed 0.7 give 2.2, which is clamped to 2, so t
        /// is 1 and the last control point is sent before the stop or loop.
        /// </summary>
        void CheckStop(float elapsed)
        {
            // Apply current ratio to action

            m_Current += elapsed;
            // Clamping makes the final sample land exactly on the end point and lets the equality
            // check below detect the end.
            if (m_Current >= m_Time)
            {
                m_Current = m_Time;
            }

            float t = 0.0f;
            // A duration of zero or less leaves t at 0, so the start point is sent and the end
            // test passes on the first update.
            if (m_Time > 0.0f)
            {
                t = m_Current / m_Time;
            }

            DoAction(t);

            // Stop when the time has passed
            if (m_Current == m_Time)
            {
                // Loop resets m_Current to 0, so any time past m_Time in this frame is dropped and
                // the next frame starts from the beginning.
                if (loop)
                {
                    Loop();
                }
                else
                {
                    Stop();
                }
            }
        }

        protected abstract void DoAction(float t);

        /// <summary>
        /// Stop and Pause return Continue without advancing, any other status except Play returns
        /// Done, and Play returns Continue even on the frame that ends the run.
        /// </summary>
        public override ExTask.ReturnType Update(GameTime time)
        {
            switch (status)
            {
            case Status.Play:
                CheckStop((float)time.ElapsedGameTime.TotalSeconds);
                break;

            case Status.Stop:
            case Status.Pause:
                return ExTask.ReturnType.Continue;

            default:
                return ExTask.ReturnType.Done;
            }

            return ExTask.ReturnType.Continue;
        }

        public abstract T FirstDerivative(float t);
    }

    public class ExQuadInterpSingle : ExQuadInterp<Single>
    {
        public ExQuadInterpSingle(Action<float> action, float time, float controlPoint0, float controlPoint1, float controlPoint2)
            : base(action, time, controlPoint0, controlPoint1, controlPoint2)
        {
        }

        protected override void DoAction(float t)
        {
            // Example: control points 0, 10 and 0 at t 0.5 give 0.25 * 0 + 0.5 * 10 + 0.25 * 0 =
            // 5.
            m_Action((1.0f - t) * (1.0f - t) * m_ControlPoint0 +
                          2.0f * t * (1.0f - t) * m_ControlPoint1 +
                                t * t * m_ControlPoint2);
        }

        public override float FirstDerivative(float t)
        {
            // The derivative is taken with respect to t, not seconds. Example: points 0, 10 and 0
            // at t 0 give 2 * (0 + 10 + 0) = 20, which is 2 * (P1 - P0).
            return 2.0f * ((t - 1.0f) * m_ControlPoint0 +
                    (1.0f - 2.0f * t) * m_ControlPoint1 + t * m_ControlPoint2);
        }
    }

    public class ExQuadInterpVector3 : ExQuadInterp<Vector3>
    {
        public ExQuadInterpVector3(Action<Vector3> action, float time, Vector3 controlPoint0, Vector3 controlPoint1, Vector3 controlPoint2)
            : base(action, time, controlPoint0, controlPoint1, controlPoint2)
        {
        }

        protected override void DoAction(float t)
        {
            // Uses the same quadratic weights as the float version, applied to each component.
            m_Action((1.0f - t) * (1.0f - t) * m_ControlPoint0 +
                          2.0f * t * (1.0f - t) * m_ControlPoint1 +
                                t * t * m_ControlPoint2);
        }

        public override Vector3 FirstDerivative(float t)
        {
            return 2.0f * ((t - 1.0f) * m_ControlPoint0 +
                    (1.0f - 2.0f * t) * m_ControlPoint1 + t * m_ControlPoint2);
        }
    }

    public class ExQuadInterpVector4 : ExQuadInterp<Vector4>
    {
        public ExQuadInterpVector4(Action<Vector4> action, float time, Vector4 controlPoint0, Vector4 controlPoint1, Vector4 controlPoint2)
            : base(action, time, controlPoint0, controlPoint1, controlPoint2)
        {
        }

        protected override void DoAction(float t)
        {
            m_Action((1.0f - t) * (1.0f - t) * m_ControlPoint0 +
                          2.0f * t * (1.0f - t) * m_ControlPoint1 +
                                t * t * m_ControlPoint2);
        }

        public override Vector4 FirstDerivative(float t)
        {
            return 2.0f * ((t - 1.0f) * m_ControlPoint0 +
                    (1.0f - 2.0f * t) * m_ControlPoint1 + t * m_ControlPoint2);
        }
    }

    /// <summary>
    /// Adds a fourth control point and keeps the timing, looping and Update behaviour of the
    /// quadratic base.
    /// </summary>
    public abstract class ExCubicInterp<T> : ExQuadInterp<T>
    {
        protected T m_ControlPoint3;

        public T ControlPoint3
        {
            get { return m_ControlPoint3; }
            set { m_ControlPoint3 = value; }
        }

        public ExCubicInterp(Action<T> action, float time, T controlPoint0, T controlPoint1, T controlPoint2, T controlPoint3)
            : base(action, time, controlPoint0, controlPoint1, controlPoint2)
        {
            m_ControlPoint3 = controlPoint3;
        }
    }

    public class ExCubicInterpSingle : ExCubicInterp<float>
    {
        public ExCubicInterpSingle(Action<float> action, float time, float controlPoint0, float controlPoint1, float controlPoint2, float controlPoint3)
            : base(action, time, controlPoint0, controlPoint1, controlPoint2, controlPoint3)
        {
        }

        protected override void DoAction(float t)
        {
            // Example: control points 0, 0, 10 and 10 at t 0.5 give 0.125 * 0 + 0.375 * 0 + 0.375
            // * 10 + 0.125 * 10 = 5.
            m_Action((1.0f - t) * (1.0f - t) * (1.0f - t) * m_ControlPoint0 +
                          3.0f * t * (1.0f - t) * (1.0f- t) * m_ControlPoint1 +
                                   3.0f * t * t * (1.0f - t) * m_ControlPoint2 +
                                                t * t * t * m_ControlPoint3);
        }

        public override float FirstDerivative(float t)
        {
            // At t 0 this reduces to 3 * (P1 - P0), and at t 1 it reduces to 3 * (P3 - P2).
            return -3.0f * (1.0f - t) * (1.0f - t) * m_ControlPoint0 +
                    (3.0f * (1.0f - t) * (1.0f - t) - 6.0f * t * (1.0f - t)) * m_ControlPoint1 +
                    (6.0f * t * (1.0f - t) - 3.0f * t * t) * m_ControlPoint2 +
                    3.0f * t * t * m_ControlPoint3;
        }
    }
}
