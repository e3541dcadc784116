/*
 * Bounces its driver node on collision: it reflects the colliding solid's motion about the contact
 * normal, moves the driver by the difference, then passes the collision to a callback.
 */
using System;
using Microsoft.Xna.Framework;
using ExEngine.SceneGraph;
using ExEngine.Helper;

namespace ExEngine
{
    public class ExColBounce : ExColHandler
    {
        private ExNode driver;
        internal override ExNode Driver
        {
            get { return this.driver; }
        }

        private ExRefAction<ExColInfo> action;

        public ExColBounce(ExNode driver, ExRefAction<ExColInfo> action)
        {
            this.driver = driver;
            this.action = action;
        }

        public override void Reset()
        {  }

        public override void Call(ref ExColInfo info)
        {
            Vector3 velBegin = info.FromSolid.GetVelocity();
            float lengthBegin = velBegin.Length();
            // The speed is kept apart from the direction; this guard and the one after Reflect
            // skip the division and Normalize when the solid is still, so velNext stays zero.
            if (lengthBegin > 0f) velBegin /= lengthBegin;

            info.FromSolid.MovePrevPos(info.Interval);

            Vector3 velNext = Vector3.Reflect(velBegin, info.Normal);
            if (lengthBegin > 0f) velNext.Normalize();

            // Example: velocity (3,0,-4), normal (0,0,1): direction (0.6,0,-0.8) reflects to
            // (0.6,0,0.8), times 5 gives (3,0,4).
            Vector3 driverNextPos = this.driver.GetLocalTranslate() - info.FromSolid.GetVelocity() + velNext * lengthBegin;
            ExMathHelper.Round(ref driverNextPos, ExTraverser.RoundingDigit);

            this.driver.SetLocalTranslate(driverNextPos);

            this.action.Invoke(ref info);
        }
    }
}
