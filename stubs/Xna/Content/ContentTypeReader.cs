// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Content.ContentTypeReader and ContentTypeReader<T>, written from the project's calls.
using System;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Reads one object of its target type from a ContentReader; found by its full type name (see ContentReader.cs).
    /// </summary>
    public abstract class ContentTypeReader
    {
        protected internal abstract object Read(ContentReader input, object existingInstance);
    }

    public abstract class ContentTypeReader<T> : ContentTypeReader
    {
        protected internal override object Read(ContentReader input, object existingInstance)
        {
            // A top-level asset gets default(T), so the game's struct readers fill a fresh value.
            return Read(input, existingInstance == null ? default(T) : (T)existingInstance);
        }

        protected internal abstract T Read(ContentReader input, T existingInstance);
    }
}
