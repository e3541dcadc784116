/*
 * Debug helpers that write a texture or the current back buffer to a fixed file in the working
 * directory, then launch an external viewer process with an argument string describing the dump.
 * Colour dumps are saved as PNG. Half-float and float dumps reuse the same file name but are
 * written as raw binary: a header of width, height and component count, followed by 32-bit floats.
 * Every public method carries Conditional DEBUG, so calls to them are removed from builds without
 * that symbol.
 */
using System;
using System.Diagnostics;
using System.IO;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

using ExEngine.Graphics;

namespace ExEngine
{
    public class ExImageDebugger
    {
        static string ImageDumpFilename = "exdebug.png";
        static ImageFileFormat ImageDumpFormat = ImageFileFormat.Png;

        /// <summary>
        /// Dumps the back buffer of the current rendertarget to hard drive, starts the image debugger, and loads the saved image.
        /// </summary>
        [Conditional("DEBUG")]
        public static void ImdebugScreen()
        {
            Viewport viewport = ExGraphics.Instance.GraphicsDevice.Viewport;

            // The resolve texture matches the viewport size, with one mip level and Color format,
            // so the dump is 8-bit RGBA.
            ResolveTexture2D resolveTexture = new ResolveTexture2D(ExGraphics.Instance.GraphicsDevice,
                viewport.Width, viewport.Height, 1, SurfaceFormat.Color);
            ExGraphics.Instance.GraphicsDevice.ResolveBackBuffer(resolveTexture);
            resolveTexture.Save(ImageDumpFilename, ImageDumpFormat);

            string file = "imdebugLinker.exe";
            // For example, an 800 by 600 viewport produces the quoted argument rgba w=800 h=600.
            string args = String.Format("\"rgba w={0} h={1}\"",
                resolveTexture.Width, resolveTexture.Height);
            Process.Start(file, args);
        }

        [Conditional("DEBUG")]
        public static void ImdebugScreenf()
        {
            throw new Exception("ImdebugScreenf not yet implemented.");
        }

        [Conditional("DEBUG")]
        public static void ImdebugTexture(Texture2D texture)
        {
            texture.Save(ImageDumpFilename, ImageDumpFormat);

            string file = "imdebugLinker.exe";
            string args = String.Format("\"rgba w={0} h={1}\"",
                texture.Width, texture.Height);
            Process.Start(file, args);
        }

        [Conditional("DEBUG")]
        public static void ImdebugTextureh(Texture2D texture)
        {
            // The component count sizes the array. For example, a 4 by 2 HalfVector4 texture with
            // 4 components needs 32 HalfSingle elements.
            int components = ExUtility.SurfaceComponentCount(texture.Format);

            HalfSingle[] data = new HalfSingle[texture.Width * texture.Height * components];
            texture.GetData<HalfSingle>(data);

            Stream outStream = File.OpenWrite(ImageDumpFilename);
            BinaryWriter writer = new BinaryWriter(outStream);

            writer.Write(texture.Width);
            writer.Write(texture.Height);
            writer.Write(components);

            for (int i = 0; i < data.Length; i++)
                writer.Write(data[i].ToSingle());

            // The writer and stream are closed before the viewer starts, so the file is complete
            // when it is opened.
            writer.Close();
            outStream.Close();

            string file = "imdebugLinker.exe";
            string args = String.Format("\"{0} b=32f w={1} h={2}\" f",
                SurfaceToImdebugFormat(texture.Format), texture.Width, texture.Height);
            Process.Start(file, args);
        }

        [Conditional("DEBUG")]
        public static void ImdebugTexturef(Texture2D texture)
        {
            int components = ExUtility.SurfaceComponentCount(texture.Format);

            float[] data = new float[texture.Width * texture.Height * components];
            texture.GetData<float>(data);

            Stream outStream = File.OpenWrite(ImageDumpFilename);
            BinaryWriter writer = new BinaryWriter(outStream);

            writer.Write(texture.Width);
            writer.Write(texture.Height);
            writer.Write(components);

            for (int i = 0; i < data.Length; i++)
                writer.Write(data[i]);

            writer.Close();
            outStream.Close();

            string file = "imdebugLinker.exe";
            string args = String.Format("\"{0} b=32f w={1} h={2}\" f",
                SurfaceToImdebugFormat(texture.Format), texture.Width, texture.Height);
            Process.Start(file, args);

        }

        /// <summary>
        /// Maps the one-channel float formats to lum and the four-channel ones to rgba. Any other
        /// format throws, so the half and float dumps accept only these four formats.
        /// </summary>
        private static string SurfaceToImdebugFormat(SurfaceFormat surfaceFormat)
        {
            switch (surfaceFormat)
            {
                case SurfaceFormat.Single:
                case SurfaceFormat.HalfSingle:
                    return "lum";

                case SurfaceFormat.HalfVector4:
                case SurfaceFormat.Vector4:
                    return "rgba";

                default:
                    throw new Exception("Not supported!");
            }
        }
    }
}
