/*
 * Draws only the render-list items tagged RenderTag.Glow, through the base DrawRenderList with the
 * name "Glow" and null.
 */
using Microsoft.Xna.Framework;
using ExEngine;

namespace GarteRio
{
    class GlowPartRenderer : TagRenderer
    {
        public GlowPartRenderer(ExIRenderableList renderList) : base(renderList)
        {
        }

        public override void Draw(GameTime gameTime)
        {
            DrawRenderList(gameTime, RenderTag.Glow, "Glow", null);
        }
    }
}
