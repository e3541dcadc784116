/*
 * A concrete render target backed by a single RenderTarget2D. The surface is either passed in or
 * created on the shared graphics device with the given size, mip level count, format and optional
 * multisampling or usage. Width, Height and Texture read straight from that surface.
 * UpdateRenderTarget rebuilds it to match a viewport whose size differs, keeping every other
 * setting, and disposes the old one.
 */
using ExEngine;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine.Graphics
{
    public class ExRenderTexture : ExRenderTarget
    {
  
        #region Field Region
        /// <summary>
        /// Width, Height and Texture all read from this field.
        /// </summary>
        private RenderTarget2D renderTarget;
        #endregion
        #region Property Region
        public override int Width
        {
            get
            {
                return renderTarget.Width;
            }
        }

        public override int Height
        {
            get
            {
                return renderTarget.Height;
            }
        }

        public override RenderTarget2D RenderTarget
        {
            get { return renderTarget; }
            set { renderTarget = value; }
        }

        public override Texture2D Texture
        {
            get { return renderTarget.GetTexture(); }
        }
        #endregion

        #region Constructor Region
        public ExRenderTexture(string name, int priority, RenderTarget2D renderTarget)
            : base(name, priority)
        {
            this.renderTarget = renderTarget;
        }
        
        public ExRenderTexture(string name, int priority, int width, int height,
          int numberLevels, SurfaceFormat format)
            : base(name, priority)
        {
            renderTarget = new RenderTarget2D(ExGraphics.Instance.GraphicsDevice, width, height, numberLevels, format);
        }

        public ExRenderTexture(string name, int priority, int width, int height,
          int numberLevels, SurfaceFormat format, RenderTargetUsage usage)
            : base(name, priority)
        {
            renderTarget = new RenderTarget2D(ExGraphics.Instance.GraphicsDevice, width, height, numberLevels, format, usage);
        }

        public ExRenderTexture(string name, int priority, int width, int height,
          int numberLevels, SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
            : base(name, priority)
        {
            renderTarget = new RenderTarget2D(ExGraphics.Instance.GraphicsDevice, width, height, numberLevels, format, multiSampleType, multiSampleQuality);
        }

        public ExRenderTexture(string name, int priority, int width, int height,
          int numberLevels, SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality, RenderTargetUsage usage)
            : base(name, priority)
        {
            renderTarget = new RenderTarget2D(ExGraphics.Instance.GraphicsDevice, width, height, numberLevels, format, multiSampleType,multiSampleQuality, usage);
        }
        #endregion

        #region Method Region
        public override void SetRenderTarget()
        {
            // Binds the surface to slot 0 through the engine's graphics wrapper.
            ExGraphics.Instance.SetRenderTarget(0, renderTarget);
        }
        
        public override void UpdateRenderTarget(ref Viewport viewport)
        {
          // Returns early when the size already matches, so calling this every frame reallocates
          // only on a real resize.
          if (Width == viewport.Width && Height == viewport.Height)
          {
            return;
          }

          int w = viewport.Width;
          int h = viewport.Height;

          // Zero or negative viewport sizes are clamped to 1, so a 0×0 viewport yields a 1×1
          // surface and the new size is always positive.
          if (w <= 0) { w = 1; }
          if (h <= 0) { h = 1; }

          // The previous surface is released, so callers read RenderTarget again after a resize.
          RenderTarget2D previous = renderTarget;
          // The replacement copies the device, mip level count, format, multisampling and usage
          // from the old surface, so only width and height change. Because those values are read
          // from the old surface here, disposing it has to wait until this call returns.
          renderTarget = new RenderTarget2D(
            renderTarget.GraphicsDevice,
            w,
            h,
            renderTarget.GetTexture().LevelCount,
            renderTarget.Format,
            renderTarget.MultiSampleType,
            renderTarget.MultiSampleQuality,
            renderTarget.RenderTargetUsage);
          previous.Dispose();
        }
        #endregion
    }
}
