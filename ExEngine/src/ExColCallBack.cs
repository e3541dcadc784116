/*
 * Forwards the collision straight to a callback, first setting Interval to 1 so the callback
 * always sees that value.
 */
using Microsoft.Xna.Framework;
using ExEngine.SceneGraph;

namespace ExEngine
{
    public class ExColCallBack : ExColHandler
    {
        private ExRefAction<ExColInfo> action;

        public ExColCallBack(ExRefAction<ExColInfo> action)
        {
            this.action = action;
        }

        public override void Call(ref ExColInfo info)
        {
            info.Interval = 1.0f;
            this.action.Invoke(ref info);
        }
    }
}
