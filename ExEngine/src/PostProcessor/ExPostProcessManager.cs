using System.Collections.Generic;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using ExEngine.Graphics;

namespace ExEngine.PostProcessor
{
  /// <summary>
  /// Runs enabled effects in list order, each taking the previous one's output. It also pools
  /// render targets, keyed by size and format.
  /// </summary>
  public class ExPostProcessManager : ExSingleton<ExPostProcessManager>
  {
    /// <summary>
    /// Possible depth buffer formats
    /// </summary>
    public enum DepthFormat
    {
      R32F,       // single-channel 32-bit IEEE 754 floating-point format
      ARGB32,    // 32-bit ARGB pixel format with alpha, using 8 bits per-channel
    }

    /// <summary>
    /// Name of send message to update depth buffer
    /// </summary>
    public const string UpdateDepthBuffer = "PPUpdateMsg_DepthBuffer";

    /// <summary>
    /// Name of send message to update back buffer
    /// </summary>
    public const string UpdateBackBuffer = "PPUpdateMsg_BackBuffer";

    /// <summary>
    /// The prefix for a post process update message
    /// </summary>
    public const string MessagePrefix = "PPUpdateMsg_";

    // The list of post process effects that will be used
    private List<ExPostProcessEffect> postProcessEffects = new List<ExPostProcessEffect>();
    // Keeps track of how many effects are dependent on the scene texture
    // If more than 0 than the scene texture must be updated
    private int updateSceneTextureCount = 0;

    // A list of render targets that are available to use
    private List<RenderTarget2DBoolPair> renderTargetPool = new List<RenderTarget2DBoolPair>();

    // Depth Buffer
    private ExRenderTarget depthTexture = null;

    /// <summary>
    /// Recorded only by the first CreateDepthBufferForPostProcess call.
    /// </summary>
    private DepthFormat depthFormat;

    #region Properties
    /// <summary>
    /// Indicates whether post processing is enabled
    /// </summary>
    public bool IsEnabled
    {
      // True only when some effect is both enabled and DoesUpdateSceneTexture.
      get { return FindLastEnabledEffect() >= 0; }
    }

    /// <summary>
    /// Indicates whether the scene texture must be updated
    /// </summary>
    public bool UpdateSceneTexture
    {
      // Increment and decrement calls must be paired. Nothing clamps the count.
      get { return (updateSceneTextureCount > 0); }
    }

    /// <summary>
    /// Format of the depth stencil buffer for post processing effect
    /// </summary>
    public DepthFormat PostProcessDepthFormat
    {
      get { return depthFormat; }
    }
    #endregion

    /// <summary>
    /// Constructor
    /// </summary>
    public ExPostProcessManager()
    {
    }

    #region Methods
    /// <summary>
    /// Prepare RenderTarget to be used for post processing
    /// </summary>
    /// <param name="count">Count of render targets</param>
    /// <param name="width">Width of render targets</param>
    /// <param name="height">Height of render targets</param>
    /// <param name="numLevels">Number of intermediate texture levels in each render target</param>
    /// <param name="format">Surface format</param>
    public void PrepareRenderTarget(int count, int width, int height, int numLevels,
      SurfaceFormat format)
    {
      RenderTarget2D renderTarget = null;

      // Counts pooled targets that match size and format, in use or not, and creates only the
      // shortfall. Asking for 3 with 1 match creates 2. numLevels is not compared.
      for (int i = 0; (i < renderTargetPool.Count) && (count > 0); i++)
      {
        renderTarget = renderTargetPool[i].RenderTarget;
        if (renderTarget.Width == width && renderTarget.Height == height &&
          renderTarget.Format == format)
        {
          count--;
        }
      }

      // If there are not enough render targets, add them to the list
      if (count > 0)
      {
        for (int i = 0; i < count; i++)
        {
          GraphicsDevice gd = ExSingleton<ExGraphics>.Instance.GraphicsDevice;
          RenderTarget2DBoolPair pair = new RenderTarget2DBoolPair(new RenderTarget2D(gd, width, height, numLevels, format), false);
          renderTargetPool.Add(pair);
        }
      }
    }

    /// <summary>
    /// Request render target; if there is none in the pool, create one
    /// </summary>
    /// <param name="width">Width of render targets</param>
    /// <param name="height">Height of render targets</param>
    /// <param name="format">Surface format</param>
    /// <returns>Render target to be used for post processing</returns>
    public RenderTarget2D RequestRenderTarget(int width, int height, SurfaceFormat format)
    {
      // Returns the first free match. Otherwise it creates a one-level target that is already
      // marked in use. The pool never shrinks.
      RenderTarget2D renderTarget = null;

      for (int i = 0; i < renderTargetPool.Count; i++)
      {
        if (!renderTargetPool[i].InUse)
        {
          renderTarget = renderTargetPool[i].RenderTarget;
          if (renderTarget.Width == width && renderTarget.Height == height &&
            renderTarget.Format == format)
          {
            // Assigning InUse through the list indexer works because RenderTarget2DBoolPair is a
            // class.
            renderTargetPool[i].InUse = true;
            return renderTarget;
          }
        }
      }

      // No available render target was found, so create one and add it to the pool
      return AddRenderTarget(width, height, 1, format, true);
    }

    /// <summary>
    /// Release render target
    /// </summary>
    /// <param name="renderTarget">Render target to be released</param>
    public void ReleaseRenderTarget(RenderTarget2D renderTarget)
    {
      for (int i = 0; i < renderTargetPool.Count; i++)
      {
        // Matched by reference, first match only. A target not in the pool is ignored.
        if (renderTargetPool[i].RenderTarget == renderTarget)
        {
          renderTargetPool[i].InUse = false;
          break;
        }
      }
    }

    /// <summary>
    /// Swaps a render target, used for HDR2
    /// </summary>
    /// <param name="oldRT">Old render target</param>
    /// <param name="newRT">New render target</param>
    public void SwapRenderTarget(RenderTarget2D oldRT, RenderTarget2D newRT)
    {
      for (int i = 0; i < renderTargetPool.Count; i++)
      {
        if (renderTargetPool[i].RenderTarget == oldRT)
        {
          // The slot keeps its InUse flag, and the old target is no longer tracked.
          renderTargetPool[i].RenderTarget = newRT;
          break;
        }
      }
    }

    /// <summary>
    /// Release render target corresponding to texture
    /// </summary>
    /// <param name="texture">Texture for which corresponding render target should be released</param>
    public void ReleaseRenderTarget(Texture2D texture)
    {
      for (int i = 0; i < renderTargetPool.Count; i++)
      {
        if (renderTargetPool[i].RenderTarget.GetTexture() == texture)
        {
          renderTargetPool[i].InUse = false;
          break;
        }
      }
    }

    private RenderTarget2D AddRenderTarget(int width, int height, int numLevels, SurfaceFormat format, bool inUse)
    {
      RenderTarget2DBoolPair pair = new RenderTarget2DBoolPair(
                new RenderTarget2D(ExSingleton<ExGraphics>.Instance.GraphicsDevice, width, height,
                  numLevels, format), inUse);
      renderTargetPool.Add(pair);
      return pair.RenderTarget;
    }

    /// <summary>
    /// Add a post processing effect to the post processing system
    /// </summary>
    /// <param name="postProcessFx">Post processing effect to add</param>
    public void AddPostProcessEffect(ExPostProcessEffect postProcessFx)
    {
      // Make sure there are no duplicates
      for (int i = 0; i < postProcessEffects.Count; i++)
      {
        // Names must be unique. A later effect with an existing name is dropped without notice.
        if (postProcessEffects[i].Name == postProcessFx.Name)
          return;
      }

      postProcessEffects.Add(postProcessFx);
    }

    /// <summary>
    /// Remove a post processing effect
    /// </summary>
    /// <param name="postProcessFx">Post processing effect to remove</param>
    public void RemovePostProcessEffect(ExPostProcessEffect postProcessFx)
    {
      postProcessEffects.Remove(postProcessFx);
    }

    /// <summary>
    /// Remove a post processing effect given its name
    /// </summary>
    /// <param name="postProcessFxName">Name of post processing effect to remove</param>
    public void RemovePostProcessEffect(string postProcessFxName)
    {
      for (int i = 0; i < postProcessEffects.Count; i++)
      {
        if (postProcessEffects[i].Name == postProcessFxName)
        {
          // Removes only the first effect with that name.
          postProcessEffects.RemoveAt(i);
          break;
        }
      }
    }

    /// <summary>
    /// Gets a post processing effect
    /// </summary>
    /// <param name="postProcessFxName">Name of post processing effect to retrieve</param>
    /// <returns>Post process effect</returns>
    public ExPostProcessEffect GetPostProcessEffect(string postProcessFxName)
    {
      for (int i = 0; i < postProcessEffects.Count; i++)
      {
        if (postProcessEffects[i].Name == postProcessFxName)
          return postProcessEffects[i];
      }

      return null;
    }

    /// <summary>
    /// Increments the count of effects depending on the scene texture
    /// </summary>
    internal void IncrementUpdateSceneTexture()
    {
      updateSceneTextureCount++;
    }

    /// <summary>
    /// Decrements the count of effects depending on the scene texture
    /// </summary>
    internal void DecrementUpdateSceneTexture()
    {
      updateSceneTextureCount--;
    }

    /// <summary>
    /// Updates the post processing system
    /// </summary>
    /// <param name="gameTime">Time passed since the last call to Update</param>
    public void Update(GameTime gameTime)
    {
      for (int i = 0; i < postProcessEffects.Count; i++)
      {
        postProcessEffects[i].Update(gameTime);
      }
    }
    #endregion

    /// <summary>
    /// Post draw of post processing manager
    /// </summary>
    /// <param name="gameTime">Time passed since the last call to Update</param>
    public void PostDraw(GameTime gameTime)
    {
      int lastEnabled = FindLastEnabledEffect();
      if (lastEnabled < 0)
        return;

      RenderTarget2D inputRT = null;
      bool useBackBuffer = true;

      // Go through the list of effects
      for (int effectIndex = 0; effectIndex < postProcessEffects.Count; effectIndex++)
      {
        // Update whether effect is the last effect
        postProcessEffects[effectIndex].IsFinal = effectIndex == lastEnabled;

        if (postProcessEffects[effectIndex].IsEnabled)
        {
          // An explicit InputRT overrides the chain and also counts as the chain's start.
          if (postProcessEffects[effectIndex].InputRT != null)
          {
            postProcessEffects[effectIndex].InputTexture =
              postProcessEffects[effectIndex].InputRT.GetTexture();
            if (useBackBuffer)
            {
              useBackBuffer = false;
            }
          }
          else
          {
            // the first starter
            if (useBackBuffer)
            {
              // The first effect without InputRT reads "BackBuffer", falling back to "screenRT".
              // One of them must be registered.
              ExRenderTarget bgRT = ExSingleton<ExGraphics>.Instance.GetRenderTarget("BackBuffer");
              if (bgRT == null)
              {
                bgRT = ExSingleton<ExGraphics>.Instance.GetRenderTarget("screenRT");
              }

              postProcessEffects[effectIndex].InputTexture = bgRT.Texture;
              useBackBuffer = false;
            }
            else
            {
              // Takes the output of the last enabled, non-final effect before this one.
              postProcessEffects[effectIndex].InputTexture = inputRT.GetTexture();
            }
          }

          postProcessEffects[effectIndex].Draw(gameTime);

          // The final effect's output is not carried forward: it goes to the screen, so an
          // effect that follows it reads the scene again, as the chain's start does.
          if (postProcessEffects[effectIndex].IsFinal == false)
          {
            inputRT = postProcessEffects[effectIndex].OutputTexture;
          }
          else
          {
            useBackBuffer = true;
          }
        }
      }
    }

    /// <summary>
    /// Finds the last enabled effect
    /// </summary>
    /// <returns>Index of last enabled effect, returns -1 if there are none</returns>
    private int FindLastEnabledEffect()
    {
      // Searching from the end finds the last qualifying effect. An enabled effect that does not
      // update the scene texture is never chosen as final.
      for (int index = postProcessEffects.Count - 1; index >= 0; index--)
      {
        if (postProcessEffects[index].IsEnabled && postProcessEffects[index].DoesUpdateSceneTexture())
          return index;
      }

      // There are no effects that are enabled
      return -1;
    }

    /// <summary>
    /// Create a render target for use in post processing
    /// </summary>
    /// <param name="depthFormat">Depth buffer format</param>
    /// <returns>Depth render target</returns>
    public ExRenderTarget CreateDepthBufferForPostProcess(DepthFormat depthFormat)
    {
      // If the depth RT exists don't create another one
      if (depthTexture != null)
        return depthTexture;

      this.depthFormat = depthFormat;

      depthTexture = ExSingleton<ExGraphics>.Instance.GetRenderTarget("DepthBuffer");
      if (depthTexture == null)
      {
        PresentationParameters pp = ExSingleton<ExGraphics>.Instance.GraphicsDevice.PresentationParameters;
        // Sized to the back buffer. R32F maps to SurfaceFormat.Single and ARGB32 to Color. An
        // existing "DepthBuffer" target is reused as is.
        RenderTarget2D depthRT = new RenderTarget2D(ExSingleton<ExGraphics>.Instance.GraphicsDevice,
          pp.BackBufferWidth, pp.BackBufferHeight, 1,
          depthFormat == DepthFormat.R32F ? SurfaceFormat.Single : SurfaceFormat.Color);

        depthTexture = new ExRenderTexture("DepthBuffer",
          ExOrder.Pre_1,
          depthRT);
        ExSingleton<ExGraphics>.Instance.AddRenderTarget(depthTexture);
      }

      return depthTexture;
    }

    /// <summary>
    /// Constainer of RenderTarget2D Resource
    /// </summary>
    private class RenderTarget2DBoolPair
    {
      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="renderTarget">RenderTarget</param>
      /// <param name="inUse">Is the RenderTarget in Use?</param>
      public RenderTarget2DBoolPair(RenderTarget2D renderTarget, bool inUse)
      {
        RenderTarget = renderTarget;
        InUse = inUse;
      }

      /// <summary>
      /// Render target
      /// </summary>
      public RenderTarget2D RenderTarget;
      /// <summary>
      /// Is the render target currently in use?
      /// </summary>
      public bool InUse;
    }
  }
}
