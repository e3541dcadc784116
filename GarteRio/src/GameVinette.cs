/*
 * Singleton vignette overlay. Init loads the texture and shader into a translucent card with depth
 * testing off on the PreRender2d layer and leaves it hidden; Hide toggles it afterwards. Init must
 * run before Hide, since Hide dereferences the node.
 */
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework.Graphics;

namespace GarteRio
{
	class GameVinette : ExSingleton<GameVinette>
	{
		ExTextureCardNode vinetteNode;
		public GameVinette() { }

		public void Init()
		{
			Texture2D texture = ExSingleton<ExContent>.Instance.Load<Texture2D>(@"Images\UI\MainMenu\vinette");

			vinetteNode = new ExTextureCardNode(texture);
			vinetteNode.SetAlphaBlending(ExAlphaBlendingMode.Translucent);
			vinetteNode.SetRenderState(ExRenderState.DepthBufferEnable, false);
			vinetteNode.SetRenderState(ExRenderState.None, false);
			vinetteNode.Effect = ExSingleton<ExContent>.Instance.LoadEffect(@"Shaders\Vinette", false);
			vinetteNode.Texture = texture;

			ExSingleton<NextGenUtil>.Instance.PreRender2d.AttachChild(vinetteNode);
			
			Hide(true);
		}

		public void Hide(bool hide)
		{
			vinetteNode.Hide = hide;
		}
	}
}
