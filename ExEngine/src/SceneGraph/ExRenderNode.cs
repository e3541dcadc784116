/*
 * Adds to the scene-graph node the GPU state a drawable node needs: an effect, a bit set of
 * render-state switches, blend factors, alpha-test settings and a point-sprite size. The helper
 * methods turn a flag on or off and, when turning it on, store the values that go with it. Drawing
 * itself is left to subclasses, which read these values.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ExEngine.Graphics;

namespace ExEngine.SceneGraph
{
    public abstract class ExRenderNode : ExNode
    {
        private Effect effect;
        private ExRenderState renderState = ExRenderState.Default;
        /// <summary>
        /// One, Zero and Add make the source color replace the destination, the same as the
        /// Overwrite mode below.
        /// </summary>
        private Blend sourceBlend = Blend.One;
        private Blend destinationBlend = Blend.Zero;
        private BlendFunction blendFunction = BlendFunction.Add;
        /// <summary>
        /// Always lets every pixel pass, so the reference value 0 has no effect until another
        /// function is set.
        /// </summary>
        private CompareFunction alphaFunction = CompareFunction.Always;
        private int referenceAlpha = 0;
        private int pointSpriteMax = 64;

        ////////////////////////////////////////////////////////////////////
        // Constructor & Clone(Copy Constructor)
        ////////////////////////////////////////////////////////////////////

        // Clone
        internal ExRenderNode(ExRenderNode node)
            : base(node)
        {
            // The effect is cloned on the shared graphics device so the copy can change its
            // parameters without touching the source node's effect.
            this.Effect = node.Effect.Clone(ExGraphics.Instance.GraphicsDevice);
            this.renderState = node.RenderState;
            this.sourceBlend = node.SourceBlend;
            this.destinationBlend = node.DestinationBlend;
            this.blendFunction = node.BlendFunction;
            this.alphaFunction = node.AlphaFunction;
            this.referenceAlpha = node.ReferenceAlpha;
        }

        internal ExRenderNode(string name)
            : base(name)
        {
        }

        public ExRenderNode(string name, Effect effect)
            : base(name)
        {
            this.Effect = effect;
        }

        ////////////////////////////////////////////////////////////////////
        // Effect
        ////////////////////////////////////////////////////////////////////

        internal ExRenderState RenderState
        {
            get { return this.renderState; }
        }

        public virtual Effect Effect
        {
            get { return this.effect; }
            set { this.effect = value; }
        }

        protected EffectParameter GetParameterBySemantic(string semantic)
        {
            // Throwing instead of returning null makes a missing semantic fail at lookup, with its
            // name in the message, rather than later on a null parameter.
            EffectParameter param = this.Effect.Parameters.GetParameterBySemantic(semantic);
            if (param == null)
            {
                throw new Exception(String.Format("{0} can't be found in the effect.", semantic));
            }
            return param;
        }

        public Blend SourceBlend
        {
            get { return this.sourceBlend; }
            set { this.sourceBlend = value; }
        }

        public Blend DestinationBlend
        {
            get { return this.destinationBlend; }
            set { this.destinationBlend = value; }
        }

        public BlendFunction BlendFunction
        {
            get { return this.blendFunction; }
            set { this.blendFunction = value; }
        }

        /// <summary>
        /// Enabling ORs the bits in and disabling masks them out, so other flags are kept. Example:
        /// with AlphaTestEnable and AlphaBlendEnable set, disabling AlphaBlendEnable leaves only
        /// AlphaTestEnable.
        /// </summary>
        public void SetRenderState(ExRenderState renderStateBit, bool enable)
        {
            if (enable)
            {
                this.renderState |= renderStateBit;
                return;
            }
            this.renderState &= ~renderStateBit;
        }

        public bool TestRenderState(ExRenderState renderStateBit)
        {
            // True if any of the given bits is set, so a mask of several flags tests for at least
            // one, not all.
            return ((this.renderState & renderStateBit) != 0);
        }

        public CompareFunction AlphaFunction
        {
            get { return this.alphaFunction; }
            set { this.alphaFunction = value; }
        }

        public int ReferenceAlpha
        {
            get { return this.referenceAlpha; }
            set { this.referenceAlpha = value; }
        }

        /// <summary>
        /// Disabling keeps the stored function and reference value; only an enabling call changes
        /// them.
        /// </summary>
        public void SetAlphaTest(CompareFunction alphaFunction, int referenceAlpha, bool enable)
        {
            this.SetRenderState(ExRenderState.AlphaTestEnable, enable);
            if (enable)
            {
                this.alphaFunction = alphaFunction;
                this.referenceAlpha = referenceAlpha;
            }
        }

        /// <summary>
        /// Each mode sets the factors of result = source × SourceBlend combined with destination ×
        /// DestinationBlend by BlendFunction. Translucent gives src·a + dst·(1−a), Multiply gives
        /// src·dst, Screen gives src·(1−dst) + dst, PremultipliedAlpha gives src + dst·(1−a).
        /// Disabling keeps the current factors.
        /// </summary>
        public void SetAlphaBlending(ExAlphaBlendingMode mode, bool enable = true)
        {
            this.SetRenderState(ExRenderState.AlphaBlendEnable, enable);
            if (enable)
            {
                switch (mode)
                {
                    case (ExAlphaBlendingMode.Overwrite):
                        {
                            this.SourceBlend = Blend.One;
                            this.DestinationBlend = Blend.Zero;
                            this.BlendFunction = BlendFunction.Add;
                            break;
                        }
                    case (ExAlphaBlendingMode.Translucent):
                        {
                            this.SourceBlend = Blend.SourceAlpha;
                            this.DestinationBlend = Blend.InverseSourceAlpha;
                            this.BlendFunction = BlendFunction.Add;
                            break;
                        }
                    case (ExAlphaBlendingMode.AdditiveBlending):
                        {
                            this.SourceBlend = Blend.SourceAlpha;
                            this.DestinationBlend = Blend.One;
                            this.BlendFunction = BlendFunction.Add;
                            break;
                        }
                    case (ExAlphaBlendingMode.Multiply):
                        {
                            this.SourceBlend = Blend.DestinationColor;
                            this.DestinationBlend = Blend.Zero;
                            this.BlendFunction = BlendFunction.Add;
                            break;
                        }
                    case (ExAlphaBlendingMode.LinearDodge):
                        {
                            this.SourceBlend = Blend.One;
                            this.DestinationBlend = Blend.One;
                            this.BlendFunction = BlendFunction.Add;
                            break;
                        }
                    case (ExAlphaBlendingMode.Darken):
                        {
                            // Min and Max take the per-channel smaller or larger of source and
                            // destination; the One factors leave both unscaled.
                            this.SourceBlend = Blend.One;
                            this.DestinationBlend = Blend.One;
                            this.BlendFunction = BlendFunction.Min;
                            break;
                        }
                    case (ExAlphaBlendingMode.Lighten):
                        {
                            this.SourceBlend = Blend.One;
                            this.DestinationBlend = Blend.One;
                            this.BlendFunction = BlendFunction.Max;
                            break;
                        }
                    case (ExAlphaBlendingMode.Screen):
                        {
                            this.SourceBlend = Blend.InverseDestinationColor;
                            this.DestinationBlend = Blend.One;
                            this.BlendFunction = BlendFunction.Add;
                            break;
                        }
                    case (ExAlphaBlendingMode.PremultipliedAlpha):
                        {
                            this.SourceBlend = Blend.One;
                            this.DestinationBlend = Blend.InverseSourceAlpha;
                            this.BlendFunction = BlendFunction.Add;
                            break;
                        }
                    // An unlisted mode still sets the enable flag but leaves the previous factors
                    // in place.
                    default:
                        break;
                }
            }
        }

        public int PointSpriteMax
        {
            get { return this.pointSpriteMax; }
            set { this.pointSpriteMax = value; }
        }

        /// <summary>
        /// As with the alpha test, the size is stored only when enabling, and disabling keeps the
        /// last value.
        /// </summary>
        public void SetPointSprite(int pointSpriteMax, bool enable)
        {
            this.SetRenderState(ExRenderState.PointSpriteEnable, enable);
            if (enable)
            {
                this.pointSpriteMax = pointSpriteMax;
            }
        }
    }
}
