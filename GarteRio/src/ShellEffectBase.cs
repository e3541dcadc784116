/*
 * A single textured quad drawn with the RotateSpriteColorDodge shader, additive blending and no
 * depth test. It shows the atlas region chosen by the key passed in. It starts hidden; Start shows
 * it and End hides it, and isEnd mirrors that state. SetRenderTag moves the node to a different
 * render tag.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using ExEngine;

namespace GarteRio
{
	public class ShellEffectBase : ExUserPrimitiveNode<VertexPositionTexture>
	{

		private string m_texKey;

		/// <summary>
		/// Static, so every instance reassigns this one shared field in Initialize.
		/// </summary>
		private static Texture2D m_shellTexture;
		private ExTextureAtlas atlas;
		public bool isEnd;

		public ShellEffectBase(string textureKey)
			: base("ShellNode", PrimitiveType.TriangleList, ExSingleton<ExContent>.Instance.LoadEffect(@"Shaders\RotateSpriteColorDodge", false))
		{
			m_texKey = textureKey;
			SetRenderState(ExRenderState.AlphaTestEnable, true);
			SetAlphaBlending(ExAlphaBlendingMode.AdditiveBlending, true);
			SetRenderState(ExRenderState.DepthBufferEnable, false);
			SetAlphaBlending(ExAlphaBlendingMode.AdditiveBlending, true);		
			Hide = true;
		
			Initialize();

			End();		
		}

		private void Initialize()
		{
			// Four corners of a square from -1 to 1 with UVs from 0 to 1; startUV and dimensionUV
			// let the shader map these UVs into the atlas region.
			CreateBuffer(VertexPositionTexture.VertexElements, 4);
			//position data
			this[0] = new VertexPositionTexture(new Vector3(-1, -1, 0), Vector2.Zero);
			this[1] = new VertexPositionTexture(new Vector3(1, -1, 0), new Vector2(1, 0));
			this[2] = new VertexPositionTexture(new Vector3(1, 1, 0), new Vector2(1, 1));
			this[3] = new VertexPositionTexture(new Vector3(-1, 1, 0), new Vector2(0, 1));

			atlas = ExSingleton<ExContent>.Instance.Load<ExTextureAtlas>(@"Images\ParticleImages\bigTextureAtlas");
			m_shellTexture = ExSingleton<ExContent>.Instance.Load<Texture2D>(@"Images\ParticleImages\bigTexture");
			// The region comes from the key given to the constructor, so each instance can show a
			// different part of the same texture.
			Effect.Parameters["startUV"].SetValue(atlas.GetCoord(m_texKey).StartUV);
			Effect.Parameters["dimensionUV"].SetValue(atlas.GetCoord(m_texKey).DimUV);
			Effect.Parameters.GetParameterBySemantic("DIFFUSEMAP0").SetValue(m_shellTexture);
		}

		ExTask.ReturnType UpdateData(GameTime gameTime) 
		{ 
			return ExTask.ReturnType.Continue; 
		}

		public void End()
		{
			Hide = true;
			isEnd = true;
		}

		public void Start()
		{
			Hide = false;
			isEnd = false;
		}

		public void FadeOut()
		{

		}

		public void SetRenderTag(RenderTag tag)
		{
			// Clears the node's existing tags before adding the new one, so earlier tags are not
			// kept.
			ExSingleton<NextGenUtil>.Instance.ResetTagNode(this);
			ExSingleton<NextGenUtil>.Instance.TagNode(this, tag);
		}
	}
}
