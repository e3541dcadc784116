/*
 * Draws the background pass in two steps. It first draws every node tagged Background with its
 * effect's own technique. It then draws every node tagged Wall with the "RenderWall" technique,
 * passing the boundary render target's texture as a second map.
 */
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GarteRio
{
	class BackgroundRenderer : TagRenderer
	{
		ExTextureCardNode backgroundCard;
		ExRenderTarget boundaryRT;

		public BackgroundRenderer(ExIRenderableList renderList,  ExRenderTarget boundaryRT)
			: base(renderList)
		{
			this.boundaryRT = boundaryRT;

			float z = ExSingleton<ExContent>.Instance.Load<CameraContent>("Config\\Camera").TRANSLATE.Z;
			Vector3[] frustrumPoints;
			ExSingleton<Camera>.Instance.Cam.GetPlaneExtremes(z, out frustrumPoints, 1.0f);
			// The target's aspect ratio scales only the X extents of the card; a 1280x720 target
			// gives about 1.78.
			float ratio = (float)boundaryRT.Width / (float)boundaryRT.Height;
			backgroundCard = new ExTextureCardNode(null, new Vector2(frustrumPoints[0].X * ratio, frustrumPoints[0].Y), new Vector2(frustrumPoints[2].X * ratio, frustrumPoints[2].Y), 0.0f);
			
			backgroundCard.SetRenderState(ExRenderState.DepthBufferEnable, false);
			backgroundCard.SetRenderState(ExRenderState.AlphaBlendEnable, false);
		}

		public override void Draw(GameTime gameTime)
		{
			DrawRenderList(gameTime, RenderTag.Background, null, null);
			DrawRenderList(gameTime, RenderTag.Wall, "RenderWall",  boundaryRT.Texture);
		}
	}
}
