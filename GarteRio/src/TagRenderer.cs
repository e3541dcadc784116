/*
 * Draws tagged buckets of a shared render list. The scene graph calls Evaluate, which records the
 * camera and hands off to the subclass's Draw, which calls DrawRenderList once per tag.
 */
using System.Collections.Generic;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GarteRio
{
	abstract class TagRenderer : ExDefaultSgRenderer
	{
		public abstract void Draw(GameTime gameTime);

		public TagRenderer(ExIRenderableList renderList)
			: base(renderList)
		{
		}

		public override void Evaluate(GameTime gameTime, ExNode node)
		{
			// This is null when the evaluated node is not a camera.
			camera = node as ExCamera;

			Draw(gameTime);
		}

		protected void DrawRenderList(GameTime gameTime, RenderTag renderTag, string techniqueName, Texture2D secondTexture)
		{
			ExRenderNode renderNode = null;
			List<ExRenderNode> nodeList = renderList.GetRenderList((int)renderTag);
			EffectTechnique naturalTechnique = null;

			for (int i = 0; i < nodeList.Count; i++)
			{
				renderNode = nodeList[i];

				if (!string.IsNullOrEmpty(techniqueName))
				{
					// The technique is swapped for this node only and restored after Apply, so
					// later passes using the same effect still see its original technique.
					naturalTechnique = renderNode.Effect.CurrentTechnique;
					renderNode.Effect.CurrentTechnique = renderNode.Effect.Techniques[techniqueName];
				}

				if (secondTexture != null)
				{
					// An effect without a parameter of semantic DIFFUSEMAP1 is drawn without the
					// second texture.
					EffectParameter texture1Param = renderNode.Effect.Parameters.GetParameterBySemantic("DIFFUSEMAP1");
					if (texture1Param != null)
					{
						texture1Param.SetValue(secondTexture);
					}
				}

				ExSingleton<ExGraphics>.Instance.SetRenderState(renderNode);
				renderNode.Apply(gameTime, this);

				if (!string.IsNullOrEmpty(techniqueName))
				{
					renderNode.Effect.CurrentTechnique = naturalTechnique;
				}
			}
		}

	}
}
