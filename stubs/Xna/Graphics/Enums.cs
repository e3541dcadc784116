// Stand-in for XNA 3.1 (renderer stand-in): the graphics enums, with XNA's numeric values, written from the project's calls.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum Blend
    {
        Zero = 1,
        One = 2,
        SourceAlpha = 5,
        InverseSourceAlpha = 6,
        DestinationColor = 9,
        InverseDestinationColor = 10,
    }

    public enum BlendFunction
    {
        Add = 1,
        Min = 4,
        Max = 5,
    }

    [Flags]
    public enum BufferUsage
    {
        None = 0,
        WriteOnly = 8,
        Points = 64,
    }

    [Flags]
    public enum ClearOptions
    {
        Target = 1,
        DepthBuffer = 2,
    }

    public enum CompareFunction
    {
        Greater = 5,
        Always = 8,
    }

    [Flags]
    public enum CompilerOptions
    {
        None = 0,
    }

    public enum CullMode
    {
        None = 1,
        CullClockwiseFace = 2,
        CullCounterClockwiseFace = 3,
    }

    public enum DeviceType
    {
        Hardware = 1,
        Reference = 2,
    }

    public enum FillMode
    {
        WireFrame = 2,
        Solid = 3,
    }

    public enum ImageFileFormat
    {
        Png = 3,
    }

    public enum IndexElementSize
    {
        SixteenBits = 0,
    }

    /// <summary>
    /// XNA's MultiSampleType has named members, None among them; this stub defines none, so only
    /// the zero default is ever passed.
    /// </summary>
    public enum MultiSampleType
    {
    }

    public enum PrimitiveType
    {
        PointList = 1,
        LineList = 2,
        LineStrip = 3,
        TriangleList = 4,
        TriangleStrip = 5,
        TriangleFan = 6,
    }

    public enum RenderTargetUsage
    {
    }

    public enum SaveStateMode
    {
        None = 0,
    }

    public enum SetDataOptions
    {
        NoOverwrite = 4096,
    }

    public enum SpriteBlendMode
    {
        None = 0,
        AlphaBlend = 1,
    }

    public enum SpriteSortMode
    {
        Deferred = 0,
    }

    public enum SurfaceFormat
    {
        Color = 1,
        Single = 22,
        Vector4 = 24,
        HalfSingle = 25,
        HalfVector4 = 27,
    }

    public enum TextureAddressMode
    {
        Wrap = 1,
    }

    public enum TextureFilter
    {
        Linear = 2,
    }

    [Flags]
    public enum TextureUsage
    {
        None = 0,
        AutoGenerateMipMap = 1024,
    }

    public enum VertexElementFormat
    {
        Single = 0,
        Vector2 = 1,
        Vector3 = 2,
        Color = 4,
    }

    public enum VertexElementMethod
    {
        Default = 0,
    }

    public enum VertexElementUsage
    {
        Position = 0,
        Normal = 3,
        TextureCoordinate = 5,
        Color = 10,
    }
}
