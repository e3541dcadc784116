/*
 * An interval whose Call invokes a four-argument Action with the four stored arguments. The
 * properties can replace those arguments between calls, and each Call uses whatever values are
 * current at that moment.
 */
using System;

namespace ExEngine
{
    public class ExFuncInterval<T1, T2, T3, T4> : ExBaseFuncInterval
    {
        private Action<T1, T2, T3, T4> m_Action;
        private T1 m_Arg1;
        private T2 m_Arg2;
        private T3 m_Arg3;
        private T4 m_Arg4;
        
        public T1 Arg1 { get { return m_Arg1; } set { m_Arg1 = value; } }
        public T2 Arg2 { get { return m_Arg2; } set { m_Arg2 = value; } }
        public T3 Arg3 { get { return m_Arg3; } set { m_Arg3 = value; } }
        public T4 Arg4 { get { return m_Arg4; } set { m_Arg4 = value; } }

        public ExFuncInterval(Action<T1, T2, T3, T4> action, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            m_Action = action;
            m_Arg1 = arg1;
            m_Arg2 = arg2;
            m_Arg3 = arg3;
            m_Arg4 = arg4;
        }

        public override void Call()
        {
            // A null action throws NullReferenceException when the interval fires.
            m_Action(m_Arg1, m_Arg2, m_Arg3, m_Arg4);
        }
    }
}
