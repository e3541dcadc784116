/*
 * Renderer that draws only the render-list entries tagged WallEffect, passing null for the
 * remaining two DrawRenderList arguments.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine;
using ExEngine.SceneGraph;
using ExEngine.Graphics;

namespace GarteRio
{
	class BoundaryRenderer : TagRenderer
	{
		public BoundaryRenderer(ExIRenderableList renderList) : base (renderList) { }

		public override void Draw(GameTime gameTime)
		{
			DrawRenderList(gameTime, RenderTag.WallEffect, null, null);
		}
	}
}
