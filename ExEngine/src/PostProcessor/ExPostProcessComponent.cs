#region Using directives

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine.Graphics;

#endregion

namespace ExEngine.PostProcessor
{
    /// <summary>
    /// The core class of the post processor.
    /// You can use this class as a base for your new post processing effects.
    /// </summary>
    public abstract class ExPostProcessComponent : ExPostProcessBase
    {
        #region Nested Types

        /// <summary>
        /// One texture this step reads, with the handler that keeps it current when another step
        /// publishes a new one under that name.
        /// </summary>
        class Requirement
        {
            public string Name;
            public Texture2D Texture;
            public Action<string, Texture2D> OnUpdate;
        }

        #endregion

        #region Instance data

        /// <summary>
        /// Searched by name in a linear scan. Require keeps names unique, so the first match is the
        /// only match.
        /// </summary>
        ExCollection<Requirement> requires = new ExCollection<Requirement>();

        #endregion

        /// <summary>
        /// Flag to indicate that the scene texture needs to be updated
        /// before proceeding with this post processing step.
        /// </summary>
        private bool updateSceneTexture = false;

        /// <summary>
        /// Sets the screen texture update flag. Use this to require a screen texture
        /// update before this post processing step is executed. 
        /// </summary>
        public bool UpdateSceneTexture
        {
            get { return updateSceneTexture; }
            set 
            {
                // The manager keeps a count rather than a flag, so every set to true adds one and
                // every set to false takes one away. The count moves even when the value does not
                // change.
                if (value) ExPostProcessManager.Instance.IncrementUpdateSceneTexture();
                else ExPostProcessManager.Instance.DecrementUpdateSceneTexture();

                updateSceneTexture = value;
            }
        }

        /// <summary>
        /// Width of the output of the post process effect. If left
        /// to 0, the width of the backbuffer will be used 
        /// </summary>
        protected int outputWidth;

        /// <summary>
        /// Height of the output of the post process effect. If left
        /// to 0, the height of the backbuffer will be used
        /// </summary>
        protected int outputHeight;

        /// <summary>
        /// Format of the output of the post process effect. If left
        /// to SurfaceFormat.Unknown, the backbuffer format will be used
        /// </summary>
        protected SurfaceFormat outputFormat;

        /// <summary>
        /// The blend mode of this step
        /// </summary>
        private SpriteBlendMode blendMode;

        /// <summary>
        /// The sorting mode of this step
        /// </summary>
        private SpriteSortMode sortMode;

        /// <summary>
        /// The save mode of this step
        /// </summary>
        private SaveStateMode saveMode;

        /// <summary>
        /// The effect that is applied to this post processing step
        /// </summary>
        Effect effect;
        
        /// <summary>
        /// The effect that is applied to this post processing step
        /// </summary>
        public Effect Effect
        {
            get { return effect; }
            set { effect = value; }
        }

        /// <summary>
        /// Flag used internally swap the current depth buffer
        /// </summary>
        private bool swapDepthBuffer = false;

        /// <summary>
        /// Flag used internally swap the current back buffer
        /// </summary>
        private bool swapBackBuffer = false;

        /// <summary>
        /// Flag indicating that the depth buffer needs to be updated
        /// </summary>
        private bool sendDepthBufferUpdate = false;

        /// <summary>
        /// Flag indicating that the back buffer needs to be updated
        /// </summary>
        private bool sendBackBufferUpdate = false;

        /// <summary>
        /// Constructor
        /// </summary>
        protected ExPostProcessComponent(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Returns the texture resource with the given name that this post processor 
        /// effect requires.
        /// </summary>
        /// <param name="textureName">The name of the texture resource</param>
        /// <returns>The required texture, or null if the texture is not required</returns>   
        public Texture2D GetTexture(string textureName)
        {
            // Returns the latest texture received for this name. That may still be null if no
            // render target existed when Require ran and no update has arrived yet.
            for (int i = 0; i < requires.Count; ++i)
            {
                if (requires[i].Name == textureName)
                {
                    return requires[i].Texture;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true if this ppc component requires the given texture.
        /// </summary>
        /// <param name="textureName">name of the texture to test</param>
        /// <returns>True if this component requires the given texture</returns>
        public bool DoesRequire(string textureName)
        {
            for (int i = 0; i < requires.Count; ++i)
            {
                if (requires[i].Name == textureName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Requires a texture to be passed into this ppc component.
        /// This will cause this component to receive update messages
        /// every time the target texture is updated.
        /// </summary>
        /// <param name="textureName">name of the texture required</param>
        public void Require(string textureName)
        {
            // A repeated Require is a no-op, so each name gets only one handler on the messenger.
            if (!DoesRequire(textureName))
            {
                ExRenderTarget renderTarget = ExGraphics.Instance.GetRenderTarget(textureName);

                Requirement req = new Requirement();
                req.Name = textureName;
                // Starts from the render target's current contents, if one exists, so the step has
                // an input before the first update message arrives.
                req.Texture = renderTarget != null ? renderTarget.RenderTarget.GetTexture() : null;
                req.OnUpdate = new Action<string, Texture2D>(OnUpdateTexture);
                requires.Add(req);

                // The message name is "PPUpdateMsg_" plus the texture name. ValidateState sends it
                // under that same pattern, and RemoveRequirement must unregister under it.
                ExMessenger.Instance.Register<string, Texture2D>("PPUpdateMsg_" + textureName, req.OnUpdate);
            }
        }

        /// <summary>
        /// Removes a texture requirement. The ppc component will no longer receive
        /// update messages for the given texture. 
        /// </summary>
        /// <param name="textureName">name of the texture</param>
        /// <returns>True if the texture is successfully removed</returns>
        public bool RemoveRequirement(string textureName)
        {
            for (int i = 0; i < requires.Count; ++i)
            {
                if (requires[i].Name == textureName)
                {
                    // The delegate is kept before RemoveAt so that the very instance registered in
                    // Require is the one unregistered.
                    Action<string, Texture2D> onUpdate = requires[i].OnUpdate;
                    requires.RemoveAt(i);
                    ExMessenger.Instance.UnRegister<string, Texture2D>("PPUpdateMsg_" + textureName, onUpdate);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Private event handler for handling texture updates. This will update
        /// the required texture in the ppc component.
        /// </summary>
        /// <param name="updateMessage">requesting message</param>
        /// <param name="texture">updated texture</param>
        private void OnUpdateTexture(string updateMessage, Texture2D texture)
        {
            for (int i = 0; i < requires.Count; ++i)
            {
                // Matches on a substring of the message, not the whole string. The first
                // requirement whose name appears in the message takes the texture. For example,
                // "Buffer" would also match "PPUpdateMsg_BackBuffer".
                if (updateMessage.Contains(requires[i].Name))
                {
                    requires[i].Texture = texture;
                    break;
                }
            }     
        }

        /// <summary>
        /// Outputs this postprocessor component to the scene's depth buffer.
        /// </summary>
        /// <returns>The depth buffer RenderTarget</returns>
        protected RenderTarget2D OutputToDepthBuffer()
        {
            // The update flag is set on both paths, so ValidateState always announces the new
            // depth contents to the other steps.
            sendDepthBufferUpdate = true;
            Texture2D depthBuffer = GetTexture("DepthBuffer");

            if (depthBuffer != null)
            {
                // When this step itself reads the depth buffer, it cannot render into it at the
                // same time. It draws into a spare target of the same size and format instead, and
                // ValidateState swaps that target in afterwards.
                swapDepthBuffer = true;
                OutputTexture = ExPostProcessManager.Instance.RequestRenderTarget(
                    depthBuffer.Width, depthBuffer.Height, depthBuffer.Format);
            }
            else
            {
                OutputTexture = ExGraphics.Instance.GetRenderTarget("DepthBuffer").RenderTarget;
            }

            return OutputTexture;
        }

        /// <summary>
        /// Outputs this postprocessor component to the scene's back buffer.
        /// </summary>
        /// <returns>The back buffer RenderTarget</returns>
        protected RenderTarget2D OutputToBackBuffer()
        {
            // The final step writes straight to the device backbuffer. No target is requested, no
            // swap happens, and no update is sent.
            if (IsFinal)
            {
                OutputTexture = null; // output to the actual backbuffer
            }
            else
            {
                sendBackBufferUpdate = true;
                Texture2D backBuffer = GetTexture("BackBuffer");

                if (backBuffer != null)
                {
                    // Same reason as the depth path: reading and writing the shared back buffer
                    // texture at once is avoided by drawing into a matching spare target and
                    // swapping later.
                    swapBackBuffer = true;
                    OutputTexture = ExPostProcessManager.Instance.RequestRenderTarget(
                        backBuffer.Width, backBuffer.Height, backBuffer.Format);
                }
                else
                {
                    OutputTexture = ExGraphics.Instance.GetRenderTarget("BackBuffer").RenderTarget;
                }
            }

            return OutputTexture;
        }

        /// <summary>
        /// Outputs a postprocessor component to texture of the given size and format.
        /// </summary>
        /// <param name="width">The width of the output texture</param>
        /// <param name="height">The height of the output texture</param>
        /// <param name="format">The surface format of the output texture</param>
        /// <returns>The texture render target</returns>
        protected RenderTarget2D OutputToTexture(int width, int height, SurfaceFormat format)
        {
            // The target comes from the manager's pool. ValidateState hands the input back to that
            // pool once the draw is done.
            OutputTexture = ExPostProcessManager.Instance.RequestRenderTarget(width, height, format);
            return OutputTexture;
        }

        /// <summary>
        /// This method draws a fullscreen quad using an effect with the given texture rendering 
        /// into the given render target, or into the backbuffer if this is the final step.
        /// </summary>
        /// <param name="texture">A texture which to render</param>
        /// <param name="renderTarget">A RenderTarget2D object to render into</param>
        /// <param name="effect">An effect which will be applied to the texture</param>
        protected bool DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget, Effect effect, Color color)
        {
            // Returns true when the result went into renderTarget, and false when it went to the
            // screen. In the screen case renderTarget is not bound.
            if (!IsFinal)
            {
                // draw to render target
                ExGraphics.Instance.SetRenderTarget(0, renderTarget);
                // The target is unbound right after the draw, so its texture can be read by the
                // next step.
                DrawFullscreenQuad(texture, renderTarget.Width, renderTarget.Height, effect, color);
                ExGraphics.Instance.SetRenderTarget(0, null);
                ValidateState(texture, renderTarget);

                return true;
            }
            else
            {
                // draw to backbuffer
                PresentationParameters pp = ExGraphics.Instance.GraphicsDevice.PresentationParameters;
                // The quad is sized from the presentation parameters, because no render target is
                // bound here.
                DrawFullscreenQuad(texture, pp.BackBufferWidth, pp.BackBufferHeight, effect, color);
                ValidateState(texture, renderTarget);

                return false;
            }
        }

        /// <summary>
        /// This method draws a fullscreen quad using an effect with the given texture.
        /// </summary>
        /// <param name="texture">A texture for rendering</param>
        /// <param name="width">Width of the resulting image</param>
        /// <param name="height">Height of the resulting image</param>
        /// <param name="effect">An effect which will be applied to the texture</param>
        protected void DrawFullscreenQuad(Texture2D texture, int width,
            int height, Effect effect, Color color)
        {
            SpriteBatch spriteBatch = ExGraphics.Instance.SpriteBatch;

            // The sprite batch is begun before the effect so that the effect's pass is active when
            // the batch flushes at End.
            spriteBatch.Begin(blendMode, sortMode, saveMode);

            // enable the effect if there is one
            if (effect != null)
            {
                effect.Begin();
                // Only pass 0 of the current technique is applied. Effects with more passes get
                // only their first.
                effect.CurrentTechnique.Passes[0].Begin();
            }

            spriteBatch.Draw(texture, new Rectangle(0, 0, width, height), color);

            spriteBatch.End();

            if (effect != null)
            {
                // The pass and effect are ended only after spriteBatch.End, because End is where
                // the queued quad is actually drawn.
                effect.CurrentTechnique.Passes[0].End();
                effect.End();
            }
        }

        /// <summary>
        /// Uses the render target for the given target.  
        /// </summary>
        /// <param name="texture">Input texture</param>
        /// <param name="renderTarget">Output texture, or render target</param>
        /// <param name="effect">Effect</param>
        protected void DrawFullscreenQuadUseRT(Texture2D texture, RenderTarget2D renderTarget, Effect effect, Color color)
        {
            GraphicsDevice graphicsDevice = ExGraphics.Instance.GraphicsDevice;
            // Unlike DrawFullscreenQuad with a target, this always draws into renderTarget, even
            // on the final step. It also passes the caller's color through.
            graphicsDevice.SetRenderTarget(0, renderTarget);

            DrawFullscreenQuad(texture, renderTarget.Width, renderTarget.Height, effect, color);


            graphicsDevice.SetRenderTarget(0, (RenderTarget2D)null);

            ValidateState(texture, renderTarget);
        }  

        /// <summary>
        /// Validates the internal state of the post processor component
        /// and swaps render targets.
        /// </summary>
        /// <param name="inputTexture">current input texture</param>
        /// <param name="outputRT">current output texture</param>
        protected void ValidateState(Texture2D inputTexture, RenderTarget2D outputRT)
        {
            // Runs after every draw. The input texture goes back to the pool, so callers must not
            // use it again after this step.
            ExPostProcessManager.Instance.ReleaseRenderTarget(inputTexture);

            // swap texture
            if (swapDepthBuffer)
            {
                // The freshly drawn target becomes the named scene buffer. The target it replaces
                // goes back to the manager in place of outputRT, so the pool stays balanced.
                RenderTarget2D outRT = ExGraphics.Instance.SwapRenderTarget("DepthBuffer", outputRT);
                ExPostProcessManager.Instance.SwapRenderTarget(outputRT, outRT);
                // The swap flags are one-shot, and each Output call sets them again. Depth is
                // checked first, so if both are set only the depth swap happens in this call.
                swapDepthBuffer = false;
                OutputTexture = outRT;
            }
            else if (swapBackBuffer)
            {
                RenderTarget2D outRT = ExGraphics.Instance.SwapRenderTarget("BackBuffer", outputRT);
                ExPostProcessManager.Instance.SwapRenderTarget(outputRT, outRT);
                swapBackBuffer = false;
                OutputTexture = outRT;
            }

            // send update messages
            if (sendBackBufferUpdate)
            {
                if (!IsFinal)
                {
                    // Handlers registered in Require receive this and replace their copy of the
                    // back buffer texture. The texture is taken from outputRT, the target just
                    // drawn.
                    ExMessenger.Instance.Send<string, Texture2D>(
                        "PPUpdateMsg_BackBuffer",
                        "PPUpdateMsg_BackBuffer",
                        outputRT.GetTexture());
                }
                // Cleared even on the final step, so a stale request cannot carry into the next
                // frame.
                sendBackBufferUpdate = false;
            }
            else if (sendDepthBufferUpdate)
            {
                if (!IsFinal)
                {
                    ExMessenger.Instance.Send<string, Texture2D>(
                        "PPUpdateMsg_DepthBuffer",
                        "PPUpdateMsg_DepthBuffer",
                        outputRT.GetTexture());
                }
                sendDepthBufferUpdate = false;
            }
        }
    }
}
