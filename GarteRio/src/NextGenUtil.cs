/*
 * Singleton that layers an extra rendering setup onto the engine. It creates three screen-sized
 * render textures (glow, boundary, distortion) and replaces the main scene's update traversal with
 * a NextGenTraversal bound to the glow viewport. It also points the main draw pass at that
 * traversal and adds clear and draw passes that are all handed the same traversal object. It then
 * builds three extra scenes drawn to the screen target (PreRender2d, PostRender2d, UI3d), a
 * disabled post-process node and a bloom effect. SetupNextGen must run before the properties
 * return anything but null.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;
using XnaQuaternion = Microsoft.Xna.Framework.Quaternion;
using XnaVector3 = Microsoft.Xna.Framework.Vector3;
using XnaMatrix = Microsoft.Xna.Framework.Matrix;
using ExEngine.PostProcessor;

namespace GarteRio
{
    class NextGenUtil : ExSingleton<NextGenUtil>
    {
        ExNode preRender2d;
        public ExNode PreRender2d { get { return preRender2d; } }

        ExNode postRender2d;
        public ExNode PostRender2d { get { return postRender2d; } }
       
        ExNode ui3d;
        public ExNode UI3d { get { return ui3d; } }
        /// <summary>
        /// Kept as fields, unlike the other passes, because EndGlow hides them after setup.
        /// </summary>
        ExFunctionPass glowTextureClear;
        ExFunctionPass glowPartRenderer;

        /// <summary>
        /// This one object is handed to the traversal update pass, the main draw pass, every custom
        /// renderer and the post-process component, so they all share one traversal result.
        /// </summary>
        NextGenTraversal nextGenTraversalFunc;

        ExPostProcessEffect bloom;
        public ExPostProcessEffect Bloom { get { return bloom; } }

        ExPostProcessEffect postProcessRenderNode;
        public ExPostProcessEffect PostProcessRenderNode { get { return postProcessRenderNode; } }
        public void BeginGlow() { }
        /// <summary>
        /// Turns bloom off and hides both glow passes. SetupRenderingPipeline and
        /// SetupPostProcessor must have run first, or these fields are null.
        /// </summary>
        public void EndGlow()
        {
            bloom.IsEnabled = false;
            glowTextureClear.Hide = true;
            glowPartRenderer.Hide = true;
        }

        public void TagNode(ExRenderNode renderNode, RenderTag tag)
        {
            // Effects nodes also have two render states switched off before the tag bit is set.
            if (tag == RenderTag.Effects)
            {
                renderNode.SetRenderState(ExRenderState.None, false);
                renderNode.SetRenderState(ExRenderState.AlphaBlendEnable, false);
            }

            // Each tag owns bit (tag + 1): tag 0 sets 2 and tag 3 sets 2 << 3 = 16, so bit 0 is
            // never touched by TagNode or UnTagNode. C# masks the shift count to five bits, and
            // tag 31 shifts the bit out to 0, so distinct bits exist only for tags 0 to 30.
            uint shiftTag = 2u << (int)tag;
            renderNode.Tag |= shiftTag;
        }

        public void UnTagNode(ExRenderNode renderNode, RenderTag tag)
        {
            // Clears only that tag's bit. For example, tag 3 ANDs with ~16, leaving the other tags
            // and bit 0 unchanged.
            uint shiftTag = ~(2u << (int)tag);
            renderNode.Tag &= shiftTag;
        }

        public void ResetTagNode(ExRenderNode renderNode)
        {
            // Clears every bit at once, including any bits not set through TagNode.
            renderNode.Tag = 0u;
        }

        public void SetupNextGen()
        {
            // Order matters. SetupRenderingPipeline creates nextGenTraversalFunc, which
            // SetupPostProcessor hands to the PostProcess component. EndGlow then needs both the
            // glow passes and bloom to exist.
            SetupRenderingPipeline();
            SetupPostProcessor();
            EndGlow();
        }

        private void SetupRenderingPipeline()
        {
            // All three textures and their viewports are sized from this snapshot. Later size
            // changes reach the viewports only through the ViewportChanged subscriptions below.
            Viewport vp = ExGraphics.Instance.Viewport;

            ExRenderTexture glowTexture =
                new ExRenderTexture("glowTexture",
                    0,
                    vp.Width,
                    vp.Height,
                    1,
                    SurfaceFormat.Color);

            ExRenderTexture boundaryTargetTexture =
                new ExRenderTexture(
                    "boundaryParticleTexture",
                    1,
                    vp.Width,
                    vp.Height,
                    1,
                    SurfaceFormat.Color);

            ExRenderTexture distortionRenderTarget =
                new ExRenderTexture(
                    "distortionRenderTarget",
                    2,
                    vp.Width,
                    vp.Height,
                    1,
                    SurfaceFormat.Color);

            ExGraphics.Instance.AddRenderTarget(glowTexture);
            ExGraphics.Instance.AddRenderTarget(boundaryTargetTexture);
            ExGraphics.Instance.AddRenderTarget(distortionRenderTarget);

            ExViewport glowTextureViewport = new ExViewport(
                    ExGraphics.Instance.RenderCamera,
                    glowTexture,
                    vp.X,
                    vp.Y,
                    vp.Width,
                    vp.Height);

            ExGraphics.Instance.ViewportChanged += glowTextureViewport.UpdateViewport;

            ExViewport boundaryTargetTextureViewport = new ExViewport(
                ExGraphics.Instance.RenderCamera,
                boundaryTargetTexture,
                vp.X,
                vp.Y,
                vp.Width,
                vp.Height);

            ExGraphics.Instance.ViewportChanged += boundaryTargetTextureViewport.UpdateViewport;

            ExViewport distortionEffectViewport = new ExViewport(
                ExGraphics.Instance.RenderCamera,
                distortionRenderTarget,
                vp.X,
                vp.Y,
                vp.Width,
                vp.Height);

            ExGraphics.Instance.ViewportChanged += distortionEffectViewport.UpdateViewport;

            nextGenTraversalFunc = new NextGenTraversal();
            ExFunctionPass nextGenTraversalPass = null;

            // find update pass and replace with new one
            for (int i = 0; i < ExFunction.Instance.UpdatePassesCount; ++i)
            {
                ExFunctionPass p = ExFunction.Instance.GetUpdatePass(i);
                // Passes without a viewport are skipped before their camera is read.
                if (p.Viewport != null)
                {
                    // Only the first update pass whose camera renders ExScene.Render is replaced,
                    // by a NextGenTraversal pass with priority 4000 bound to the glow viewport.
                    // The loop breaks right after removing, so it never reads indices shifted by
                    // the removal. If no pass matches, no traversal pass is added.
                    if (p.Viewport.Camera.Scene == ExScene.Render)
                    {
                        ExFunction.Instance.RemoveUpdatePass(p);

                        nextGenTraversalPass = new ExFunctionPass(
                            "nextGenTraversal",
                            4000,
                            glowTextureViewport,
                            nextGenTraversalFunc);

                        ExFunction.Instance.AddUpdatePass(nextGenTraversalPass);
                        break;
                    }
                }
            }

            // find draw pass and replace with new one
            ExViewport renderViewport = null;
            for (int i = 0; i < ExFunction.Instance.DrawPassesCount; ++i)
            {
                ExFunctionPass p = ExFunction.Instance.GetDrawPass(i);
                if (p.Viewport.Camera != null)
                {
                    // The first draw pass for the render scene keeps its viewport, but its
                    // renderer now draws nextGenTraversalFunc's list. The cast to
                    // ExDefaultSgRenderer throws InvalidCastException for any other renderer type.
                    // If nothing matches, renderViewport stays null, and the background and
                    // effects passes below are built with it.
                    if (p.Viewport.Camera.Scene == ExScene.Render)
                    {
                        renderViewport = p.Viewport;
                        ((ExDefaultSgRenderer)p.Func).RenderList = nextGenTraversalFunc;
                        break;
                    }
                }
            }

            // The glow target is cleared to opaque black, while the boundary and distortion
            // targets below clear to fully transparent black (alpha 0).
            glowTextureClear = new ExFunctionPass(
                "glowTextureClear",
                15000,
                glowTextureViewport,
                new ExClearFunctor(
                    Microsoft.Xna.Framework.Graphics.ClearOptions.Target | Microsoft.Xna.Framework.Graphics.ClearOptions.DepthBuffer,
                    Color.Black,
                    1,
                    0));

            // Each target's clear pass gets a larger priority number than the pass that draws into
            // it: glow 15000 over 14000, boundary 13000 over 12000, distortion 6400 over 5300.
            // Background (3500) and effects (2200) draw into the main render viewport instead.
            glowPartRenderer = new ExFunctionPass(
                "glowPartRender",
                14000,
                glowTextureViewport,
                new GlowPartRenderer(nextGenTraversalFunc));

            ExClearFunctor boundaryClearFunc = new ExClearFunctor(
                ClearOptions.Target | ClearOptions.DepthBuffer,
                new Color(0, 0, 0, 0), 1, 0);

            ExFunctionPass boundaryTextureClear = new ExFunctionPass(
               "boundaryTextureClear",
               13000,
               boundaryTargetTextureViewport,
               boundaryClearFunc);

            ExFunctionPass boundaryRenderPass = new ExFunctionPass(
               "boundaryRender",
               12000,
               boundaryTargetTextureViewport,
               new BoundaryRenderer(nextGenTraversalFunc));

            // The background renderer is given the boundary texture, the same target that
            // boundaryRender draws into.
            ExFunctionPass backgroundRenderPass = new ExFunctionPass(
               "backgroundRender",
               3500,
               renderViewport,
               new BackgroundRenderer(nextGenTraversalFunc, boundaryTargetTexture));

            ExClearFunctor distortionClearFunc = new ExClearFunctor(
                ClearOptions.Target | ClearOptions.DepthBuffer,
                new Color(0, 0, 0, 0), 1, 0);

            ExFunctionPass distortionEffectTargetClear = new ExFunctionPass(
                "distortionRenderTargetClear",
                6400,
                distortionEffectViewport,
                distortionClearFunc);

            ExFunctionPass distortionRenderPass = new ExFunctionPass(
                "distortionRender",
                5300,
                distortionEffectViewport,
                new DistortionRenderer(nextGenTraversalFunc));

            ExFunctionPass _effectsRenderPass = new ExFunctionPass(
                "effectsRender",
                2200,
                renderViewport,
                new EffectsRenderer(nextGenTraversalFunc));

            ExFunction.Instance.AddDrawPass(glowTextureClear);
            ExFunction.Instance.AddDrawPass(glowPartRenderer);

            ExFunction.Instance.AddDrawPass(boundaryTextureClear);
            
            ExFunction.Instance.AddDrawPass(boundaryRenderPass);
            ExFunction.Instance.AddDrawPass(backgroundRenderPass);

            ExFunction.Instance.AddDrawPass(_effectsRenderPass);

            ExFunction.Instance.AddDrawPass(distortionEffectTargetClear);
            ExFunction.Instance.AddDrawPass(distortionRenderPass);     

            // Each of these scenes gets its own camera, a full-size viewport on screenRT, an
            // update traversal and a draw pass.
            CreatePreRender2dNode();
            CreatePostRender2dNode();
            CreateUI3dNode();
        }

        private void CreateUI3dNode()
        {
            ui3d = new ExNode("UI3d");

            // The as-cast yields null if the render camera is not perspective, and reading
            // FieldOfView below then throws.
            ExPerspectiveCamera initialCamera =
                ExGraphics.Instance.RenderCamera as ExPerspectiveCamera;

            // Copies the main camera's field of view, aspect ratio and clip planes, so the UI3d
            // scene is projected like the main scene. The camera is then placed at z = 18.
            ExCamera ui3dCamera =
                new ExPerspectiveCamera("ui3dCamera",
                    initialCamera.FieldOfView,
                     initialCamera.AspectRatio,
                     initialCamera.NearPlane,
                     initialCamera.FarPlane);

            ui3dCamera.SetLocalTranslateZ(18);

            ui3dCamera.Scene = ui3d;

            ExGraphics.Instance.ViewportChanged += ui3dCamera.UpdateViewport;
            ExGraphics.Instance.AddCamera(ui3dCamera);

            ExRenderTarget screenRenderTarget = ExGraphics.Instance.GetRenderTarget("screenRT");
            ExViewport ui3dViewport = new ExViewport(ui3dCamera, screenRenderTarget, 0, 0, ExGraphics.Instance.Viewport.Width, ExGraphics.Instance.Viewport.Height);
            ExGraphics.Instance.ViewportChanged += ui3dViewport.UpdateViewport;

            // One traversal instance feeds both the update pass and the draw pass's renderer,
            // which ties what is traversed to what is drawn.
            ExDefaultSgTraversal ui3dFunc = new ExDefaultSgTraversal();
            ExFunctionPass ui3dPass = new ExFunctionPass("ui3dTraversal", (int)EngineUpdatePriority.UI3d, ui3dViewport, ui3dFunc);
            ExFunction.Instance.AddUpdatePass(ui3dPass);
            ExFunctionPass renderUi3dPass = new ExFunctionPass("drawUI3d", (int)EngineDrawPriority.UI3d, ui3dViewport, new ExDefaultSgRenderer(ui3dFunc));
            ExFunction.Instance.AddDrawPass(renderUi3dPass);
        }


        void CreatePreRender2dNode()
        {
            preRender2d = new ExNode("PreRender2d");

            // The orthographic volume covers -1 to 1 on x, y and z.
            ExCamera preRender2dCamera =
                new ExOrthographicCamera("preRender2dCamera", -1, 1, -1, 1, -1, 1);

            preRender2dCamera.Scene = preRender2d;


            ExGraphics.Instance.ViewportChanged += preRender2dCamera.UpdateViewport;
            ExGraphics.Instance.AddCamera(preRender2dCamera);

            ExRenderTarget screenRenderTarget = ExGraphics.Instance.GetRenderTarget("screenRT");
            ExViewport preRender2dViewport = new ExViewport(
                preRender2dCamera,
                screenRenderTarget,
                0, 0,
                ExGraphics.Instance.Viewport.Width, ExGraphics.Instance.Viewport.Height);

            ExGraphics.Instance.ViewportChanged += preRender2dViewport.UpdateViewport;

            ExDefaultSgTraversal preRender2dFunc =
                new ExDefaultSgTraversal();
            ExFunctionPass preRender2dPass =
                new ExFunctionPass("preRender2dTraversal",
                    (int)EngineUpdatePriority.PreRender2d,
                    preRender2dViewport, preRender2dFunc);

            ExFunction.Instance.AddUpdatePass(preRender2dPass);

            ExFunctionPass renderPreRender2dPass =
                new ExFunctionPass("drawPreRender2d",
                    (int)EngineDrawPriority.PreRender2d,
                    preRender2dViewport,
                    new ExDefaultSgRenderer(preRender2dFunc));

            ExFunction.Instance.AddDrawPass(renderPreRender2dPass);

            // Runs last, after preRender2d and both of its passes exist.
            ExSingleton<GameVinette>.Instance.Init();
        }

        void CreatePostRender2dNode()
        {
            // Same setup as CreatePreRender2dNode, but with PostRender2d priorities and no extra
            // initialisation afterwards.
            postRender2d = new ExNode("PostRender2d");

            ExCamera postRender2dCamera =
                new ExOrthographicCamera("postRender2dCamera", -1, 1, -1, 1, -1, 1);

            postRender2dCamera.Scene = postRender2d;

            ExGraphics.Instance.ViewportChanged += postRender2dCamera.UpdateViewport;
            ExGraphics.Instance.AddCamera(postRender2dCamera);

            ExRenderTarget screenRenderTarget = ExGraphics.Instance.GetRenderTarget("screenRT");
            ExViewport postRender2dViewport = new ExViewport(
                postRender2dCamera,
                screenRenderTarget,
                0, 0,
                ExGraphics.Instance.Viewport.Width, ExGraphics.Instance.Viewport.Height);

            ExGraphics.Instance.ViewportChanged += postRender2dViewport.UpdateViewport;

            ExDefaultSgTraversal postRender2dFunc =
                new ExDefaultSgTraversal();
            ExFunctionPass postRender2dPass =
                new ExFunctionPass("postRender2dTraversal",
                    (int)EngineUpdatePriority.PostRender2d,
                    postRender2dViewport, postRender2dFunc);

            ExFunction.Instance.AddUpdatePass(postRender2dPass);

            ExFunctionPass renderPostRender2dPass =
                new ExFunctionPass("drawPostRender2d",
                    (int)EngineDrawPriority.PostRender2d,
                    postRender2dViewport,
                    new ExDefaultSgRenderer(postRender2dFunc));

            ExFunction.Instance.AddDrawPass(renderPostRender2dPass);
        }

        private void SetupPostProcessor()
        {
            // Receives the shared traversal, but is disabled and, unlike bloom, is not added to
            // the post-process manager here.
            postProcessRenderNode = new ExPostProcessEffect("PostProcessRenderNode");
            postProcessRenderNode.AddComponent(new PostProcess("PostProcessComponent", nextGenTraversalFunc));
            postProcessRenderNode.IsEnabled = false;

            // The bloom chain is built in order: bright pass, two Gaussian blur components with
            // the same name and blur amount, then the composite. Every setting comes from preset
            // index 0.
            bloom = new ExPostProcessEffect("BloomPostProcessor");
            bloom.AddComponent(
                new ExBrightPassComponent(
                    "BrightPass",
                    ExBloomSettings.PresetSettings[0].BloomThreshold));

            bloom.AddComponent(
                new ExGaussBlurComponent(
                    "GaussianBlur",
                    ExBloomSettings.PresetSettings[0].BlurAmount));

            bloom.AddComponent(
                new ExGaussBlurComponent(
                    "GaussianBlur",
                    ExBloomSettings.PresetSettings[0].BlurAmount));

            bloom.AddComponent(new ExBloomCompositeComponent(
                    "BloomComposite",
                    ExBloomSettings.PresetSettings[0].BloomIntensity,
                    ExBloomSettings.PresetSettings[0].BloomSaturation,
                    ExBloomSettings.PresetSettings[0].BaseIntensity,
                    ExBloomSettings.PresetSettings[0].BaseSaturation)
                    );

            // Registered here. EndGlow, which SetupNextGen calls right after, sets IsEnabled to
            // false.
            ExSingleton<ExPostProcessManager>.Instance.AddPostProcessEffect(bloom);
        }
    }
}
