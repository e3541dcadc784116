using Microsoft.Xna.Framework;
using ExEngine.SceneGraph;

namespace ExEngine.UI
{
    /// <summary>
    /// Settings every UI control is built with: the theme, the pivot of control elements and the
    /// direction of the X and Y axes (Positive: X to the right, Y upward, as the pixel camera has
    /// them).
    /// </summary>
    public class ExUI : ExSingleton<ExUI>
    {
        private ExUITheme theme;

        /// <summary>
        /// The default theme is built on first use from the embedded "uicontrols" sheet and the
        /// default font.
        /// </summary>
        public ExUITheme Theme
        {
            get
            {
                if (theme == null)
                {
                    theme = new ExUITheme("Default", ExSingleton<ExContent>.Instance.LoadEmbeddedTexture2D("uicontrols"), ExSpriteFont.DefaultFont);
                }
                return theme;
            }
        }

        public ExPivotHint ElementPivotHint
        {
            get { return ExPivotHint.BottomLeft; }
        }

        public ExAxisOrientation LeftToRight
        {
            get { return ExAxisOrientation.Positive; }
        }

        public ExAxisOrientation BottomToTop
        {
            get { return ExAxisOrientation.Positive; }
        }

        /// <summary>
        /// Called every frame by ExGame. Dialogs take their mouse events through their own
        /// OnMouse* calls and none is registered here, so there is no per-frame work.
        /// </summary>
        public void Update(GameTime gameTime)
        {
        }
    }
}
