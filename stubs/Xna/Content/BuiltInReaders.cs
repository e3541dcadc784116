// Stand-in for XNA 3.1's built-in content type readers (Texture2D, TextureCube, Effect, buffers, SpriteFont, TimeSpan), written from the project's calls; values as in ContentReader.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    internal class Texture2DReader : ContentTypeReader<Texture2D>
    {
        protected internal override Texture2D Read(ContentReader input, Texture2D existingInstance)
        {
            // Loads the texture named in the asset through the content manager; XNA's reader reads
            // its format, size and pixels from the asset.
            return input.ContentManager.Load<Texture2D>(input.ReadString());
        }

        /// <summary>
        /// A texture from a PNG: its size, and for a Texture2D its pixels.
        /// </summary>
        internal static Texture FromImage(GraphicsDevice device, Stream stream, bool cube)
        {
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(stream))
            {
                int width = bitmap.Width;
                int height = bitmap.Height;
                if (cube)
                    return new TextureCube(device, width, 1, TextureUsage.None, SurfaceFormat.Color);

                System.Drawing.Imaging.BitmapData bits = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height),
                    System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                int[] argb = new int[width * height];
                for (int row = 0; row < height; row++)
                    Marshal.Copy(bits.Scan0 + row * bits.Stride, argb, row * width, width);
                bitmap.UnlockBits(bits);

                Color[] pixels = new Color[argb.Length];
                for (int i = 0; i < argb.Length; i++)
                    pixels[i] = new Color((byte)(argb[i] >> 16), (byte)(argb[i] >> 8), (byte)argb[i], (byte)(argb[i] >> 24));
                Texture2D texture = new Texture2D(device, width, height, 0, TextureUsage.None, SurfaceFormat.Color);
                texture.SetData(pixels);
                return texture;
            }
        }
    }

    internal class TextureCubeReader : ContentTypeReader<TextureCube>
    {
        protected internal override TextureCube Read(ContentReader input, TextureCube existingInstance)
        {
            return input.ContentManager.Load<TextureCube>(input.ReadString());
        }
    }

    internal class EffectReader : ContentTypeReader<Effect>
    {
        protected internal override Effect Read(ContentReader input, Effect existingInstance)
        {
            // The asset's text goes in as UTF-8 bytes; XNA's reader passes compiled effect code.
            return new Effect(input.GraphicsDevice, Encoding.UTF8.GetBytes(input.ReadString()), CompilerOptions.None, null);
        }
    }

    internal class VertexBufferReader : ContentTypeReader<VertexBuffer>
    {
        protected internal override VertexBuffer Read(ContentReader input, VertexBuffer existingInstance)
        {
            // Only the size is read, leaving the buffer empty; XNA's reader also fills in the
            // vertex data.
            return new VertexBuffer(input.GraphicsDevice, input.ReadInt32(), BufferUsage.WriteOnly);
        }
    }

    internal class IndexBufferReader : ContentTypeReader<IndexBuffer>
    {
        protected internal override IndexBuffer Read(ContentReader input, IndexBuffer existingInstance)
        {
            // Fixed 16-bit indices and no data, where XNA's reader reads both.
            return new IndexBuffer(input.GraphicsDevice, input.ReadInt32(), BufferUsage.WriteOnly, IndexElementSize.SixteenBits);
        }
    }

    internal class VertexDeclarationReader : ContentTypeReader<VertexDeclaration>
    {
        protected internal override VertexDeclaration Read(ContentReader input, VertexDeclaration existingInstance)
        {
            VertexElement[] elements = new VertexElement[input.ReadInt32()];
            for (int i = 0; i < elements.Length; i++)
            {
                string[] v = input.ReadValues(6);
                elements[i] = new VertexElement(short.Parse(v[0], CultureInfo.InvariantCulture),
                    short.Parse(v[1], CultureInfo.InvariantCulture),
                    (VertexElementFormat)Enum.Parse(typeof(VertexElementFormat), v[2]),
                    (VertexElementMethod)Enum.Parse(typeof(VertexElementMethod), v[3]),
                    (VertexElementUsage)Enum.Parse(typeof(VertexElementUsage), v[4]),
                    byte.Parse(v[5], CultureInfo.InvariantCulture));
            }
            return new VertexDeclaration(input.GraphicsDevice, elements);
        }
    }

    internal class TimeSpanReader : ContentTypeReader<TimeSpan>
    {
        protected internal override TimeSpan Read(ContentReader input, TimeSpan existingInstance)
        {
            return TimeSpan.Parse(input.ReadString().Trim(), CultureInfo.InvariantCulture);
        }
    }

    internal class SpriteFontReader : ContentTypeReader<SpriteFont>
    {
        protected internal override SpriteFont Read(ContentReader input, SpriteFont existingInstance)
        {
            Texture2D texture = input.ReadObject<Texture2D>();
            List<Rectangle> glyphs = ReadList(input, ReadRectangle);
            List<Rectangle> cropping = ReadList(input, ReadRectangle);
            List<char> characters = ReadList(input, delegate(ContentReader r) { return (char)r.ReadInt32(); });
            int lineSpacing = input.ReadInt32();
            float spacing = input.ReadSingle();
            List<Vector3> kerning = ReadList(input, delegate(ContentReader r) { return r.ReadVector3(); });
            string defaultCharacter = input.ReadString().Trim();
            return new SpriteFont(texture, glyphs, cropping, characters, lineSpacing, spacing, kerning,
                defaultCharacter == "null" ? (char?)null : (char)int.Parse(defaultCharacter, CultureInfo.InvariantCulture));
        }

        private static List<T> ReadList<T>(ContentReader input, Func<ContentReader, T> readItem)
        {
            int count = input.ReadInt32();
            List<T> list = new List<T>(count);
            for (int i = 0; i < count; i++)
                list.Add(readItem(input));
            return list;
        }

        private static Rectangle ReadRectangle(ContentReader input)
        {
            string[] v = input.ReadValues(4);
            return new Rectangle(int.Parse(v[0], CultureInfo.InvariantCulture), int.Parse(v[1], CultureInfo.InvariantCulture),
                int.Parse(v[2], CultureInfo.InvariantCulture), int.Parse(v[3], CultureInfo.InvariantCulture));
        }
    }
}
