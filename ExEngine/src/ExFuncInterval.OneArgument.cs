/*
 * An interval whose Call invokes a one-argument Action with the stored argument, which the Arg
 * property can replace between calls.
 */
using System;

namespace ExEngine
{
    public class ExFuncInterval<T> : ExBaseFuncInterval
    {
        private Action<T> m_Action;
        private T m_Arg;

        public T Arg { get { return m_Arg; } set { m_Arg = value; } }

        public ExFuncInterval(Action<T> action, T arg)
        {
            m_Action = action;
            m_Arg = arg;
        }

        public override void Call()
        {
            m_Action(m_Arg);
        }
    }
}
