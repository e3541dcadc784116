using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace ExEngine
{
    /// <summary>
    /// Holds delegate types only; the viewport handler receives the viewport by ref, so a handler
    /// can change the caller's value.
    /// </summary>
    public class ExDelegates
    {
        /// <summary>
        /// The private constructor prevents instances, since this type only holds nested delegate
        /// types.
        /// </summary>
        private ExDelegates() { }

        /// <summary>
        /// Back buffer resolve event handler
        /// </summary>
        public delegate void BackBufferResolveEventHandler(ResolveTexture2D resolveTexture);

        /// <summary>
        /// Depth buffer event handler to resolve depth buffer
        /// </summary>
        /// <param name="depthBuffer"></param>
        public delegate void DepthBufferResolveEventHandler(Texture2D depthBuffer);

        /// <summary>
        /// When user modify screen window size, this event will be invoked.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public delegate void WindowSizeChangedEventHandler(int width, int height);

        /// <summary>
        /// Effect update event handler
        /// </summary>
        /// <param name="gameTime"></param>
        public delegate void EffectUpdateEventHandler(GameTime gameTime);

        /// <summary>
        /// Render a group with priorities.
        /// </summary>
        /// <param name="sender"></param>
        public delegate void RenderGroupPriorityEventHandler(ExFunctionPass sender);

        /// <summary>
        /// When the viewport changed, this event is excuted.
        /// </summary>
        /// <param name="viewport"></param>
        public delegate void ViewportChangedEventHandler(ref Viewport viewport);

        /// <summary>
        /// Add game effect with up-to-date render-target as a texture parameter
        /// </summary>
        public delegate void UpdateSceneEventHandler(Texture2D texture);
    }
}
