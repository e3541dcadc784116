/*
 * An interval whose Call invokes a two-argument Action with the stored arguments. The Arg1 and
 * Arg2 properties can replace them before the next Call.
 */
using System;

namespace ExEngine
{
    public class ExFuncInterval<T1, T2> : ExBaseFuncInterval
    {
        private Action<T1, T2> m_Action;
        private T1 m_Arg1;
        private T2 m_Arg2;

        public T1 Arg1 { get { return m_Arg1; } set { m_Arg1 = value; } }
        public T2 Arg2 { get { return m_Arg2; } set { m_Arg2 = value; } }

        public ExFuncInterval(Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            m_Action = action;
            m_Arg1 = arg1;
            m_Arg2 = arg2;
        }

        public override void Call()
        {
            m_Action(m_Arg1, m_Arg2);
        }
    }
}
