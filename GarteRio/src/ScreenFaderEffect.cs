/*
 * A singleton full-screen fade made of a 2x2 plane textured with a single black pixel, attached to
 * the post-2D layer. A lerp interval drives its alpha through SetFadeScale, which writes the value
 * into the W of ColorScale. FadeIn lerps alpha toward MinAlpha and FadeOut toward MaxAlpha, each
 * starting from the current alpha. SetFadeColor tints the plane.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using ExEngine;
using ExEngine.SceneGraph;

namespace GarteRio
{
    class ScreenFaderEffect : ExSingleton<ScreenFaderEffect>
    {
        ExModelNode screenPlane;
        ExLerpSingle scaleInterpolator;
        Action<float> action;
        /// <summary>
        /// Read at each fade call, so a change takes effect on the next FadeIn or FadeOut.
        /// </summary>
        float minAlpha;
        float maxAlpha;
        public float MinAlpha { get { return minAlpha; } set { minAlpha = value; } }
        public float MaxAlpha { get { return maxAlpha; } set { maxAlpha = value; } }

        public ScreenFaderEffect()
        {
            minAlpha = 0.0f;
            MaxAlpha = 1.0f;
            CreateScreenPlane();
            CreateInterval();
        }

        void CreateScreenPlane()
        {
            Texture2D tex = ExSingleton<ExContent>.Instance.Load<Texture2D>("Images\\FXTextures\\singleBlackPixel");

            screenPlane = ExProceduralGeometry.CreateAxisPlane(ExProceduralGeometry.Axis.ZAxis, 2, 2);
            screenPlane.SetAlphaBlending(ExEngine.Graphics.ExAlphaBlendingMode.Translucent, true);
            screenPlane.SetLocalTranslate(new Vector3(-1f, -1f, 0f));
            screenPlane.Effect.Parameters.GetParameterBySemantic("DIFFUSEMAP0").SetValue(tex);
            ExSingleton<NextGenUtil>.Instance.PostRender2d.AttachChild(screenPlane);
        }

        void CreateInterval()
        {
            action = SetFadeScale;
            // The time and endpoints given here are overwritten by FadeIn and FadeOut before each
            // run.
            scaleInterpolator = new ExLerpSingle(action, 0.0f, MaxAlpha, MinAlpha);
        }

        public void SetFadeColor(Vector3 color)
        {
            screenPlane.ColorTint = new Vector4(color, 1);
        }

        public void FadeIn(float time)
        {
            // Stopping first and starting from the current alpha lets a fade reverse midway
            // without a jump; a FadeIn started at 0.4 runs from 0.4 to MinAlpha.
            scaleInterpolator.Stop();
            scaleInterpolator.Start = screenPlane.ColorScale.W;
            scaleInterpolator.Time = time;
            scaleInterpolator.End = MinAlpha;
            // Neither fade hides the plane again, so after FadeIn it stays unhidden at MinAlpha.
            Hide(false);
            scaleInterpolator.Play();
        }

        public void FadeOut(float time)
        {
            scaleInterpolator.Stop();
            scaleInterpolator.Time = time;
            scaleInterpolator.Start = screenPlane.ColorScale.W;
            scaleInterpolator.End = MaxAlpha;
            Hide(false);
            scaleInterpolator.Play();
        }

        public void SetFadeScale(float scale)
        {
            screenPlane.ColorScale = new Vector4(1, 1, 1, scale);
        }

        public float GetFadeScale()
        {
            return screenPlane.ColorScale.W;
        }

        public void Hide(bool hide)
        {
            screenPlane.Hide = hide;
        }

        public bool IsHidden
        {
            get { return screenPlane.Hide; }
        }
    }
}
