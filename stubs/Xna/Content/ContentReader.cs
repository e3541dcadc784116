// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Content.ContentReader, written from the project's calls; it parses the text form below instead of .xnb.
//
// CONTENT TEXT FORMAT (the one place it is written down; content data follows it)
// - An asset `A\B\c` is the file `<RootDirectory>/A/B/c.txt` (`\` becomes `/`; a relative RootDirectory is taken from the
//   program's folder). For ResourceContentManager the asset is the resource named like the asset (byte[] holding UTF-8 text, or a string).
// - Lines that are empty, only spaces, or whose first non-space character is `#` are skipped everywhere.
// - The first line is the full type name of the asset's ContentTypeReader (e.g. `GarteRio.ConfigContentReader`,
//   `ExEngine.ContentReaders.ExTextureAtlasReader`; `Name, Assembly` also works). Then one value per line, in the order the
//   reader reads them. Numbers use the invariant culture (`.` decimal point).
//   ReadString             the whole line, as it is (no trimming)
//   ReadInt32, ReadUInt16  one integer                     ReadSingle, ReadDouble  one number
//   ReadBoolean            `true` or `false`
//   ReadVector2/3/4        2/3/4 numbers on one line, space-separated (X Y Z W)
//   ReadQuaternion         4 numbers: X Y Z W
//   ReadMatrix             16 numbers on one line, row by row: M11 M12 M13 M14 M21 ... M44
//   ReadObject<T>, ReadSharedResource<T>
//                          a line with the nested object's reader full type name, or `null` (ReadObject gives null /
//                          default, ReadSharedResource calls nothing), then that reader's values. A shared resource is read
//                          in place, like ReadObject, and handed to its fixup at once.
// - Built-in readers (namespace Microsoft.Xna.Framework.Content) and their values:
//   Texture2DReader        one line: the asset name of a texture, loaded through the same ContentManager (cached, shared).
//                          A texture asset `X` with no `X.txt` is the image `X.png` (for resources: a byte[] holding a PNG);
//                          its width, height and pixels make the Texture2D (TextureCube: the width is the cube's size).
//   TextureCubeReader      one line: the asset name of a texture (as above), loaded as a TextureCube.
//   EffectReader           one line: the effect's name (the stand-in Effect is made from its UTF-8 bytes).
//   VertexBufferReader     Int32 size in bytes (vertex count * stride); the buffer starts zero-filled.
//   IndexBufferReader      Int32 size in bytes of 16-bit indices (index count * 2); the buffer starts zero-filled.
//   VertexDeclarationReader Int32 element count, then per element one line of 6 values, the VertexElement constructor's:
//                          stream offset format method usage usageIndex; enums by name or number, e.g. `0 0 Vector3 Default Position 0`.
//   TimeSpanReader         one line, TimeSpan invariant form `[d.]hh:mm:ss[.fffffff]`, e.g. `00:00:01.5`.
//   SpriteFontReader       ReadObject<Texture2D> (so: a Texture2DReader line, then the png's asset name);
//                          glyph rectangles: count line, then per glyph `x y width height`;
//                          cropping rectangles: count line, then `x y width height` each;
//                          characters: count line, then each character's code as a number (32 for space);
//                          Int32 line spacing; Single spacing;
//                          kerning: count line, then one Vector3 per character;
//                          default character: its code, or `null`.
// - A missing asset throws ContentLoadException `Error loading "<asset>". File not found.`; a malformed value throws
//   ContentLoadException naming the asset and the line.
using System;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public sealed class ContentReader : IDisposable
    {
        private static readonly char[] Separators = { ' ', '\t' };

        private readonly ContentManager m_ContentManager;
        private readonly TextReader m_Text;
        private readonly string m_AssetName;
        private readonly Action<IDisposable> m_RecordDisposableObject;
        private int m_LineNumber;

        internal ContentReader(ContentManager contentManager, Stream stream, string assetName,
            Action<IDisposable> recordDisposableObject)
        {
            m_ContentManager = contentManager;
            m_Text = new StreamReader(stream);
            m_AssetName = assetName;
            m_RecordDisposableObject = recordDisposableObject;
        }

        internal ContentManager ContentManager
        {
            get { return m_ContentManager; }
        }

        internal GraphicsDevice GraphicsDevice
        {
            get { return m_ContentManager.GraphicsDevice; }
        }

        internal T ReadAsset<T>()
        {
            try
            {
                return ReadObject<T>();
            }
            catch (FormatException e)
            {
                throw Error(e.Message);
            }
            catch (OverflowException e)
            {
                throw Error(e.Message);
            }
        }

        public string ReadString()
        {
            string line;
            do
            {
                line = m_Text.ReadLine();
                m_LineNumber++;
                if (line == null)
                    throw Error("unexpected end of the asset");
            }
            while (line.Trim().Length == 0 || line.TrimStart()[0] == '#');
            return line;
        }

        public int ReadInt32()
        {
            return int.Parse(ReadString().Trim(), CultureInfo.InvariantCulture);
        }

        public ushort ReadUInt16()
        {
            return ushort.Parse(ReadString().Trim(), CultureInfo.InvariantCulture);
        }

        public bool ReadBoolean()
        {
            return bool.Parse(ReadString().Trim());
        }

        public float ReadSingle()
        {
            return float.Parse(ReadString().Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public double ReadDouble()
        {
            return double.Parse(ReadString().Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public Vector2 ReadVector2()
        {
            float[] v = ReadNumbers(2);
            return new Vector2(v[0], v[1]);
        }

        public Vector3 ReadVector3()
        {
            float[] v = ReadNumbers(3);
            return new Vector3(v[0], v[1], v[2]);
        }

        public Vector4 ReadVector4()
        {
            float[] v = ReadNumbers(4);
            return new Vector4(v[0], v[1], v[2], v[3]);
        }

        public Quaternion ReadQuaternion()
        {
            float[] v = ReadNumbers(4);
            return new Quaternion(v[0], v[1], v[2], v[3]);
        }

        public Matrix ReadMatrix()
        {
            float[] v = ReadNumbers(16);
            Matrix m = new Matrix();
            m.M11 = v[0]; m.M12 = v[1]; m.M13 = v[2]; m.M14 = v[3];
            m.M21 = v[4]; m.M22 = v[5]; m.M23 = v[6]; m.M24 = v[7];
            m.M31 = v[8]; m.M32 = v[9]; m.M33 = v[10]; m.M34 = v[11];
            m.M41 = v[12]; m.M42 = v[13]; m.M43 = v[14]; m.M44 = v[15];
            return m;
        }

        public T ReadObject<T>()
        {
            string readerName = ReadString().Trim();
            if (readerName == "null")
                return default(T);

            Type type = Type.GetType(readerName);
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (type != null)
                    break;
                type = assembly.GetType(readerName);
            }
            if (type == null)
                throw Error("no ContentTypeReader named " + readerName);

            ContentTypeReader reader = (ContentTypeReader)Activator.CreateInstance(type, true);
            object value = reader.Read(this, null);
            IDisposable disposable = value as IDisposable;
            if (disposable != null && m_RecordDisposableObject != null)
                m_RecordDisposableObject(disposable);
            return (T)value;
        }

        public void ReadSharedResource<T>(Action<T> fixup)
        {
            T value = ReadObject<T>();
            if (value != null)
                fixup(value);
        }

        /// <summary>
        /// One line of exactly count space-separated values.
        /// </summary>
        internal string[] ReadValues(int count)
        {
            string[] values = ReadString().Split(Separators, StringSplitOptions.RemoveEmptyEntries);
            if (values.Length != count)
                throw Error(count + " values expected on one line, found " + values.Length);
            return values;
        }

        private float[] ReadNumbers(int count)
        {
            string[] values = ReadValues(count);
            float[] numbers = new float[count];
            for (int i = 0; i < count; i++)
                numbers[i] = float.Parse(values[i], NumberStyles.Float, CultureInfo.InvariantCulture);
            return numbers;
        }

        private ContentLoadException Error(string message)
        {
            return new ContentLoadException("Error loading \"" + m_AssetName + "\", line " + m_LineNumber + ": " + message);
        }

        public void Dispose()
        {
            m_Text.Dispose();
        }
    }
}
