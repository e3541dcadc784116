using System;
using ExEngine;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine.Graphics
{
  /// <summary>
  /// Base for off-screen drawing surfaces. Targets sort by Priority.
  /// </summary>
  public abstract class ExRenderTarget : IComparable<ExRenderTarget> 
  {
  
  #region Field Region
    private string name;
    private int priority;
    private bool resolved;
  #endregion
  #region Property Region
    
    /// <summary>
    /// Width of this RenderTexture in pixels.
    /// </summary>
    public abstract int Width
    {
      get;
    }
    
    /// <summary>
    /// Height of this RenderTexture in pixels.
    /// </summary>
    public abstract int Height
    {
      get;
    }
    
    /// <summary>
    /// Gets or sets the underlying RenderTarget2D.
    /// </summary>
    public abstract RenderTarget2D RenderTarget
    {
      get;
      set;
    }

    public abstract Texture2D Texture
    {
      get;
    }
    
    /// <summary>
    /// Gets or sets the name of this RenderTexture.
    /// </summary>
    public String Name
    {
      get { return name; }
      set { name = value; }
    }
    
    /// <summary>
    /// Gets the priority of this RenderTarget. Should ALWAYS be unique.
    /// </summary>
    public int Priority
    {
      get { return priority; }
    }

    internal bool Resolved
    {
      get { return resolved; }
      set { resolved = value; }
    }
    
    #endregion

    #region Event Region
    
    /// <summary>
    /// Handlers are stored on the ExGraphics singleton, so they stay referenced until removed.
    /// </summary>
    public event EventHandler ClientSizeChanged
    {
      add { ExGraphics.Instance.ClientSizeChanged += value; }
      remove { ExGraphics.Instance.ClientSizeChanged -= value; }
    }
    
    #endregion
  #region Constructor Region
    
    protected ExRenderTarget(string name, int priority)
    {
      this.name = name;
      this.priority = priority;
    }

  #endregion
    
  #region Method Region
    
    /// <summary>
    /// Set this render target as the current render target. All succesive draw
    /// operations will go into this surface. Call ExRenderer.ResetRenderTarget()
    /// afterwards.
    /// </summary>
    public abstract void SetRenderTarget();
    
    /// <summary>
    /// Update view matrix and projection matrix of this RenderTarget
    /// so it can adjust in respond to it's width and height automatically
    /// </summary>
    /// <param name="viewport">Viewport</param>
    public abstract void UpdateRenderTarget(ref Viewport viewport);

    #endregion

    #region IComparable Members

    /// <summary>
    /// Sorts by descending priority: priority 5 against 2 gives -3, so 5 comes first. Equal
    /// priorities compare as 0, and the plain subtraction assumes values well inside the int range.
    /// </summary>
    public int CompareTo(ExRenderTarget other)
    {
      return other.priority - this.priority;
    }

    #endregion
  }
}
