/*
 * Renders a string as one textured quad per character, taking each glyph's UVs and width from an
 * ExSpriteFont. The constructor sets render states, loads the text effect and caches its
 * parameters, picks a technique and letter spacing from the hint, then builds the quads. With
 * mayChange false, the vertices go once into a write-only vertex buffer and the CPU array is
 * dropped. With mayChange true, the array is kept, rebuilt by SetText and drawn from memory. Draw
 * issues one two-triangle fan per character.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine.Graphics;

namespace ExEngine.SceneGraph {
	public class ExTextNode : ExRenderNode {
		#region Attributes
		// Text 
		bool mayChange = false;
		/// <summary>
		/// Number of characters last built; Draw draws textLength quads, quad i starting at vertex
		/// i*4.
		/// </summary>
		int textLength;

		// Spacing.
		float spacing;

		// Text width.
		float textWidth;

		// Hint
		ExTextHint hint = ExTextHint.Text3D;
		ExPivotHint pivotHint = ExPivotHint.Center;

		// Sprite Font
		ExSpriteFont spriteFont;

		// Vertex array
		ExVector<VertexPositionTexture> vertices;

		// Vertex buffer
		VertexBuffer vertexBuffer;

		// Vertex declaration
		static VertexDeclaration vertexDeclaration;
		#endregion

		#region Constructors and the Finalizer
		public ExTextNode(string text)
			: this(ExSpriteFont.DefaultFont, text) {
		}
		public ExTextNode(ExSpriteFont spriteFont, string text)
			: this(spriteFont, text, false) {
		}
		public ExTextNode(ExSpriteFont spriteFont, string text, bool mayChange)
			: this(spriteFont, text, mayChange, ExTextHint.Text3D, ExPivotHint.Center) {
		}
		public ExTextNode(
			ExSpriteFont spriteFont,
			string text,
			bool mayChange,
			ExTextHint hint,
			ExPivotHint pivotHint) : this("ExTextObject", spriteFont, text, mayChange, hint, pivotHint) {
		}
		public ExTextNode(
			string name,
			ExSpriteFont spriteFont,
			string text,
			bool mayChange,
			ExTextHint hint,
			ExPivotHint pivotHint) : this(name, spriteFont, text, mayChange, hint, pivotHint, false, false) {
		}
		/// <summary>
		/// Scratch corners reused for each character while building, in the order bottom-left,
		/// top-left, top-right, bottom-right.
		/// </summary>
		Vector3[] position = new Vector3[4];
		Vector2[] texcoord = new Vector2[4];
		/// <summary>
		/// text must not be null, since its length sizes the vertex array. PrepareData runs before
		/// BuildText because BuildText reads the spacing it sets.
		/// </summary>
		public ExTextNode(
		string name,
		ExSpriteFont spriteFont,
		string text,
		bool mayChange,
		ExTextHint hint,
		ExPivotHint pivotHint,
		bool invertX,
		bool invertY)
			: base(name) {
			this.spriteFont = spriteFont;
			this.mayChange = mayChange;
			this.hint = hint;
			this.pivotHint = pivotHint;

			// Prepare data
			PrepareData();

			// Use a ModelMeshPart-like structure.
			vertices = new ExVector<VertexPositionTexture>(text.Length * 4);

			// Build vertex data.
			BuildText(text, invertX, invertY);

			if (!mayChange) {
				// Release my vertex array
				vertices = null;
			}
		}
		#endregion

		#region Members
		#region Properties
		/// <summary>
		/// Changing Spacing does not move existing quads or update TextWidth; it takes effect at
		/// the next SetText.
		/// </summary>
		public float Spacing {
			get {
				return spacing;
			}
			set {
				spacing = value;
			}
		}
		/// <summary>
		/// Width from the last build, in the units chosen by the hint, including the gaps between
		/// characters.
		/// </summary>
		public float TextWidth {
			get {
				return textWidth;
			}
		}
		/// <summary>
		/// Unscaled font height, whereas the built quads use a height scaled for Text3D and Text2D.
		/// </summary>
		public float TextHeight {
			get {
				return spriteFont.FontHeight;
			}
		}
		/// <summary>
		/// Setting the effect re-caches the three parameters that ColorTint, ColorScale and
		/// WorldViewProjection read and write, so those properties need an effect set first.
		/// </summary>
		public override Effect Effect {
			get {
				return base.Effect;
			}
			set {
				base.Effect = value;
				effectParamColorTint = Effect.Parameters.GetParameterBySemantic("COLORTINT");
				effectParamColorScale = Effect.Parameters.GetParameterBySemantic("COLORSCALE");
				effectParamWorldViewProjection = Effect.Parameters.GetParameterBySemantic("WORLDVIEWPROJECTION");
			}
		}
		public Vector4 ColorTint {
			get {
				return effectParamColorTint.GetValueVector4();
			}
			set {
				effectParamColorTint.SetValue(value);
			}
		}
		public Vector4 ColorScale {
			get {
				return effectParamColorScale.GetValueVector4();
			}
			set {
				effectParamColorScale.SetValue(value);
			}
		}
		public Matrix WorldViewProjection {
			get {
				return effectParamWorldViewProjection.GetValueMatrix();
			}
			set {
				effectParamWorldViewProjection.SetValue(value);
			}
		}
		#endregion

		#region Specific methods
		/// <summary>
		/// Rebuilding needs the kept vertex array, so SetText works only on nodes created with
		/// mayChange true; otherwise vertices is null.
		/// </summary>
		public void SetText(StringBuilder stringBuilder) {
			SetText(stringBuilder, false, false);
		}
		public void SetText(StringBuilder stringBuilder, bool invertX, bool invertY) {
			// Build vertex data.
			BuildText(stringBuilder, invertX, invertY);
		}
		public void SetText(String text) {
			SetText(text, false, false);
		}
		public void SetText(String text, bool invertX, bool invertY) {
			// Build vertex data.
			BuildText(text, invertX, invertY);
		}
		#endregion

		#region Utility methods
		/// <summary>
		/// Spacing example: Text2D on an 800 pixel wide viewport gives 4/800 = 0.005, which is 2
		/// pixels at the 2/800 per-pixel scale BuildText uses, matching the 2.0 of TextPx.
		/// </summary>
		private void PrepareData() {
			// Set render states.
			SetRenderStates();

			// Set an effect.
			SetEffect();

			// The first node creates one static declaration, and all later nodes share it.
			if (vertexDeclaration == null) {
				vertexDeclaration = new VertexDeclaration(ExSingleton<ExGraphics>.Instance.GraphicsDevice, VertexPositionTexture.VertexElements);
			}

			switch (hint) {
				case ExTextHint.Text3D:
					spacing = 2.0f / (float)spriteFont.Texture.Width;
					Effect.CurrentTechnique = Effect.Techniques["Text3D"];
					break;
				case ExTextHint.Text2D:
					int semiWidth = ExSingleton<ExGraphics>.Instance.Viewport.Width;
					spacing = 4.0f / (float)semiWidth;
					Effect.CurrentTechnique = Effect.Techniques["Text2D"];
					break;
				case ExTextHint.TextPx:
					spacing = 2.0f;
					Effect.CurrentTechnique = Effect.Techniques["TextPx"];
					break;
			}
		}
		// Render states and an effect.
		private void SetRenderStates() {
			// Set render states.
			SetRenderState(ExRenderState.DepthBufferWriteEnable, false);
			// Depth writes are off, so these translucent quads leave the depth buffer unchanged.
			SetAlphaBlending(ExAlphaBlendingMode.Translucent, true);
		}
		/// <summary>
		/// Assigning Effect runs the overridden setter, which caches the parameters used just
		/// below. The defaults are zero tint, unit scale and an identity transform.
		/// </summary>
		private void SetEffect() {
			// Load an effect.
			this.Effect = ExSingleton<ExContent>.Instance.LoadEmbeddedEffect("ExTextNode", true);

			// Setup the text image.
			this.Effect.Parameters.GetParameterBySemantic("DIFFUSEMAP0").SetValue(this.spriteFont.Texture);

			// Setup effect variables.
			this.effectParamColorTint.SetValue(Vector4.Zero);
			this.effectParamColorScale.SetValue(Vector4.One);
			this.effectParamWorldViewProjection.SetValue(Matrix.Identity);
		}
		// Text vertex data.
		private void BuildText(String text, bool invertX, bool invertY) {
			// Clear the containers
			vertices.Clear();

			// Length of the given text.
			textLength = text.Length;

			// Height and per-pixel width scale depend on the hint. Example for Text2D on 800x600
			// with a 16 pixel font: h = 16*2/600 ≈ 0.053, and a 10 pixel glyph is 10*2/800 = 0.025
			// wide. TextPx keeps font pixels for both.
			Viewport viewport = ExSingleton<ExGraphics>.Instance.Viewport;
			float aspect = (float)viewport.Width / (float)viewport.Height;

			float h = this.spriteFont.FontHeight;

			switch (this.hint) {
				case ExTextHint.Text3D:
					h /= (float)this.spriteFont.Texture.Height;
					break;
				case ExTextHint.Text2D:
					h *= 2.0f / (float)viewport.Height;
					break;
			}

			float spaceW = 1.0f;
			switch (this.hint) {
				case ExTextHint.Text3D:
					// Text3D scales glyph width by the viewport aspect over the texture width,
					// while height uses the texture height alone.
					spaceW = aspect / (float)this.spriteFont.Texture.Width;
					break;
				case ExTextHint.Text2D:
					spaceW = 2.0f / (float)viewport.Width;
					break;
				case ExTextHint.TextPx:
					spaceW = 1.0f;
					break;
				default:
					break;
			}

			// Calculate text width.
			textWidth = 0.0f;
			// The width sums every glyph width plus one spacing between each adjacent pair.
			// Example in TextPx with spacing 2: glyphs 10 and 8 wide give 10 + 2 + 8 = 20.
			for (int i = 0; i < text.Length; ++i) {
				ExFontUV fontUV = this.spriteFont.GetFontUV(text[i]);
				textWidth += fontUV.Width * spaceW;

				if (i < text.Length - 1) {
					textWidth += this.spacing;
				}
			}

			// Build mesh
			float x = 0.0f;
			float y = 0.0f;
			// Shifts the start so the chosen pivot of the text block lands at (0,0); for any
			// unlisted pivot, the block's bottom-left corner sits there. Example: Center with
			// width 20 and height 16 starts at x = -10, y = -8.
			switch (this.pivotHint) {
				case ExPivotHint.BottomRight:
					x = -textWidth;
					break;
				case ExPivotHint.Center:
					x = -textWidth / 2.0f;
					y = -h / 2.0f;
					break;
				case ExPivotHint.TopLeft:
					y = -h;
					break;
				case ExPivotHint.TopRight:
					x = -textWidth;
					y = -h;
					break;
				case ExPivotHint.Left:
					y = -h / 2.0f;
					break;
				case ExPivotHint.Right:
					x = -textWidth;
					y = -h / 2.0f;
					break;
				default:
					break;
			}

			// semiX is twice the block's horizontal middle, so semiX - X mirrors X across that
			// middle. Example: x = -10 and width 20 give semiX = 0, and a glyph spanning -10 to 0
			// moves to 0 to 10.
			float semiX = x + x + textWidth;

			for (int i = 0; i < text.Length; ++i) {
				ExFontUV fontUV = this.spriteFont.GetFontUV(text[i]);
				float w = fontUV.Width * spaceW;

				this.position[0] = new Vector3(x, y, 0.0f);
				this.position[1] = new Vector3(x, y + h, 0.0f);
				this.position[2] = new Vector3(x + w, y + h, 0.0f);
				this.position[3] = new Vector3(x + w, y, 0.0f);

				// UV1 maps to the bottom-left corner and UV2 to the top-right; the other two
				// corners mix their coordinates.
				this.texcoord[0] = fontUV.UV1;
				this.texcoord[1] = new Vector2(fontUV.UV1.X, fontUV.UV2.Y);
				this.texcoord[2] = fontUV.UV2;
				this.texcoord[3] = new Vector2(fontUV.UV2.X, fontUV.UV1.Y);

				if (invertX) {
					position[0].X = semiX - position[0].X;
					position[1].X = semiX - position[1].X;
					position[2].X = semiX - position[2].X;
					position[3].X = semiX - position[3].X;
				}
				// Swaps V between the two left corners and between the two right corners, flipping
				// each glyph vertically without moving its quad.
				if (invertY) {
					float backup = texcoord[0].Y;
					texcoord[0].Y = texcoord[1].Y;
					texcoord[1].Y = backup;

					backup = texcoord[2].Y;
					texcoord[2].Y = texcoord[3].Y;
					texcoord[3].Y = backup;
				}

				// Update the character's vertex data.
				for (int k = 0; k < 4; ++k) {
					// Corners are added in fan order, so a TriangleFan over these 4 vertices
					// yields triangles 0-1-2 and 0-2-3.
					vertices.Add(new VertexPositionTexture(position[k], texcoord[k]));
				}

				x += w + this.spacing;
			}

			// For static text the vertices are uploaded once into a write-only buffer and the CPU
			// array is released; after this the node cannot be rebuilt.
			if (!this.mayChange) {
				vertexBuffer = new VertexBuffer(
					ExSingleton<ExGraphics>.Instance.GraphicsDevice,
					VertexPositionTexture.SizeInBytes * vertices.Count,
					BufferUsage.WriteOnly);
				vertexBuffer.SetData(vertices.Elements);
				vertices = null;
			}
		}

		/// <summary>
		/// Same steps as the string overload, with characters read from the StringBuilder.
		/// </summary>
		private void BuildText(StringBuilder stringBuilder, bool invertX, bool invertY) {
			// Clear the containers
			vertices.Clear();

			// Length of the given text.
			textLength = stringBuilder.Length;

			Viewport viewport = ExSingleton<ExGraphics>.Instance.Viewport;
			float aspect = (float)viewport.Width / (float)viewport.Height;

			float h = this.spriteFont.FontHeight;

			switch (this.hint) {
				case ExTextHint.Text3D:
					h /= (float)this.spriteFont.Texture.Height;
					break;
				case ExTextHint.Text2D:
					h *= 2.0f / (float)viewport.Height;
					break;
			}

			float spaceW = 1.0f;
			switch (this.hint) {
				case ExTextHint.Text3D:
					spaceW = aspect / (float)this.spriteFont.Texture.Width;
					break;
				case ExTextHint.Text2D:
					spaceW = 2.0f / (float)viewport.Width;
					break;
				case ExTextHint.TextPx:
					spaceW = 1.0f;
					break;
				default:
					break;
			}

			// Calculate text width.
			textWidth = 0.0f;
			for (int i = 0; i < stringBuilder.Length; ++i) {
				ExFontUV fontUV = this.spriteFont.GetFontUV(stringBuilder[i]);
				textWidth += fontUV.Width * spaceW;

				if (i < stringBuilder.Length - 1) {
					textWidth += this.spacing;
				}
			}

			// Build mesh
			float x = 0.0f;
			float y = 0.0f;
			switch (this.pivotHint) {
				case ExPivotHint.BottomRight:
					x = -textWidth;
					break;
				case ExPivotHint.Center:
					x = -textWidth / 2.0f;
					y = -h / 2.0f;
					break;
				case ExPivotHint.TopLeft:
					y = -h;
					break;
				case ExPivotHint.TopRight:
					x = -textWidth;
					y = -h;
					break;
				case ExPivotHint.Left:
					y = -h / 2.0f;
					break;
				case ExPivotHint.Right:
					x = -textWidth;
					y = -h / 2.0f;
					break;
				default:
					break;
			}

			float semiX = x + x + textWidth;

			for (int i = 0; i < stringBuilder.Length; ++i) {
				ExFontUV fontUV = this.spriteFont.GetFontUV(stringBuilder[i]);
				float w = fontUV.Width * spaceW;

				this.position[0] = new Vector3(x, y, 0.0f);
				this.position[1] = new Vector3(x, y + h, 0.0f);
				this.position[2] = new Vector3(x + w, y + h, 0.0f);
				this.position[3] = new Vector3(x + w, y, 0.0f);

				this.texcoord[0] = fontUV.UV1;
				this.texcoord[1] = new Vector2(fontUV.UV1.X, fontUV.UV2.Y);
				this.texcoord[2] = fontUV.UV2;
				this.texcoord[3] = new Vector2(fontUV.UV2.X, fontUV.UV1.Y);

				if (invertX) {
					position[0].X = semiX - position[0].X;
					position[1].X = semiX - position[1].X;
					position[2].X = semiX - position[2].X;
					position[3].X = semiX - position[3].X;
				}
				if (invertY) {
					float backup = texcoord[0].Y;
					texcoord[0].Y = texcoord[1].Y;
					texcoord[1].Y = backup;

					backup = texcoord[2].Y;
					texcoord[2].Y = texcoord[3].Y;
					texcoord[3].Y = backup;
				}

				// Update the character's vertex data.
				for (int k = 0; k < 4; ++k) {
					vertices.Add(new VertexPositionTexture(position[k], texcoord[k]));
				}

				x += w + this.spacing;
			}

			// As in the string overload, static text is moved into a vertex buffer here.
			if (!this.mayChange) {
				vertexBuffer = new VertexBuffer(
					ExSingleton<ExGraphics>.Instance.GraphicsDevice,
					VertexPositionTexture.SizeInBytes * vertices.Count,
					BufferUsage.WriteOnly);
				vertexBuffer.SetData(vertices.Elements);
				vertices = null;
			}
		}
		#endregion

		#region ExRenderNode members
		/// <summary>
		/// Passes the node to the functor as an ExTextNode.
		/// </summary>
		public override void Apply(GameTime gameTime, ExSceneGraphFunctor func) {
			func.Apply(gameTime, this);
		}
		// Effect specific member.
		EffectParameter effectParamColorTint;
		/// <summary>
		/// These parameters are found by semantic, so the effect must declare the COLORTINT,
		/// COLORSCALE and WORLDVIEWPROJECTION semantics.
		/// </summary>
		EffectParameter effectParamColorScale;
		EffectParameter effectParamWorldViewProjection;

		/// <summary>
		/// Each character is a separate 4-vertex fan starting at vertex i*4 and drawn as 2
		/// triangles, so there is one draw call per character.
		/// </summary>
		public override void Draw(GameTime gameTime) {
			GraphicsDevice graphicsDevice = ExSingleton<ExGraphics>.Instance.GraphicsDevice;

			graphicsDevice.VertexDeclaration = vertexDeclaration;

			// Draw a text.
			if (!mayChange) {
				graphicsDevice.Vertices[0].SetSource(vertexBuffer, 0, VertexPositionTexture.SizeInBytes);

				for (int i = 0; i < textLength; ++i) {
					graphicsDevice.DrawPrimitives(
						PrimitiveType.TriangleFan,
						i * 4,
						2);
				}
			} else {
				// Changeable text draws straight from the kept vertex array on every call.
				for (int i = 0; i < textLength; ++i) {
					graphicsDevice.DrawUserPrimitives(
						PrimitiveType.TriangleFan,
						vertices.Elements,
						i * 4,
						2);
				}
			}
		}
		#endregion
		#endregion
	}
}
