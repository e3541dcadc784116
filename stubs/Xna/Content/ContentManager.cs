// Stand-in for XNA 3.1's Microsoft.Xna.Framework.Content.ContentManager, written from the project's calls; assets are the text form in ContentReader.cs.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager : IDisposable
    {
        private readonly IServiceProvider m_ServiceProvider;
        private string m_RootDirectory = string.Empty;
        private readonly Dictionary<string, object> m_LoadedAssets = new Dictionary<string, object>();
        private readonly List<IDisposable> m_DisposableAssets = new List<IDisposable>();

        public ContentManager(IServiceProvider serviceProvider)
        {
            m_ServiceProvider = serviceProvider;
        }

        public string RootDirectory
        {
            get { return m_RootDirectory; }
            set { m_RootDirectory = value; }
        }

        public IServiceProvider ServiceProvider
        {
            get { return m_ServiceProvider; }
        }

        internal GraphicsDevice GraphicsDevice
        {
            get
            {
                IGraphicsDeviceService service = (IGraphicsDeviceService)m_ServiceProvider.GetService(typeof(IGraphicsDeviceService));
                return service == null ? null : service.GraphicsDevice;
            }
        }

        /// <summary>
        /// The first load of a name reads the asset; later loads of that name return the same object until Unload.
        /// </summary>
        public virtual T Load<T>(string assetName)
        {
            object asset;
            if (m_LoadedAssets.TryGetValue(assetName, out asset))
                return (T)asset;

            T result = ReadAsset<T>(assetName, m_DisposableAssets.Add);
            m_LoadedAssets[assetName] = result;
            return result;
        }

        public virtual void Unload()
        {
            foreach (IDisposable disposable in m_DisposableAssets)
                disposable.Dispose();
            m_DisposableAssets.Clear();
            m_LoadedAssets.Clear();
        }

        public void Dispose()
        {
            Unload();
        }

        /// <summary>
        /// Reads the asset every time, without the cache: its text form, else (textures) its image.
        /// </summary>
        protected T ReadAsset<T>(string assetName, Action<IDisposable> recordDisposableObject)
        {
            Stream stream = OpenStream(assetName, ".txt");
            if (stream != null)
            {
                using (ContentReader input = new ContentReader(this, stream, assetName, recordDisposableObject))
                    return input.ReadAsset<T>();
            }

            stream = OpenStream(assetName, ".png");
            if (stream == null)
                throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.");
            using (stream)
            {
                Texture texture = Texture2DReader.FromImage(GraphicsDevice, stream, typeof(T) == typeof(TextureCube));
                if (recordDisposableObject != null)
                    recordDisposableObject(texture);
                return (T)(object)texture;
            }
        }

        /// <summary>
        /// The asset's file with the given extension, or null when there is none.
        /// </summary>
        internal virtual Stream OpenStream(string assetName, string extension)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, m_RootDirectory,
                assetName.Replace('\\', '/') + extension);
            return File.Exists(path) ? File.OpenRead(path) : null;
        }
    }
}
