/*
 * Draws the render list handed to the constructor under the DistortionMap tag, using the base
 * TagRenderer's DrawRenderList and leaving both of its other arguments null.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;

namespace GarteRio
{
    class DistortionRenderer : TagRenderer
    {
        public DistortionRenderer(ExIRenderableList renderList) : base(renderList) {}

        public override void Draw(GameTime gameTime)
        {
            DrawRenderList(gameTime, RenderTag.DistortionMap, null, null);
        }
    }
}
