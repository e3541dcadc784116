// Stand-in for XNA 3.1 (renderer stand-in): textures and render targets, written from the project's calls; textures keep their size, format and pixels.
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Bitmap = System.Drawing.Bitmap;

namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class Texture : GraphicsResource
    {
        private int m_LevelCount;

        /// <param name="numberLevels">0 asks for every level down to 1 by 1.</param>
        internal Texture(GraphicsDevice graphicsDevice, int size, int numberLevels)
            : base(graphicsDevice)
        {
            m_LevelCount = numberLevels;
            if (numberLevels == 0)
                for (m_LevelCount = 1; size > 1; size >>= 1)
                    m_LevelCount++;
        }

        public int LevelCount
        {
            get { return m_LevelCount; }
        }

        /// <summary>
        /// Setting this changes nothing here, while in XNA it picks the most detailed mip level the
        /// texture uses.
        /// </summary>
        public int LevelOfDetail { get; set; }
    }

    /// <summary>
    /// Keeps the pixels of every mip level as bytes, in the layout of its format (for
    /// SurfaceFormat.Color: B, G, R, A per pixel, as XNA 3.1's packed Color lies in memory).
    /// </summary>
    public class Texture2D : Texture
    {
        private int m_Width;
        private int m_Height;
        private SurfaceFormat m_Format;
        private byte[][] m_Levels;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
            : this(graphicsDevice, width, height, 1, TextureUsage.None, SurfaceFormat.Color)
        {
        }

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage,
            SurfaceFormat format)
            : base(graphicsDevice, Math.Max(width, height), numberLevels)
        {
            m_Width = width;
            m_Height = height;
            m_Format = format;
            m_Levels = new byte[LevelCount][];
            for (int level = 0; level < LevelCount; level++)
                m_Levels[level] = new byte[LevelWidth(level) * LevelHeight(level) * BytesPerPixel];
        }

        public int Width
        {
            get { return m_Width; }
        }

        public int Height
        {
            get { return m_Height; }
        }

        public SurfaceFormat Format
        {
            get { return m_Format; }
        }

        private int BytesPerPixel
        {
            get
            {
                switch (m_Format)
                {
                    case SurfaceFormat.HalfSingle: return 2;
                    case SurfaceFormat.HalfVector4: return 8;
                    case SurfaceFormat.Vector4: return 16;
                    default: return 4;
                }
            }
        }

        private int LevelWidth(int level)
        {
            return Math.Max(1, m_Width >> level);
        }

        private int LevelHeight(int level)
        {
            return Math.Max(1, m_Height >> level);
        }

        public void GetData<T>(T[] data) where T : struct
        {
            GetData(0, null, data, 0, data.Length);
        }

        /// <summary>
        /// The level, rectangle and counts are not checked here, while XNA checks them and throws
        /// on arguments out of range.
        /// </summary>
        public void GetData<T>(int level, Rectangle? rect, T[] data, int startIndex, int elementCount) where T : struct
        {
            int levelWidth = LevelWidth(level);
            Rectangle area = rect ?? new Rectangle(0, 0, levelWidth, LevelHeight(level));
            int rowElements = area.Width * BytesPerPixel / Marshal.SizeOf(typeof(T));
            for (int row = 0; row < area.Height && elementCount > 0; row++)
            {
                int count = Math.Min(rowElements, elementCount);
                ResourceData.Copy(m_Levels[level], ((area.Y + row) * levelWidth + area.X) * BytesPerPixel, 0,
                    data, startIndex, count, false);
                startIndex += count;
                elementCount -= count;
            }
        }

        public void SetData<T>(T[] data) where T : struct
        {
            ResourceData.Copy(m_Levels[0], 0, 0, data, 0, data.Length, true);
        }

        /// <summary>
        /// Each level below the first becomes the 2x2 box average of the one above, byte channel
        /// by byte channel (the channels of SurfaceFormat.Color).
        /// </summary>
        public void GenerateMipMaps(TextureFilter filterType)
        {
            // filterType is not read here, so every level is a box average whatever filter is
            // asked for, while XNA hands the filter to the device's mip generation.
            int bytes = BytesPerPixel;
            for (int level = 1; level < LevelCount; level++)
            {
                byte[] source = m_Levels[level - 1];
                int sourceWidth = LevelWidth(level - 1);
                int sourceHeight = LevelHeight(level - 1);
                for (int y = 0; y < LevelHeight(level); y++)
                    for (int x = 0; x < LevelWidth(level); x++)
                    {
                        int x0 = Math.Min(2 * x, sourceWidth - 1), x1 = Math.Min(2 * x + 1, sourceWidth - 1);
                        int y0 = Math.Min(2 * y, sourceHeight - 1), y1 = Math.Min(2 * y + 1, sourceHeight - 1);
                        for (int b = 0; b < bytes; b++)
                        {
                            int sum = source[(y0 * sourceWidth + x0) * bytes + b] + source[(y0 * sourceWidth + x1) * bytes + b]
                                + source[(y1 * sourceWidth + x0) * bytes + b] + source[(y1 * sourceWidth + x1) * bytes + b];
                            m_Levels[level][(y * LevelWidth(level) + x) * bytes + b] = (byte)((sum + 2) / 4);
                        }
                    }
            }
        }

        /// <summary>
        /// Writes the first level as a 32-bit PNG (ImageFileFormat.Png is the only format used).
        /// </summary>
        public void Save(string filename, ImageFileFormat format)
        {
            // The format argument is not read here, while XNA saves in the format passed.
            using (Bitmap bitmap = new Bitmap(m_Width, m_Height, PixelFormat.Format32bppArgb))
            {
                BitmapData bits = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, m_Width, m_Height),
                    ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                for (int row = 0; row < m_Height; row++)
                    Marshal.Copy(m_Levels[0], row * m_Width * 4, bits.Scan0 + row * bits.Stride, m_Width * 4);
                bitmap.UnlockBits(bits);
                bitmap.Save(filename, ImageFormat.Png);
            }
        }
    }

    /// <summary>
    /// Keeps only its size and level count, with no pixels, and drops usage and format, while XNA's
    /// cube keeps its faces and reports its format.
    /// </summary>
    public class TextureCube : Texture
    {
        private int m_Size;

        public TextureCube(GraphicsDevice graphicsDevice, int size, int numberLevels, TextureUsage usage,
            SurfaceFormat format)
            : base(graphicsDevice, size, numberLevels)
        {
            m_Size = size;
        }

        public int Size
        {
            get { return m_Size; }
        }
    }

    public sealed class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels,
            SurfaceFormat format)
            : base(graphicsDevice, width, height, numberLevels, TextureUsage.None, format)
        {
        }
    }

    public abstract class RenderTarget : GraphicsResource
    {
        private int m_Width;
        private int m_Height;
        private SurfaceFormat m_Format;
        private MultiSampleType m_MultiSampleType;
        private int m_MultiSampleQuality;
        private RenderTargetUsage m_RenderTargetUsage;

        internal RenderTarget(GraphicsDevice graphicsDevice, int width, int height, SurfaceFormat format,
            MultiSampleType multiSampleType, int multiSampleQuality, RenderTargetUsage usage)
            : base(graphicsDevice)
        {
            m_Width = width;
            m_Height = height;
            m_Format = format;
            m_MultiSampleType = multiSampleType;
            m_MultiSampleQuality = multiSampleQuality;
            m_RenderTargetUsage = usage;
        }

        public int Width
        {
            get { return m_Width; }
        }

        public int Height
        {
            get { return m_Height; }
        }

        public SurfaceFormat Format
        {
            get { return m_Format; }
        }

        public MultiSampleType MultiSampleType
        {
            get { return m_MultiSampleType; }
        }

        public int MultiSampleQuality
        {
            get { return m_MultiSampleQuality; }
        }

        public RenderTargetUsage RenderTargetUsage
        {
            get { return m_RenderTargetUsage; }
        }
    }

    public class RenderTarget2D : RenderTarget
    {
        private Texture2D m_Texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels,
            SurfaceFormat format)
            : this(graphicsDevice, width, height, numberLevels, format, default(MultiSampleType), 0, default(RenderTargetUsage))
        {
        }

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels,
            SurfaceFormat format, RenderTargetUsage usage)
            : this(graphicsDevice, width, height, numberLevels, format, default(MultiSampleType), 0, usage)
        {
        }

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels,
            SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality)
            : this(graphicsDevice, width, height, numberLevels, format, multiSampleType, multiSampleQuality,
                default(RenderTargetUsage))
        {
        }

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels,
            SurfaceFormat format, MultiSampleType multiSampleType, int multiSampleQuality, RenderTargetUsage usage)
            : base(graphicsDevice, width, height, format, multiSampleType, multiSampleQuality, usage)
        {
            m_Texture = new Texture2D(graphicsDevice, width, height, numberLevels, TextureUsage.None, format);
        }

        /// <summary>
        /// The texture the target resolves into: one per target, of its size, levels and format.
        /// </summary>
        public Texture2D GetTexture()
        {
            // Nothing ever draws into it here, so it holds zero bytes until SetData writes it,
            // while in XNA it holds what was rendered to the target.
            return m_Texture;
        }
    }
}
