using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;

namespace GarteRio
{
    /// <summary>
    /// An abstract class that declares some functions to manage a tutorial's animations.
    /// </summary>
    /// <remarks>
    /// Extend this class when you are making your own tutorial animation manager.
    /// </remarks>
    public abstract class ShowBase : ExFSM.IState
    {
        #region Variables
        /// <summary>
        /// Base tip animator: a three-step pop-open and a two-step shrink-close, both scaling the
        /// tip.
        /// </summary>
        protected TutorialTip tutorialTip;
        
        private Action<Vector3, Vector3, float> onScaleTip;
        protected ExSequence openTipInv;
        protected ExSequence closeTipInv;

        #endregion Variables

        #region Methods
        public abstract void Enter();

        public abstract void Update(GameTime time);

        public abstract void Leave();

        public ShowBase(TutorialTip tutorialTip)
        {
            this.tutorialTip = tutorialTip;                        
            // The delegate must exist before LoadInterval captures it into the intervals.
            LoadAction();
            LoadInterval();
        }
        
        /// <summary>
        /// Loads and initializes the opening and closing animation.
        /// </summary>
        private void LoadInterval()
        {
            // Open takes 0.15 s: grow past full size, dip below, then settle. The end points are
            // filled in by InitOpenTip.
            openTipInv = new ExSequence(new ExGenInterval<Vector3>(onScaleTip, 0.1f, Vector3.Zero, Vector3.Zero),
                                        new ExGenInterval<Vector3>(onScaleTip, 0.025f, Vector3.Zero, Vector3.Zero),
                                        new ExGenInterval<Vector3>(onScaleTip, 0.025f, Vector3.Zero, Vector3.Zero)
                );

            // Close takes 0.25 s: swell 10 percent, then shrink almost to zero. The end points are
            // filled in by InitCloseTip.
            closeTipInv = new ExSequence(new ExGenInterval<Vector3>(onScaleTip, 0.05f, Vector3.Zero, Vector3.Zero),
                                        new ExGenInterval<Vector3>(onScaleTip, 0.2f, Vector3.Zero, Vector3.Zero)
                );
        }
        
        /// <summary>
        /// Loads the delegate of OnScaleTip.
        /// </summary>
        private void LoadAction()
        {
            onScaleTip = OnScaleTip;
        }

        /// <summary>
        /// A method which is used for scaling animations.
        /// </summary>
        /// <remarks>
        /// This method smoothly scales a model. It will be useful when
        /// you make opening animation like Angry Bird.
        /// </remarks>
        protected void OnScaleTip(Vector3 start, Vector3 end, float t)
        {
            // Does nothing while the tip is unset, so an interval can tick safely before the tip
            // exists.
            if(tutorialTip.Tip != null)
                tutorialTip.Tip.SetLocalScale(Vector3.SmoothStep(start, end, t));
        }

        /// <summary>
        /// Initializes the opening(entering) animation.
        /// </summary>
        /// <param name="textureName">
        /// The name of the tip's texture in the tutorial texture atlas.
        /// </param>
        /// <remarks>
        /// For example, you have your tutorial images about how to operate your ship. 
        /// Maybe you have manly more than one tutorial images for teaching how to turn, 
        /// forward, shoot and so on. The value textureName shows which image you want to load.
        /// </remarks>
        protected void InitOpenTip(string textureName)
        {
            ExTextureAtlas textureAtlas = tutorialTip.TextureAtlas;            
            ExTextureAtlas.CoordData texCoord = textureAtlas.GetCoord(textureName);

            // X scale keeps the atlas region's aspect on a non-square viewport; for example, a 2:1
            // region on a 16:9 screen gives 0.5 × 2 / 1.78 ≈ 0.56 with InitScale 0.5.
            float ratioTip = ((float)ExSingleton<ExGraphics>.Instance.Viewport.Width / (float)ExSingleton<ExGraphics>.Instance.Viewport.Height);
            float scaleX = ((float)this.tutorialTip.InitScale.X * (float)textureAtlas.Texture.Width * (float)texCoord.DimUV.X) / ((float)textureAtlas.Texture.Height * (float)texCoord.DimUV.Y) / ratioTip;
            float scaleY = ((float)this.tutorialTip.InitScale.X);
            
            ExGenInterval<Vector3> ie0 = (ExGenInterval<Vector3>)openTipInv.Children[0];
            ExGenInterval<Vector3> ie1 = (ExGenInterval<Vector3>)openTipInv.Children[1];
            ExGenInterval<Vector3> ie2 = (ExGenInterval<Vector3>)openTipInv.Children[2];
            // Starts at 0.001 rather than zero to avoid a degenerate zero scale.
            Vector3 start = new Vector3(0.001f,0.001f,1);
            // Overshoot to 110 percent, then undershoot to 90 percent, for the bounce.
            Vector3 norm1 = new Vector3(1.1f * scaleX, 1.1f * scaleY, 1);
            Vector3 norm2 = new Vector3(0.9f * scaleX, 0.9f * scaleY, 1);
            Vector3 end = new Vector3(scaleX, scaleY, 1);

            ie0.Start = start;
            ie0.End = norm1;
            ie1.Start = norm1;
            ie1.End = norm2;
            ie2.Start = norm2;
            ie2.End = end;
            tutorialTip.Tip.Hide = false;
            tutorialTip.Tip.SetLocalScale(start);

            SetTexture(textureName);
        }

        private void SetTexture(string textureName)
        {
            tutorialTip.Tip.SelectTexture(textureName);
        }

        /// <summary>
        /// Initializes the closing(leaving) animation.
        /// </summary>
        protected void InitCloseTip()
        {
            // Starts from the current scale, so a close that interrupts the open shrinks from
            // wherever the tip stands.
            ExGenInterval<Vector3> ie0 = (ExGenInterval<Vector3>)closeTipInv.Children[0];
            ExGenInterval<Vector3> ie1 = (ExGenInterval<Vector3>)closeTipInv.Children[1];

            Vector3 scale = tutorialTip.Tip.GetLocalScale();
            Vector3 norm = new Vector3(1.1f * scale.X, 1.1f * scale.Y, scale.Z);
            Vector3 end = new Vector3(0.001f, 0.001f, scale.Z);
            ie0.Start = scale;
            ie0.End = norm;
            ie1.Start = norm;
            ie1.End = end;

            // Keeps the tip visible during the close; hiding is left to the sequence that follows.
            HideTip(false);
        }

        /// <summary>
        /// Hides or shows tutorial animations.
        /// </summary>
        protected void HideTip(bool hide)
        {
            tutorialTip.Tip.Hide = hide;
        }

        #endregion Methods
    }
}
