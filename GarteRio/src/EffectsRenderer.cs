/*
 * Draws only the nodes the traversal filed under RenderTag.Effects, with no extra arguments.
 */
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using ExEngine.Helper;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace GarteRio
{
    class EffectsRenderer : TagRenderer
    {
        #region Initialization Code
        public EffectsRenderer(ExIRenderableList renderList) : base(renderList) { }
        #endregion

        public override void Draw(GameTime gameTime)
        {
            DrawRenderList(gameTime, RenderTag.Effects, null, null);
        }
    }
}
