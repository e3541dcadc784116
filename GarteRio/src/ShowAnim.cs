using ExEngine;
using ExEngine.SceneGraph;

namespace GarteRio
{
    /// <summary>
    /// A class which manages an Image appearing with animation.
    /// </summary>
    /// <remarks>
    /// This class opens a texture image with the animation of opening and closing. It can
    /// be useful when you want to show to your customers some sample images.
    /// </remarks>
    public class ShowAnim : ShowNormal
    {
        #region Variables
            private TextureAtlasInterval animInv;        

        #endregion Variables

        #region Methods
        public ShowAnim(TutorialTip tutorialTip, float frameTime, string[] images)
            : base(tutorialTip, images[0])
        {
            animInv = new TextureAtlasInterval(tutorialTip.Tip, frameTime, images);
            // The frames start cycling once the tip has opened.
            enterInv.Add(new ExFuncInterval(animInv.Loop));
        }

        /// <summary>
        /// Changes the textures of its tip.
        /// </summary>
        /// <param name="textures">TextureAtlasInterval class reads the texture images as string array</param>
        public void SetTextureImages(string[] textures)
        {
            ((ExFuncInterval<string>)enterInv.Children[0]).Arg = textures[0];
            animInv.SetAnimImages(textures);       
        }

        /// <summary>
        /// Leaving animation.
        /// </summary>
        public override void Leave()
        {
            // The image animation stops before the close plays so it does not keep swapping frames
            // during the shrink.
            animInv.Stop();
            base.Leave();
        }

        #endregion Methods
    }
}
