using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using ExEngine.SceneGraph;
using ExEngine.Graphics;

namespace ExEngine
{
    public class ExContent : ExSingleton<ExContent>
    {
        #region Inner Class
        /// <summary>
        /// Exposes ReadAsset so a file can be read without going through the ContentManager cache.
        /// </summary>
        public class ExContentManager : ContentManager
        {
            public ExContentManager(IServiceProvider serviceProvider)
                : base(serviceProvider)
            { }

            public T LoadFromFile<T>(string assetName)
            {
                // Bypasses the cache: every call reads the asset again and returns a new instance.
                return base.ReadAsset<T>(assetName, null);
            }
        }
        #endregion

        /// <summary>
        /// Cache of the first loaded instance per asset name; later loads return clones of it.
        /// </summary>
        Dictionary<string, ExNode> nodes = new Dictionary<string, ExNode>();
        /// <summary>
        /// Effects from both the file content manager and the embedded resources share this one
        /// table, so an embedded and a file asset with the same name collide.
        /// </summary>
        Dictionary<string, Effect> effects = new Dictionary<string, Effect>();

        ExContentManager content;
        ResourceContentManager resourceContent;

        #region Properties
        public string RootDirectory
        {
            get { return this.content.RootDirectory; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Initializes the custom content manager.
        /// This should be called in the game constructor only
        /// yet not not be called when calling Content.Unload()
        /// </summary>
        /// <param name="game">THe ExGame that content will be set in.</param>
        public void Initialize(ExGame game)
        {
            // Replaces the game's own content manager, so every later game.Content load goes
            // through this class.
            this.content = new ExContentManager(game.Content.ServiceProvider);
            game.Content = content;
            resourceContent = new ResourceContentManager(game.Services, ExEngineResource.ResourceManager);

            this.content.RootDirectory = "Content";
        }

        #region Normal Load
        /// <summary>
        /// Loads an asset that has been processed by the Content Pipeline. Reference
        /// page code samples for examples.
        /// </summary>
        /// <param name="assetName">Asset name, relative to the loader root directory</param>
        /// <returns>The loaded asset</returns>
        public T Load<T>(string assetName)
        {
            // Scene nodes are routed through the node cache so each caller after the first gets
            // its own clone.
            if (typeof(T) == typeof(ExModelNode))
                return this.Load<T, ExModelNode>(assetName);

            if (typeof(T) == typeof(ExActorNode))
                return this.Load<T, ExActorNode>(assetName);

            return this.content.Load<T>(assetName);
        }

        /// <summary>
        /// With newCopy false the cached instance is shared, so parameter changes affect every user
        /// of that effect.
        /// </summary>
        public Effect LoadEffect(string assetName, bool newCopy)
        {
            Effect effect;
            if (this.effects.TryGetValue(assetName, out effect))
            {
                // The first load is never cloned, even when newCopy is true; only later requests
                // get a fresh copy.
                if (newCopy)
                    effect = effect.Clone(ExGraphics.Instance.GraphicsDevice);
            }
            else
            {
                effect = content.Load<Effect>(assetName);
                this.effects[assetName] = effect;
            }

            return effect;
        }

        public T LoadFromFile<T>(string assetName)
        {
            return this.content.LoadFromFile<T>(assetName);
        }
        #endregion

        /// <summary>
        /// Unload the contents and content manager
        /// without unloading the content manager itself.
        /// You should use this method instead of the one
        /// built into ContentManager
        /// </summary>
        public void Unload()
        {
            // The caches are cleared together with the manager so no entry refers to an unloaded
            // asset.
            this.content.Unload();
            this.nodes.Clear();
            this.effects.Clear();
        }

        /// <summary>
        /// The method which loads nodes from file.
        /// </summary>
        /// <typeparam name="T">The type of to return</typeparam>
        /// <typeparam name="U">The type of the node to query for cloning</typeparam>
        /// <param name="assetName">The name of the node or file from which
        /// to load the children</param>
        /// <returns>The desired type</returns>
        private T Load<T, U>(string assetName)
            where U : ExNode
        {
            // The first caller receives the cached instance itself, not a copy, so changes it
            // makes show up in every later clone.
            ExNode value = null;
            if (!this.nodes.TryGetValue(assetName, out value))
            {
                // insert copy of node_root into table
                value = this.content.Load<U>(assetName);
                this.nodes[assetName] = value;

                // return current node
                return (T)(object)value;
            }

            // Clone is taken from the cached node, so later loads never reread the file.
            return (T)(object)value.Clone();
        }

        internal Texture2D LoadEmbeddedTexture2D(string assetName)
        {
            return this.resourceContent.Load<Texture2D>(assetName);
        }

        internal Effect LoadEmbeddedEffect(string assetName, bool newCopy)
        {
            return this.LoadEmbeddedEffectInternal(assetName, newCopy);
        }

        /// <summary>
        /// Same caching rules as LoadEffect, but loads from the embedded resource manager.
        /// </summary>
        private Effect LoadEmbeddedEffectInternal(string assetName, bool newCopy)
        {
            Effect effect;
            if (this.effects.TryGetValue(assetName, out effect))
            {
                if (newCopy)
                    effect = effect.Clone(ExGraphics.Instance.GraphicsDevice);
            }
            else
            {
                effect = resourceContent.Load<Effect>(assetName);
                this.effects[assetName] = effect;
            }

            return effect;
        }

        internal ExSpriteFont LoadDefaultFont()
        {
            return this.resourceContent.Load<ExSpriteFont>("Arialtexture");
        }

        internal SpriteFont LoadDefaultSpriteFont()
        {
            return this.resourceContent.Load<SpriteFont>("Arial");
        }
        #endregion
    }
}
