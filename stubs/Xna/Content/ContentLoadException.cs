// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Content.ContentLoadException, written from the project's calls.
using System;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message)
            : base(message)
        {
        }
    }
}
