using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;
using ExEngine.Helper;
namespace ExEngine
{
    /// <remarks>
    /// Head to head with the wedge . 
    /// The bag will slide through the wedge with deviation and not block . 
    /// </remarks>
    public class ExColSlide : ExColHandler
    {
        private ExNode driver;
        internal override ExNode Driver
        {
            get
            {
                return driver;
            }
        }

        public ExColSlide(ExNode driver)
        {
            this.driver = driver;
        }

        public override void Call(ref ExColInfo info)
        {
            Vector3 moved;

            // On the last allowed iteration, the driver is only pulled back by the velocity, with
            // no slide.
            if (info.FromSolid.Iteration == ExTraverser.MaxIterations - 1)
            {
                moved = driver.GetLocalTranslate() - info.FromSolid.GetVelocity();
            }
            else
            {
                info.FromSolid.MovePrevPos(info.Interval);
                Vector3 v = info.FromSolid.GetVelocity();
                Vector3 leftV = v;

                // Slide through process : 
                // in this method I modified the length of velocity vector 
                // but I'm not sure that if this method is 100% correct , 
                // maybe making sliding direction be parallel to the attacked 
                // surface is better or some better method exist . 
                if (!ExMathHelper.IsZero(info.Normal))
                    leftV -= Vector3.Dot(v, info.Normal) * info.Normal / info.Normal.LengthSquared();
               
                // use deviation move buddy to fit into line of sliding . 
                moved = driver.GetLocalTranslate() - info.FromSolid.GetVelocity() + leftV;
            }

            ExMathHelper.Round(ref moved, ExTraverser.RoundingDigit);

            driver.SetLocalTranslate(moved);
        }
    }
}
