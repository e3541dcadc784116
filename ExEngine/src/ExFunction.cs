/*
 * Keeps two ordered lists of passes, one run per update and one per draw, and drives them each
 * frame from a single shared instance. Update walks the update passes in list order, skips hidden
 * ones, and hands each one its viewport camera's scene, or null when it has no viewport. Draw
 * resets render state and then runs the visible draw passes in order. It switches the render
 * target and the device viewport only when they differ from what is already set. When
 * post-processing needs a copy of the scene, the "screenRT" target is redirected into the
 * "BackBuffer" render texture, and that texture is broadcast after the last pass. lastRenderTarget
 * survives between frames, so a target that is still current is not set again.
 */
using System.Diagnostics;
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine.Graphics;
using ExEngine.Structure;
using ExEngine.PostProcessor;

namespace ExEngine
{
    /// <summary>
    /// 函数类。
    /// 包含所有待执行的个update和draw函数，并管理其执行顺序。
    /// </summary>
    public class ExFunction : ExSingleton<ExFunction>
    {
        /// <summary>
        /// 更新执行群
        /// </summary>
        private ExFunctionPassList updatePasses = new ExFunctionPassList();
        /// <summary>
        /// 绘制执行群
        /// </summary>
        private ExFunctionPassList drawPasses = new ExFunctionPassList();
        /// <summary>
        /// 暂停标识
        /// </summary>
        private bool pause = false;
        /// <summary>
        /// 上一个渲染目标
        /// </summary>
        private ExRenderTarget lastRenderTarget = null;

        /// <summary>
        /// 是否暂停
        /// </summary>
        public bool IsPaused
        {
            get { return pause; }
        }

        /// <summary>
        /// 更新执行群大小
        /// </summary>
        public int UpdatePassesCount
        {
            get { return updatePasses.Count; }
        }

        /// <summary>
        /// 绘制执行群大小
        /// </summary>
        public int DrawPassesCount
        {
            get { return drawPasses.Count; }
        }

        /// <summary>
        /// 暂停所有操作
        /// </summary>
        public void Pause()
        {
            // Only sets the flag reported by IsPaused; nothing else in this class reads it.
            pause = true;
        }

        /// <summary>
        /// 恢复
        /// </summary>
        public void Resume()
        {
            pause = false;
        }
        /// <summary>
        /// 执行全部更新函数
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(GameTime gameTime)
        {
            ExFunctionPass updatePass = null;

            // Passes run in the list's index order; where a pass lands is decided by
            // ExFunctionPassList.Add.
            for (int i = 0; i < updatePasses.Count; i++)
            {
                updatePass = updatePasses[i];
                if (!updatePass.Hide)
                {
                    // Update passes may have no viewport and then receive a null scene; a viewport
                    // must have a non-null Camera, or this line throws.
                    SceneGraph.ExNode scene = updatePass.Viewport == null ? null : updatePass.Viewport.Camera.Scene;
                    updatePass.Evaluate(gameTime, scene);
                }
            }
        }
        /// <summary>
        /// 执行全部绘制函数
        /// </summary>
        /// <param name="gameTime"></param>
        public void Draw(GameTime gameTime)
        {
            ExFunctionPass drawPass = null;
            ExRenderTarget rt = null;
            GraphicsDevice device = ExGraphics.Instance.GraphicsDevice;

            // Starts each frame's drawing from the render state that ResetRenderState establishes,
            // whatever the previous frame left behind.
            ExGraphics.Instance.ResetRenderState();
            // check if update scene texture and begins to draw
            bool updateSceneTexture = ExPostProcessManager.Instance.IsEnabled &&
                (ExPostProcessManager.Instance.UpdateSceneTexture || ExMessenger.Instance.GetRegistrantCount("PPUpdateMsg_BackBuffer") > 0);
            // Clearing lastRenderTarget makes the first visible pass set its target even if it
            // matches last frame's, so "screenRT" is redirected to BackBuffer this frame.
            if (updateSceneTexture)
            {
                lastRenderTarget = null;
            }
            ExRenderTexture outRT = null;
            for (int i = 0; i < drawPasses.Count; i++)
            {
                drawPass = drawPasses[i];

                if (!drawPass.Hide)
                {
                    // Unlike update passes, every visible draw pass needs a viewport with a render
                    // target; there is no null check here.
                    rt = drawPass.Viewport.RenderTarget;
                    // update rendertarget before drawing
                    if (lastRenderTarget != rt)
                    {
                        // Example: with capture on and passes A(screenRT), B(screenRT), C(other),
                        // A binds BackBuffer, B sees the same rt and sets nothing, and C binds its
                        // own target. A later screenRT pass is redirected again.
                        if (rt.Name == "screenRT" && updateSceneTexture != false)
                        {
                            // Note: after update backbuffer texture, reset to original screenrt again
                            outRT = ExGraphics.Instance.GetRenderTarget("BackBuffer") as ExRenderTexture;
                            ExGraphics.Instance.SetRenderTarget(0, outRT.RenderTarget);
                        }
                        else
                        {
                            rt.SetRenderTarget();
                        }

                        // Stores the logical target rt, not outRT, so the next comparison is made
                        // against the pass's own target even after a redirect.
                        lastRenderTarget = rt;
                    }                   

                    Viewport viewport = device.Viewport;
                    ExViewport exViewport = drawPass.Viewport;
                    // Viewport is a struct, so the copy is edited and assigned back; the
                    // assignment happens only when a field differs.
                    if (viewport.X != exViewport.X ||
                        viewport.Y != exViewport.Y ||
                        viewport.Width != exViewport.Width ||
                        viewport.Height != exViewport.Height)
                    {
                        viewport.X = exViewport.X;
                        viewport.Y = exViewport.Y;
                        viewport.Width = exViewport.Width;
                        viewport.Height = exViewport.Height;
                        device.Viewport = viewport;
                    }

                    // Draw passes receive the viewport's camera as their node argument, whereas
                    // update passes receive the scene.
                    drawPass.Evaluate(gameTime, drawPass.Viewport.Camera);
                    // Marks the target as drawn into since its last resolve.
                    rt.Resolved = false;
                }
            }

            if (updateSceneTexture)
            {
                // Unbinds BackBuffer from slot 0. Clearing lastRenderTarget forces the next frame
                // to set its targets again.
                ExGraphics.Instance.SetRenderTarget(0, null);
                lastRenderTarget = null;

                // Hands the captured texture to every registrant of the message, which is the same
                // check that enabled capture above.
                ExMessenger.Instance.Send("PPUpdateMsg_BackBuffer", "PPUpdateMsg_BackBuffer", outRT.Texture);
            }

            // Post-processing runs only after all draw passes and any BackBuffer broadcast.
            ExPostProcessManager.Instance.PostDraw(gameTime);
            // Clears the resolve flags so the next frame starts with neither buffer resolved.
            ExGraphics.Instance.DepthBufferResolved = false;
            ExGraphics.Instance.BackBufferResolved = false;
        }
        /// <summary>
        /// 加入Update执行群
        /// </summary>
        /// <param name="updatePass">待加入执行函数</param>
        /// <returns>是否加入成功</returns>
        public bool AddUpdatePass(ExFunctionPass updatePass)
        {
            // Whether a pass is rejected, for example as a duplicate, is decided by
            // ExFunctionPassList.Add.
            return updatePasses.Add(updatePass);
        }

        /// <summary>
        /// 查找指定的Update函数
        /// </summary>
        /// <param name="name">函数名</param>
        /// <returns>指定的函数</returns>
        public ExFunctionPass FindUpdatePass(string name)
        {
            return updatePasses.Find(name);
        }

        /// <summary>
        /// 移除指定的update函数
        /// </summary>
        /// <param name="name">函数名</param>
        /// <returns>是否移除成功</returns>
        public bool RemoveUpdatePass(string name)
        {
            return updatePasses.Remove(name);
        }

        /// <summary>
        /// 移除指定的update函数
        /// </summary>
        /// <param name="updatePass">待移除执行函数</param>
        /// <returns>是否移除成功</returns>
        public bool RemoveUpdatePass(ExFunctionPass updatePass)
        {
            return updatePasses.Remove(updatePass);
        }

        /// <summary>
        /// 加入Draw执行群
        /// </summary>
        /// <param name="drawPass">待加入执行函数</param>
        /// <returns>是否加入成功</returns>
        public bool AddDrawPass(ExFunctionPass drawPass)
        {
            return drawPasses.Add(drawPass);
        }

        /// <summary>
        /// 查找指定的Draw函数
        /// </summary>
        /// <param name="name">函数名</param>
        /// <returns>指定的函数</returns>
        public ExFunctionPass FindDrawPass(string name)
        {
            return drawPasses.Find(name);
        }

        /// <summary>
        /// 移除指定的Draw函数
        /// </summary>
        /// <param name="name">函数名</param>
        /// <returns>是否移除成功</returns>
        public bool RemoveDrawPass(string name)
        {
            return drawPasses.Remove(name);
        }

        /// <summary>
        /// 移除指定的Draw函数
        /// </summary>
        /// <param name="drawPass">待移除执行函数</param>
        /// <returns>是否移除成功</returns>
        public bool RemoveDrawPass(ExFunctionPass drawPass)
        {
            return drawPasses.Remove(drawPass);
        }

        /// <summary>
        /// 返回index对应的UpdatePass
        /// </summary>
        public ExFunctionPass GetUpdatePass(int index)
        {
            // The index is a position in execution order; out-of-range handling is left to the
            // list.
            return updatePasses[index];
        }

        /// <summary>
        /// 返回index对应的DrawPass
        /// </summary>
        public ExFunctionPass GetDrawPass(int index)
        {
            return drawPasses[index];
        }

        /// <summary>
        /// 显示执行群中的全部update函数，仅调试时起作用
        /// </summary>
        [Conditional("DEBUG")]
        public void DumpUpdatePasses()
        {
            // [Conditional("DEBUG")] removes calls to this method from builds compiled without
            // DEBUG, so this output appears only in debug builds.
            Console.WriteLine("Update Passes:");

            if (updatePasses.Count == 0)
            {
                Console.WriteLine("No Update Pass is registered.");
            }
            else
            {
                for (int i = 0; i < updatePasses.Count; i++)
                {
                    Console.WriteLine("{0}: {1} (Priority: {2})", i, updatePasses[i].Name, updatePasses[i].Priority);
                }
            }
        }

        /// <summary>
        /// 显示执行群中的全部draw函数，仅调试时起作用
        /// </summary>
        [Conditional("DEBUG")]
        public void DumpDrawPasses()
        {
            Console.WriteLine("Function Passes:");

            if (drawPasses.Count == 0)
            {
                Console.WriteLine("No Draw Pass is registered.");
            }
            else
            {
                for (int i = 0; i < drawPasses.Count; i++)
                {
                    Console.WriteLine("{0}: {1} (Priority: {2})", i, drawPasses[i].Name, drawPasses[i].Priority);
                }
            }
        }
    }
}
