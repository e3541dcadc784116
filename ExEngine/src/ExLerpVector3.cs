/*
 * Linear Vector3 interpolation. For example, t = 0.25 from (0,0,0) to (4,0,0) passes (1,0,0) to
 * the action.
 */
using System;

using Microsoft.Xna.Framework;

namespace ExEngine
{
    public class ExLerpVector3 : ExLerp<Vector3>
    {
        public ExLerpVector3(Action<Vector3> action, float time, Vector3 start, Vector3 end)
            : base(action, time, start, end)
        { }

        protected override void DoAction(float t)
        {
            this.m_Action.Invoke((this.m_Start * (1.0f - t)) + (this.m_End * t));
        }
    }
}
