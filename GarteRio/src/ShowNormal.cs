using ExEngine;

namespace GarteRio
{
    /// <summary>
    /// A class which manages an Image appearing with animation.
    /// </summary>
    /// <remarks>
    /// This class opens a texture image with the animation of opening and closing. It can
    /// be useful when you want to show to your customers some sample images.
    /// </remarks>
    public class ShowNormal : ShowBase
    {
        #region Variables
        protected ExSequence enterInv;
        protected ExSequence leaveInv;
        #endregion Variables

        #region Methods
        public ShowNormal(TutorialTip tutorialTip, string textureName)
            : base(tutorialTip)
        {
            enterInv = new ExSequence(new ExFuncInterval<string>(InitOpenTip, textureName), openTipInv);
            // The final HideTip(true) runs only after the shrink completes.
            leaveInv = new ExSequence(new ExFuncInterval(InitCloseTip), closeTipInv, new ExFuncInterval<bool>(HideTip, true));
        }
        
        /// <summary>
        /// Changes the texture of its tip.
        /// </summary>
        /// <param name="textureName">The name of the Tip's texture you want to load</param>
        public void SetTexture(string textureName)
        {
            ((ExFuncInterval<string>)enterInv.Children[0]).Arg = textureName;
        }

        /// <summary>
        /// Entering animation.
        /// </summary>
        public override void Enter()
        {
            // Stops both sequences before playing so an open and a close never drive the scale at
            // once.
            enterInv.Stop();
            leaveInv.Stop();
            enterInv.Play();
        }

        public override void Update(Microsoft.Xna.Framework.GameTime time)
        {
        }

        /// <summary>
        /// Leaving animation.
        /// </summary>
        public override void Leave()
        {
            enterInv.Stop();
            leaveInv.Stop();
            leaveInv.Play();
        }
        #endregion Methods
    }
}
