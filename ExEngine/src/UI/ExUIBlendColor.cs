/*
 * Keeps one target color for each UI control state and moves Current toward the color of the
 * active state a little each frame. Init fills the states, and Blend advances Current by the
 * elapsed time. Clone copies the state array, so the copy can be changed on its own.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ExEngine.UI
{
    /// <summary>
    /// Color blending for UI.
    /// </summary>
    public class ExUIBlendColor
    {
        /// <summary>
        /// Mid grey, partly opaque, used for Disabled when Init is given no disabled color.
        /// </summary>
        public static readonly Color DefaultDisabledColor = new Color((byte)128, (byte)128, (byte)128, (byte)200);
        public static readonly Color DefaultHiddenColor = new Color(0, 0, 0, 0);
        public const float DefaultRate = 0.7f;

        public Color Current;
        public Color[] States;

        public ExUIBlendColor()
        {
            // Six slots, indexed by casting ExUIControlState to int.
            States = new Color[6];
        }

        public ExUIBlendColor Clone()
        {
            ExUIBlendColor clone = new ExUIBlendColor();
            clone.Current = Current;
            // A new array, so later changes to the clone's states leave the source unchanged.
            clone.States = new Color[States.Length];
            for (int i = 0; i < States.Length; i++)
            {
                clone.States[i] = States[i];
            }

            return clone;
        }

        public void Init(Color defaultColor)
        {
            Init(defaultColor, DefaultDisabledColor, DefaultHiddenColor);
        }

        public void Init(Color defaultColor, Color disabledColor)
        {
            Init(defaultColor, disabledColor, DefaultHiddenColor);
        }

        public void Init(Color defaultColor, Color disabledColor, Color hiddenColor)
        {
            // Every state starts at the default color, and then only Disabled and Hidden are
            // overridden.
            for (int i = 0; i < States.Length; ++i)
                States[i] = defaultColor;
            States[(int)ExUIControlState.Disabled] = disabledColor;
            States[(int)ExUIControlState.Hidden] = hiddenColor;
        }

        public void Blend(ExUIControlState state, float elapsedTime)
        {
            Blend(state, elapsedTime, DefaultRate);
        }
        public void Blend(ExUIControlState state, float elapsedTime, float rate)
        {
            Color destColor = States[(int)state];
            // The blend factor 1 − rate^(30·elapsed) makes the speed independent of frame rate.
            // With rate 0.7, one 1/30 s frame covers 30% of the remaining gap. Two 1/60 s frames
            // each use about 0.163 and reach the same 30%. An elapsed time of 0 leaves Current
            // unchanged.
            Current = new Color(Vector4.Lerp(Current.ToVector4(),
                destColor.ToVector4(), 1.0f - (float)Math.Pow((double)rate, (double)(30.0f * elapsedTime))));
        }
    }
}
