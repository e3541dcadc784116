using ExEngine;
using ExEngine.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace GarteRio.Tests
{
    // The engine's render setup on the renderer stand-in: what the device reports back after
    // the engine sizes it.
    public class GraphicsTests
    {
        private static ExGame s_Game;

        // ExGame.Create builds the device, cameras, viewports and screen target once per run:
        // the engine's singletons last for the process.
        private static ExGraphics Graphics()
        {
            if (s_Game == null)
            {
                s_Game = new ExGame();
                s_Game.Create("GraphicsTests", 640, 480, false, false);
            }
            return ExGraphics.Instance;
        }

        [Fact]
        public void BackBufferResizeReachesPixelCameraAndScreenTarget()
        {
            ExGraphics graphics = Graphics();
            graphics.UpdateGraphicsBuffer(800, 600, false);
            graphics.UpdateViewport();

            Assert.Equal(800, graphics.Viewport.Width);
            Assert.Equal(Matrix.CreateOrthographicOffCenter(0, 800, 0, 600, -1, 1), graphics.RenderPxCamera.GetProjection());
            Assert.Equal(600, graphics.GetRenderTarget(ExGraphics.ScreenRenderTarget).Height);
        }

        [Fact]
        public void RenderTextureFollowsViewportSizeKeepingItsLevels()
        {
            Graphics();
            ExRenderTexture target = new ExRenderTexture("graphicsTestRT", 0, 64, 64, 0, SurfaceFormat.Color);
            RenderTarget2D first = target.RenderTarget;
            Viewport viewport = new Viewport();
            viewport.Width = 64;
            viewport.Height = 64;
            target.UpdateRenderTarget(ref viewport);
            Assert.Same(first, target.RenderTarget);

            // A zero side becomes 1; the full mip chain of the 64 px target (7 levels) is kept.
            viewport.Width = 0;
            viewport.Height = 16;
            target.UpdateRenderTarget(ref viewport);
            Assert.Equal(1, target.Width);
            Assert.Equal(16, target.Height);
            Assert.Equal(7, target.Texture.LevelCount);
            Assert.True(first.IsDisposed);
        }
    }
}
