/*
 * Lists the render categories; Length has the value 8, which equals the number of tags before it.
 */
namespace GarteRio
{
    public enum RenderTag
    {
        None,
        Glow,
        Background,
        Wall,
        WallEffect,
        Effects,
        PostProcess,
        DistortionMap,
        Length
    }
}
