// Stand-in for XNA 3.1 (renderer stand-in): vertex and index buffers and vertex declarations, written from the project's calls; buffers keep their bytes.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Copies elements of any blittable type between an array and a resource's bytes.
    /// </summary>
    internal static class ResourceData
    {
        /// <param name="stride">Bytes from one element to the next in the store; 0 packs them.</param>
        internal static void Copy<T>(byte[] store, int offsetInBytes, int stride, T[] data, int startIndex,
            int elementCount, bool toStore) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            if (stride == 0)
                stride = size;
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                IntPtr first = handle.AddrOfPinnedObject() + startIndex * size;
                if (stride == size)
                    Move(store, offsetInBytes, first, elementCount * size, toStore);
                else
                    for (int i = 0; i < elementCount; i++)
                        Move(store, offsetInBytes + i * stride, first + i * size, size, toStore);
            }
            finally
            {
                handle.Free();
            }
        }

        private static void Move(byte[] store, int offsetInBytes, IntPtr element, int byteCount, bool toStore)
        {
            if (toStore)
                Marshal.Copy(element, store, offsetInBytes, byteCount);
            else
                Marshal.Copy(store, offsetInBytes, element, byteCount);
        }
    }

    public class VertexBuffer : GraphicsResource
    {
        private byte[] m_Data;

        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
            : base(graphicsDevice)
        {
            m_Data = new byte[sizeInBytes];
        }

        public VertexBuffer(GraphicsDevice graphicsDevice, Type vertexType, int elementCount, BufferUsage usage)
            : this(graphicsDevice, Marshal.SizeOf(vertexType) * elementCount, usage)
        {
        }

        public void GetData<T>(T[] data) where T : struct
        {
            GetData(0, data, 0, data.Length, 0);
        }

        public void GetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            GetData(0, data, startIndex, elementCount, 0);
        }

        public void GetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
        {
            // Copies straight out of the stored bytes whatever usage the buffer was created with.
            // XNA refuses GetData on a buffer created with BufferUsage.WriteOnly.
            ResourceData.Copy(m_Data, offsetInBytes, vertexStride, data, startIndex, elementCount, false);
        }

        public void SetData<T>(T[] data) where T : struct
        {
            SetData(0, data, 0, data.Length, 0);
        }

        public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            SetData(0, data, startIndex, elementCount, 0);
        }

        public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
        {
            ResourceData.Copy(m_Data, offsetInBytes, vertexStride, data, startIndex, elementCount, true);
        }
    }

    public class DynamicVertexBuffer : VertexBuffer
    {
        public DynamicVertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
            : base(graphicsDevice, sizeInBytes, usage)
        {
        }

        public DynamicVertexBuffer(GraphicsDevice graphicsDevice, Type vertexType, int elementCount, BufferUsage usage)
            : base(graphicsDevice, vertexType, elementCount, usage)
        {
        }

        /// <summary>
        /// Nothing here lives in device memory, so the content is never lost.
        /// </summary>
        public bool IsContentLost
        {
            get { return false; }
        }

        public void SetData<T>(T[] data, int startIndex, int elementCount, SetDataOptions options) where T : struct
        {
            // options is ignored and the bytes are overwritten in place. In XNA, Discard and
            // NoOverwrite tell the driver how the old contents may be treated.
            SetData(0, data, startIndex, elementCount, 0);
        }

        public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride,
            SetDataOptions options) where T : struct
        {
            SetData(offsetInBytes, data, startIndex, elementCount, vertexStride);
        }
    }

    public class IndexBuffer : GraphicsResource
    {
        private byte[] m_Data;

        public IndexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage, IndexElementSize elementSize)
            : base(graphicsDevice)
        {
            // elementSize and usage are not kept, so the buffer is only sizeInBytes bytes. XNA
            // instead creates a 16-bit or 32-bit index buffer according to elementSize.
            m_Data = new byte[sizeInBytes];
        }

        public IndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int elementCount, BufferUsage usage)
            : base(graphicsDevice)
        {
            m_Data = new byte[Marshal.SizeOf(indexType) * elementCount];
        }

        public void SetData<T>(T[] data) where T : struct
        {
            SetData(0, data, 0, data.Length);
        }

        public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            SetData(0, data, startIndex, elementCount);
        }

        public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount) where T : struct
        {
            ResourceData.Copy(m_Data, offsetInBytes, 0, data, startIndex, elementCount, true);
        }
    }

    public class DynamicIndexBuffer : IndexBuffer
    {
        public DynamicIndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int elementCount, BufferUsage usage)
            : base(graphicsDevice, indexType, elementCount, usage)
        {
        }

        /// <summary>
        /// Nothing here lives in device memory, so the content is never lost.
        /// </summary>
        public bool IsContentLost
        {
            get { return false; }
        }
    }

    public class VertexDeclaration : GraphicsResource
    {
        private VertexElement[] m_Elements;

        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
            : base(graphicsDevice)
        {
            m_Elements = (VertexElement[])elements.Clone();
        }
    }

    public struct VertexElement
    {
        private short m_Stream;
        private short m_Offset;
        private VertexElementFormat m_ElementFormat;
        private VertexElementMethod m_ElementMethod;
        private VertexElementUsage m_ElementUsage;
        private byte m_UsageIndex;

        public VertexElement(short stream, short offset, VertexElementFormat elementFormat,
            VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
            m_Stream = stream;
            m_Offset = offset;
            m_ElementFormat = elementFormat;
            m_ElementMethod = elementMethod;
            m_ElementUsage = elementUsage;
            m_UsageIndex = usageIndex;
        }
    }
}
