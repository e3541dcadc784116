/*
 * Concrete conditional intervals whose choice comes from a caller-supplied delegate taking zero to
 * three arguments. Each variant stores the delegate and its arguments. The base class runs
 * CheckCondition on every Play and Loop; it calls the delegate and plays the true interval on
 * true, otherwise the false one. The arguments are stored fields exposed as properties, so
 * changing Arg0, Arg1 or Arg2 between plays changes the input to the next decision.
 */
using Microsoft.Xna.Framework;

namespace ExEngine
{
    public class ExConditionalInterval : ExBaseConditionalInterval
    {
        public delegate bool Condition();

        private Condition condition;

        public ExConditionalInterval( ExInterval trueInterval,
                                      ExInterval falseInterval,
                                      Condition condition )
            : base( trueInterval, falseInterval )
        {
            this.condition = condition;
        }

        protected override void CheckCondition()
        {
            // Evaluated at play time rather than at construction, so each Loop can pick a
            // different branch.
            if ( condition() )
            {
                trueInterval.Play();
            }
            else
            {
                falseInterval.Play();
            }
        }
    }

    /// <summary>
    /// Holds one argument for the condition; the delegate receives the value stored at the moment
    /// of Play or Loop.
    /// </summary>
    public class ExConditionalInterval<T> : ExBaseConditionalInterval
    {
        public delegate bool Condition(T arg0);

        private Condition condition;
        private T arg0;

        /// <summary>
        /// Setting this while the interval is playing has no effect until the next Play or Loop
        /// checks the condition again.
        /// </summary>
        public T Arg0
        {
            get { return arg0; }
            set { arg0 = value; }
        }

        public ExConditionalInterval( ExInterval trueInterval,
                                      ExInterval falseInterval,
                                      Condition condition,
                                      T arg0 )
            : base(trueInterval, falseInterval)
        {
            this.condition = condition;
            this.arg0 = arg0;
        }

        protected override void CheckCondition()
        {
            // Exactly one child is started here; the base class has already stopped both.
            if ( condition( arg0 ) )
            {
                trueInterval.Play();
            }
            else
            {
                falseInterval.Play();
            }
        }
    }

    public class ExConditionalInterval<T1, T2> : ExBaseConditionalInterval
    {
        /// <summary>
        /// Nested in the generic class, so each closed type has its own Condition delegate type,
        /// and the method must take the two arguments in this order.
        /// </summary>
        public delegate bool Condition(T1 arg0, T2 arg1);

        private Condition condition;
        private T1 arg0;
        private T2 arg1;

        public T1 Arg0
        {
            get { return arg0; }
            set { arg0 = value; }
        }
        public T2 Arg1
        {
            get { return arg1; }
            set { arg1 = value; }
        }

        public ExConditionalInterval( ExInterval trueInterval,
                                      ExInterval falseInterval,
                                      Condition condition,
                                      T1 arg0, T2 arg1 )
            : base( trueInterval, falseInterval )
        {
            this.condition = condition;
            this.arg0 = arg0;
            this.arg1 = arg1;
        }

        protected override void CheckCondition()
        {
            // Arguments are passed in stored order: Arg0, then Arg1.
            if ( condition( arg0, arg1 ) )
            {
                trueInterval.Play();
            }
            else
            {
                falseInterval.Play();
            }
        }
    }

    public class ExConditionalInterval<T1, T2, T3> : ExBaseConditionalInterval
    {
        /// <summary>
        /// Same pattern, extended to three stored arguments.
        /// </summary>
        public delegate bool Condition(T1 arg0, T2 arg1, T3 arg2);

        private Condition condition;
        private T1 arg0;
        private T2 arg1;
        private T3 arg2;

        public T1 Arg0
        {
            get { return arg0; }
            set { arg0 = value; }
        }
        public T2 Arg1
        {
            get { return arg1; }
            set { arg1 = value; }
        }
        public T3 Arg2
        {
            get { return arg2; }
            set { arg2 = value; }
        }

        public ExConditionalInterval( ExInterval trueInterval,
                                      ExInterval falseInterval,
                                      Condition condition,
                                      T1 arg0, T2 arg1, T3 arg2 )
            : base( trueInterval, falseInterval)
        {
            this.condition  = condition;
            this.arg0       = arg0;
            this.arg1       = arg1;
            this.arg2       = arg2;
        }

        protected override void CheckCondition()
        {
            if ( condition( arg0, arg1, arg2 ) )
            {
                trueInterval.Play();
            }
            else
            {
                falseInterval.Play();
            }
        }
    }
}
