using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using ExEngine.SceneGraph;

namespace ExEngine.Graphics
{
  /// <summary>
  /// Class for camera defining which part of scene to see and how.
  /// </summary>
  public abstract class ExCamera : ExNode
  {
    // camera properties
    protected Matrix view;
    /// <summary>
    /// Subclasses supply these matrices through GetView and GetProjection.
    /// </summary>
    protected Matrix projection;

    protected ExNode scene;

    #region Properties
    /// <summary>
    /// Scene to show by this camera.
    /// </summary>
    public ExNode Scene
    {
      get
      {
        return scene;
      }
      set
      {
        // Stores the reference only. The scene is not copied.
        scene = value;
      }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Getting view matrix.
    /// </summary>
    public abstract Matrix GetView();

    /// <summary>
    /// Getting projection matrix.
    /// </summary>
    public abstract Matrix GetProjection();

    /// <summary>
    /// Creating deep copy of camera.
    /// </summary>
    public abstract ExCamera Clone();
    #endregion

    /// <summary>
	/// Camera constructor.
	/// </summary>
    protected ExCamera(string name) : base(name)
    {
    }

    /// <summary>
    /// No-op by default. Passed by ref so an override can read or adjust the viewport.
    /// </summary>
    public virtual void UpdateViewport(ref Viewport viewport)
    {
    }
  }
}
