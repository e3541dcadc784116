// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Content.ResourceContentManager, written from the project's calls.
using System;
using System.IO;
using System.Resources;
using System.Text;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Loads assets from a ResourceManager: the resource named like the asset holds its text form (byte[] or string),
    /// or a PNG image (byte[]) for a texture.
    /// </summary>
    public class ResourceContentManager : ContentManager
    {
        private readonly ResourceManager m_Resource;

        public ResourceContentManager(IServiceProvider servicesProvider, ResourceManager resource)
            : base(servicesProvider)
        {
            m_Resource = resource;
        }

        internal override Stream OpenStream(string assetName, string extension)
        {
            object value = m_Resource.GetObject(assetName);
            byte[] bytes = value is string ? Encoding.UTF8.GetBytes((string)value) : value as byte[];
            if (bytes == null)
                return null;

            bool image = bytes.Length > 3 && bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
            return image == (extension == ".png") ? new MemoryStream(bytes) : null;
        }
    }
}
