// Stand-in for XNA 3.1 (renderer stand-in): the device, its adapter, states and viewport, written from the project's calls; it keeps what is set and draws nothing.
using System;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Graphics
{
    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
        event EventHandler DeviceCreated;
        event EventHandler DeviceDisposing;
        event EventHandler DeviceReset;
        event EventHandler DeviceResetting;
    }

    public abstract class GraphicsResource : IDisposable
    {
        private GraphicsDevice m_GraphicsDevice;

        internal GraphicsResource(GraphicsDevice graphicsDevice)
        {
            m_GraphicsDevice = graphicsDevice;
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return m_GraphicsDevice; }
        }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// XNA releases the device resource on Dispose; this stub only sets IsDisposed.
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    /// <summary>
    /// One adapter per screen that Windows Forms reports; the default one is the primary screen.
    /// </summary>
    public sealed class GraphicsAdapter : IDisposable
    {
        private static ReadOnlyCollection<GraphicsAdapter> s_Adapters;
        private Screen m_Screen;

        private GraphicsAdapter(Screen screen)
        {
            m_Screen = screen;
        }

        public static ReadOnlyCollection<GraphicsAdapter> Adapters
        {
            get
            {
                if (s_Adapters == null)
                    s_Adapters = new ReadOnlyCollection<GraphicsAdapter>(
                        Array.ConvertAll(Screen.AllScreens, delegate(Screen screen) { return new GraphicsAdapter(screen); }));
                return s_Adapters;
            }
        }

        public static GraphicsAdapter DefaultAdapter
        {
            get
            {
                foreach (GraphicsAdapter adapter in Adapters)
                    if (adapter.m_Screen.Primary)
                        return adapter;
                return Adapters[0];
            }
        }

        public string Description
        {
            // XNA gives the driver's adapter description here; this stub gives the Windows Forms
            // screen device name.
            get { return m_Screen.DeviceName; }
        }

        public DisplayMode CurrentDisplayMode
        {
            // XNA's display mode also carries a surface format and refresh rate; this stub fills
            // in only width and height from the screen bounds.
            get { return new DisplayMode(m_Screen.Bounds.Width, m_Screen.Bounds.Height); }
        }

        public void Dispose()
        {
        }
    }

    public struct DisplayMode
    {
        private int m_Width;
        private int m_Height;

        internal DisplayMode(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        public int Width
        {
            get { return m_Width; }
        }

        public int Height
        {
            get { return m_Height; }
        }
    }

    public class PresentationParameters : IDisposable
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; } = SurfaceFormat.Color;
        public bool IsFullScreen { get; set; }

        public void Dispose()
        {
        }
    }

    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public float MinDepth { get; set; }
        public float MaxDepth { get; set; }

        public float AspectRatio
        {
            get { return Height == 0 ? 0f : (float)Width / Height; }
        }
    }

    /// <summary>
    /// The fixed-function states, starting at Direct3D's defaults.
    /// </summary>
    public sealed class RenderState
    {
        internal RenderState()
        {
        }

        public bool AlphaBlendEnable { get; set; }
        public CompareFunction AlphaFunction { get; set; } = CompareFunction.Always;
        public bool AlphaTestEnable { get; set; }
        public BlendFunction BlendFunction { get; set; } = BlendFunction.Add;
        public CullMode CullMode { get; set; } = CullMode.CullCounterClockwiseFace;
        public bool DepthBufferEnable { get; set; } = true;
        public bool DepthBufferWriteEnable { get; set; } = true;
        public Blend DestinationBlend { get; set; } = Blend.Zero;
        public FillMode FillMode { get; set; } = FillMode.Solid;
        public float PointSizeMax { get; set; } = 64f;
        public bool PointSpriteEnable { get; set; }
        public int ReferenceAlpha { get; set; }
        public Blend SourceBlend { get; set; } = Blend.One;
    }

    public sealed class SamplerState
    {
        internal SamplerState()
        {
        }

        public TextureAddressMode AddressU { get; set; } = TextureAddressMode.Wrap;
        public TextureAddressMode AddressV { get; set; } = TextureAddressMode.Wrap;
    }

    public sealed class SamplerStateCollection
    {
        private SamplerState[] m_States = new SamplerState[16];

        internal SamplerStateCollection()
        {
            for (int i = 0; i < m_States.Length; i++)
                m_States[i] = new SamplerState();
        }

        public SamplerState this[int index]
        {
            get { return m_States[index]; }
        }
    }

    public sealed class VertexStream
    {
        private VertexBuffer m_VertexBuffer;
        private int m_OffsetInBytes;
        private int m_VertexStride;

        internal VertexStream()
        {
        }

        public void SetSource(VertexBuffer vb, int offsetInBytes, int vertexStride)
        {
            m_VertexBuffer = vb;
            m_OffsetInBytes = offsetInBytes;
            m_VertexStride = vertexStride;
        }
    }

    public sealed class VertexStreamCollection
    {
        private VertexStream[] m_Streams = new VertexStream[16];

        internal VertexStreamCollection()
        {
            for (int i = 0; i < m_Streams.Length; i++)
                m_Streams[i] = new VertexStream();
        }

        public VertexStream this[int index]
        {
            get { return m_Streams[index]; }
        }
    }

    /// <summary>
    /// Keeps the presentation parameters, viewport and states the code sets; draws nothing.
    /// </summary>
    public class GraphicsDevice : IDisposable
    {
        private PresentationParameters m_PresentationParameters;
        private RenderState m_RenderState = new RenderState();
        private SamplerStateCollection m_SamplerStates = new SamplerStateCollection();
        private VertexStreamCollection m_Vertices = new VertexStreamCollection();

        /// <summary>
        /// XNA creates a Direct3D device here and throws when it cannot; this stub ignores adapter,
        /// deviceType and the window handle and keeps only the presentation parameters.
        /// </summary>
        public GraphicsDevice(GraphicsAdapter adapter, DeviceType deviceType, IntPtr renderWindowHandle,
            PresentationParameters presentationParameters)
        {
            Reset(presentationParameters);
        }

        public PresentationParameters PresentationParameters
        {
            get { return m_PresentationParameters; }
        }

        public RenderState RenderState
        {
            get { return m_RenderState; }
        }

        public SamplerStateCollection SamplerStates
        {
            get { return m_SamplerStates; }
        }

        public VertexStreamCollection Vertices
        {
            get { return m_Vertices; }
        }

        public VertexDeclaration VertexDeclaration { get; set; }

        public IndexBuffer Indices { get; set; }

        public Viewport Viewport { get; set; }

        public void Reset()
        {
            Reset(m_PresentationParameters);
        }

        /// <summary>
        /// As XNA does, the viewport is set to cover the new back buffer.
        /// </summary>
        public void Reset(PresentationParameters presentationParameters)
        {
            m_PresentationParameters = presentationParameters;
            SetFullViewport(presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight);
        }

        /// <summary>
        /// Present, Clear and the Draw methods do nothing here, where XNA renders and shows the
        /// frame.
        /// </summary>
        public void Present()
        {
        }

        public void Clear(ClearOptions options, Color color, float depth, int stencil)
        {
        }

        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex,
            int numVertices, int startIndex, int primitiveCount)
        {
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset,
            int primitiveCount) where T : struct
        {
        }

        /// <summary>
        /// As XNA does, setting target 0 makes the viewport cover that target, or the back buffer
        /// when the target is null.
        /// </summary>
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
            if (renderTargetIndex != 0)
                return;
            if (renderTarget == null)
                SetFullViewport(m_PresentationParameters.BackBufferWidth, m_PresentationParameters.BackBufferHeight);
            else
                SetFullViewport(renderTarget.Width, renderTarget.Height);
        }

        public void ResolveBackBuffer(ResolveTexture2D resolveTarget)
        {
        }

        public void Dispose()
        {
        }

        private void SetFullViewport(int width, int height)
        {
            // MinDepth and MaxDepth stay 0 in this stub, whereas XNA's full viewport spans depth 0
            // to 1.
            Viewport viewport = new Viewport();
            viewport.Width = width;
            viewport.Height = height;
            Viewport = viewport;
        }
    }
}
