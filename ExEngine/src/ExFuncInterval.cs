/*
 * An interval whose Call invokes a parameterless Action; the Action property can replace the
 * callback between calls.
 */
using System;

namespace ExEngine
{
    public class ExFuncInterval : ExBaseFuncInterval
    {
        private Action m_Action;

        public Action Action { get { return m_Action; } set { m_Action = value; } }

        public ExFuncInterval(Action action)
        {
            m_Action = action;
        }

        public override void Call()
        {
            m_Action();
        }
    }
}
