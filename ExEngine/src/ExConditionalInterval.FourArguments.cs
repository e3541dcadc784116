namespace ExEngine
{
    public class ExConditionalInterval<T1, T2, T3, T4> : ExBaseConditionalInterval
    {
        /// <summary>
        /// The condition is evaluated with the four stored arguments at the moment the interval
        /// checks it, not when it is constructed.
        /// </summary>
        public delegate bool Condition(T1 arg0, T2 arg1, T3 arg2, T4 arg3);

        #region Fields
        /// <summary>
        /// Must be non-null; CheckCondition invokes it without a null check.
        /// </summary>
        private Condition condition;
        private T1 arg0;
        private T2 arg1;
        private T3 arg2;
        private T4 arg3;
        #endregion

        #region Properties
        /// <summary>
        /// Arguments can be changed after construction; the next condition check uses whatever
        /// values are stored then.
        /// </summary>
        public T1 Arg0
        {
            get { return this.arg0; }
            set { this.arg0 = value; }
        }

        public T2 Arg1
        {
            get { return this.arg1; }
            set { this.arg1 = value; }
        }

        public T3 Arg2
        {
            get { return this.arg2; }
            set { this.arg2 = value; }
        }

        public T4 Arg3
        {
            get { return this.arg3; }
            set { this.arg3 = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// A conditional interval where the true and false interval will be played
        /// according to the results of a boolean method that are given four paramaters
        /// </summary>
        /// <param name="trueInterval">The interval to play if the conditional returns true</param>
        /// <param name="falseInterval"> The interval to play if the conditional returns false</param>
        /// <param name="condition"> The boolean method to test which interval to play</param>
        /// <param name="arg0"> A varible to pass as a paramater to the conditional</param>
        /// <param name="arg1"> A varible to pass as a paramater to the conditional</param>
        /// <param name="arg2"> A varible to pass as a paramater to the conditional</param>
        /// <param name="arg3"> A varible to pass as a paramater to the conditional</param>
        public ExConditionalInterval(ExInterval trueInterval,
                                        ExInterval falseInterval, Condition condition,
                                        T1 arg0, T2 arg1,
                                        T3 arg2, T4 arg3)
            : base(trueInterval, falseInterval)
        {
            this.condition = condition;
            this.arg0 = arg0;
            this.arg1 = arg1;
            this.arg2 = arg2;
            this.arg3 = arg3;
        }
        #endregion

        /// <summary>
        /// Exactly one branch is played per check; the base class decides when this runs.
        /// </summary>
        protected override void CheckCondition()
        {
            // Both trueInterval and falseInterval must be non-null, since whichever branch is
            // chosen is played directly.
            if (this.condition.Invoke(this.arg0, this.arg1, this.arg2, this.arg3))
                this.trueInterval.Play();
            else
                this.falseInterval.Play();
        }
    }
}
