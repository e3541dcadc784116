/*
 * Concrete ExLerp subclasses, each of which overrides DoAction to turn a blend weight t into a
 * value of its type. With t at 0 the value is start, and with t at 1 it is end. Each subclass
 * passes the result to the stored action.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine
{
    public class ExLerpInt : ExLerp<int>
    {
        public ExLerpInt(Action<int> action, float time, int start, int end)
            : base(action, time, start, end)
        {
        }

        protected override void DoAction(float t)
        {
            // The cast truncates toward zero; for example, start 0, end 10 and t 0.55 give 5.5,
            // which becomes 5.
            m_Action((int)(m_Start * (1 - t) + m_End * t));
        }

    }

    public class ExLerpSingle : ExLerp<float>
    {
        public ExLerpSingle(Action<float> action, float time, float start, float end)
            : base(action, time, start, end)
        {
        }

        protected override void DoAction(float t)
        {
            m_Action(m_Start * (1 - t) + m_End * t);
        }
    }

    public class ExLerpVector4 : ExLerp<Vector4>
    {
        public ExLerpVector4(Action<Vector4> action, float time, Vector4 start, Vector4 end)
            : base(action, time, start, end)
        {
        }

        protected override void DoAction(float t)
        {
            m_Action(m_Start * (1 - t) + m_End * t);
        }
    }

    public class ExLerpColor : ExLerp<Color>
    {
        public ExLerpColor(Action<Color> action, float time, Color start, Color end)
            : base(action, time, start, end)
        {
        }

        protected override void DoAction(float t)
        {
            // Blending is done per channel in float Vector4 space and then converted back, rather
            // than on the packed byte channels.
            m_Action(new Color(m_Start.ToVector4() * (1 - t) + m_End.ToVector4() * t));
        }

    }

    public class ExSlerpQuat : ExLerp<Quaternion>
    {
        public ExSlerpQuat(Action<Quaternion> action, float time, Quaternion start, Quaternion end)
            : base(action, time, start, end)
        {
        }

        protected override void DoAction(float t)
        {
            // Slerp moves along the arc between the rotations at constant angular speed, which a
            // component-wise lerp does not do.
            m_Action(Quaternion.Slerp(m_Start, m_End, t));
        }
    }

    public class ExAccelLerpVector3 : ExLerp<Vector3>
    {
        private Vector3 m_Accel;
        public Vector3 Accel
        {
            set { m_Accel = value; }
            get { return m_Accel; }
        }

        public ExAccelLerpVector3(Action<Vector3> action, float time, Vector3 accel, Vector3 start, Vector3 end)
            : base(action, time, start, end)
        {
            m_Accel = accel;
        }

        protected override void DoAction(float t)
        {
            // The accel term bends the path but vanishes at both ends. In one dimension with start
            // 0, end 10, accel 4 and t 0.5, this gives (0 − 1) × 0.5 + 5 = 4.5 instead of 5.
            m_Action((m_Start - m_Accel * (0.5f * t)) * (1 - t) + m_End * t);
        }
    }
}
