namespace ExEngine
{
    /// <summary>
    /// Priorities of render targets, which sort by descending priority: Pre_1 comes just before
    /// the screen target "screenRT" (128).
    /// </summary>
    public static class ExOrder
    {
        public const int Pre_1 = 129;
    }

    /// <summary>
    /// Update pass priorities of the layers added to ExGame's passes (3D 3000, 2D 2000, pixel
    /// 1000); passes run by descending priority.
    /// </summary>
    public enum EngineUpdatePriority
    {
        UI3d = 2050,
        PreRender2d = 2100,
        PostRender2d = 1500
    }

    /// <summary>
    /// Draw pass priorities of the same layers, equal to their update priorities as in ExGame.
    /// </summary>
    public enum EngineDrawPriority
    {
        UI3d = 2050,
        PreRender2d = 2100,
        PostRender2d = 1500
    }
}
