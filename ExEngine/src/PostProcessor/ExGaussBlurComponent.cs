using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using ExEngine.Graphics;

namespace ExEngine.PostProcessor
{
  /// <summary>
  /// Perform a Gausaan Blur
  /// </summary>
  public class ExGaussBlurComponent : ExPostProcessComponent
  {
  #region Constant and Static Fields
  
    /// <summary>
    /// With 11 taps there is one centre tap plus SampleCount &gt;&gt; 1 = 5 pairs.
    /// </summary>
    const int SampleCount = 11; // Must be a odd number
  
  #endregion
  #region Field Region
    
    Vector4[] sampleOffsetsHoriz;
    Vector4[] sampleOffsetsVert;
    float[] sampleWeightsHoriz;
    float[] sampleWeightsVert;
    float blurAmount;
  
  #endregion
  #region Property Region
  
  #endregion
  #region Constructor Region
    /// <summary>
    /// Gauss Blur
    /// </summary>
    /// <param name="name">Name of this component.</param>
    /// <param name="blurAmount">The Blur Amount.</param>
    public ExGaussBlurComponent(string name, float blurAmount)
      : base(name)
    {
      this.blurAmount = blurAmount;

      Effect = ExContent.Instance.LoadEmbeddedEffect("PpGaussianBlur", true);

      sampleOffsetsHoriz = new Vector4[SampleCount];
      sampleOffsetsVert = new Vector4[SampleCount];
      sampleWeightsHoriz = new float[SampleCount];
      sampleWeightsVert = new float[SampleCount];

      int width, height;
      Viewport viewport = ExGraphics.Instance.Viewport;

      // Determine the texel size in texture UV space.
      width = viewport.Width;
      height = ExGraphics.Instance.Viewport.Height;

      // Calculate the blur parameters.
      SetBlurEffectParameters(1.0f / (float)width, 0, ref sampleOffsetsHoriz, ref sampleWeightsHoriz);
      // The texel size is fixed from the viewport at construction; for example, 800 wide gives
      // 0.00125. Resizing the viewport later does not change these offsets.
      SetBlurEffectParameters(0, 1.0f / (float)height, ref sampleOffsetsVert, ref sampleWeightsVert);
    }

  #endregion
  #region Method Region
    /// <summary>
    /// A separable blur: a horizontal pass into an intermediate target, then a vertical pass from
    /// it into OutputTexture. That costs 2 × 11 taps instead of 121.
    /// </summary>
    public override void Draw(GameTime gameTime)
    {
      RenderTarget2D renderTarget;
      // Create child rendertarget.
      renderTarget = OutputToTexture(InputTexture.Width, InputTexture.Height, InputTexture.Format);

      // Apply filter horizontally.
      Effect.Parameters["SampleOffsets"].SetValue(sampleOffsetsHoriz);
      Effect.Parameters["SampleWeights"].SetValue(sampleWeightsHoriz);
      DrawFullscreenQuadUseRT(InputTexture, renderTarget, Effect, Color.White);

      // Create child rendertarget.
      OutputTexture = OutputToTexture(InputTexture.Width, InputTexture.Height, InputTexture.Format);

      // Apply filter vertically.
      Effect.Parameters["SampleOffsets"].SetValue(sampleOffsetsVert);
      Effect.Parameters["SampleWeights"].SetValue(sampleWeightsVert);
      DrawFullscreenQuad(renderTarget.GetTexture(), OutputTexture, Effect, Color.White);
    }

    private float ComputeGaussian(float n)
    {
      // The leading constant cancels out when the weights are normalized. blurAmount must be
      // nonzero, or the result is not a number.
      return (float)(1.0 / Math.Sqrt(2 * Math.PI * blurAmount) *
                     Math.Exp(-(n * n) / (2 * blurAmount * blurAmount)));
    }

    /// <summary>
    /// Computes sample weightings and texture coordinate offsets
    /// for one pass of a separable gaussian blur filter.
    /// </summary>
    void SetBlurEffectParameters(float dx, float dy, ref Vector4[] offsets, ref float[] weights)
    {
      // The first sample always has a zero offset.
      weights[0] = ComputeGaussian(0);
      offsets[0] = new Vector4(0, 0, 0, 0);

      // Maintain a sum of all the weighting values.
      float totalWeights = weights[0];

      // Add pairs of additional sample taps, positioned
      // along a line in both directions from the center.
      for (int i = 0; i < SampleCount >> 1; i++)
      {
          // Store weights for the positive and negative taps.
          float weight = ComputeGaussian(i + 1);

          // Layout: index 2i+1 holds the positive tap and 2i+2 the negative tap.
          weights[i * 2 + 1] = weight;
          weights[i * 2 + 2] = weight;

          totalWeights += weight * 2;

          // To get the maximum amount of blurring from a limited number of
          // pixel shader samples, we take advantage of the bilinear filtering
          // hardware inside the texture fetch unit. If we position our texture
          // coordinates exactly halfway between two texels, the filtering unit
          // will average them for us, giving two samples for the price of one.
          // This allows us to step in units of two texels per sample, rather
          // than just one at a time. The 1.5 offset kicks things off by
          // positioning us nicely in between two texels.
          float sampleOffset = i * 2 + 1.5f;

          // The taps fall at 1.5, 3.5, … 9.5 texels from the centre, for i = 0 to 4.
          Vector4 delta = new Vector4(dx, dy, 1.0f, 1.0f) * sampleOffset;

          // Store texture coordinate offsets for the positive and negative taps.
          offsets[i * 2 + 1] = delta;
          offsets[i * 2 + 2] = -delta;
      }

      // Normalize the list of sample weightings, so they will always sum to one.
      for (int i = 0; i < weights.Length; i++)
      {
          // Weights that sum to one keep the image brightness unchanged.
          weights[i] /= totalWeights;
      }
    }

  #endregion
  }
}
