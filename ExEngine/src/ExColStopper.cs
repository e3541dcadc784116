/*
 * Collision handler that calls MovePrevPos on the colliding solid with the hit interval, sets the
 * interval to 1, then translates the driver node locally by the negated solid velocity.
 */
using ExEngine.SceneGraph;

namespace ExEngine
{
    public class ExColStopper : ExColHandler
    {
        protected SceneGraph.ExNode driver;

        internal override SceneGraph.ExNode Driver
        {
            get { return driver; }
        }

        public ExColStopper(SceneGraph.ExNode driver)
        {
            this.driver = driver;
        }

        public override void Call(ref ExColInfo info)
        {
            info.FromSolid.MovePrevPos(info.Interval);
            info.Interval = 1.0f;
            driver.AddLocalTranslate(-info.FromSolid.GetVelocity());
        }
    }
}
