/*
 * Defines shared contracts and enumerations with no behaviour of their own: an animation playback
 * interface, a provider of render lists chosen by index, a ref-taking callback delegate, shader
 * semantic name constants, blending modes and combinable render-state flags, scene-graph hints
 * with a particle initialisation contract, and UI control states, types and texture UV slots.
 */
using System.Collections.Generic;
using System;
using Microsoft.Xna.Framework;
namespace ExEngine
{
    public interface ExIAnimation
    {
        ExEngine.Animation.ExAnimationClip CurrentAnimationClip { get; }
        /// <summary>
        /// Time and Speed are settable so callers can seek or rescale playback, while HasFinished
        /// and IsPlaying are read-only and reported by the implementer.
        /// </summary>
        System.TimeSpan Time { get; set; }
        float Speed { get; set; }
        bool LoopEnabled { get; set; }
        ExPlaybackMode Playback { get; set; }
        ExInterpolationMode Interpolation { get; set; }
        bool HasFinished { get; }
        bool IsPlaying { get; }
        // Play the specified animation clip.
        void Play(string animName, bool loop);
        // Stop
        void Stop();
        // Pause
        void Pause();
        // Resume
        void Resume();
        // Pose
        void Pose(float poseTime);
        /// <summary>
        /// The overload without an interpolation argument leaves the choice of interpolation to the
        /// implementer; the second lets the caller fix it.
        /// </summary>
        void CrossFade(string toAnim, TimeSpan fadeTime);
        void CrossFade(string toAnim, TimeSpan fadeTime, ExInterpolationMode interpolation);
    }

    public interface ExIRenderableList
    {
        /// <summary>
        /// Taking an int lets callers pass a RenderListType cast to int, for example
        /// (int)RenderListType.Opaque gives 0.
        /// </summary>
        List<ExEngine.SceneGraph.ExRenderNode> GetRenderList(int index);
    }

    /// <summary>
    /// Render list indices of the engine's own lists; ExDefaultSgRenderer draws list 0.
    /// </summary>
    public enum RenderListType
    {
        Opaque
    }

    /// <summary>
    /// None is member 0, so default(ExInterpolationMode) and an unset field mean no interpolation.
    /// </summary>
    public enum ExInterpolationMode
    {
        None,
        Linear,
        Spherical,
        CubicSpherical
    }

    public enum ExPlaybackMode
    {
        Forward,
        Backward,
    }

    /// <summary>
    /// The ref parameter lets the callback change a struct in the caller's storage instead of a
    /// copy, and the struct constraint limits it to value types.
    /// </summary>
    public delegate void ExRefAction<T>(ref T obj) where T : struct;

    /// <summary>
    /// Because these are const, their values are copied into calling code at compile time, so
    /// changing one needs that code rebuilt.
    /// </summary>
    public struct ExShaderSemantics
    {
        public const string WorldViewProjection = "WORLDVIEWPROJECTION";
        public const string World = "WORLD";
        public const string View = "VIEW";
        public const string Projection = "PROJECTION";
        public const string ColorTint = "COLORTINT";
        public const string ColorScale = "COLORSCALE";
        public const string DiffuseMap0 = "DIFFUSEMAP0";
        public const string DiffuseMap1 = "DIFFUSEMAP1";
        public const string Bones = "BONES";
        public const string ScreenMap = "SCREENMAP";
        public const string ScreenDimension = "SCREENDIMENSION";
        public const string StartUV = "STARTUV";
        public const string DimUV = "DIMUV";
    };
}
namespace ExEngine.Graphics
{
    public enum ExAlphaBlendingMode
    {
        Overwrite,
        Translucent,
        AdditiveBlending,
        Multiply,
        LinearDodge,
        Darken,
        Lighten,
        Screen,
        PremultipliedAlpha
    }

    /// <summary>
    /// Each member is a separate power of two, so states can be combined with | and tested with
    /// &amp;; a new member must take the next unused bit, 256.
    /// </summary>
    [Flags]
    public enum ExRenderState
    {
        None = 0,
        DepthBufferWriteEnable = 1,
        DepthBufferEnable = 2,
        AlphaTestEnable = 4,
        AlphaBlendEnable = 8,
        PointSpriteEnable = 16,
        DoubleSided = 32,
        CullCounterClockwiseFace = 64,
        CullClockwiseFace = 128,
        /// <summary>
        /// Default is 1 | 2 | 64 = 67: depth writes, depth testing and counter-clockwise culling,
        /// with blending and alpha testing off.
        /// </summary>
        Default = DepthBufferWriteEnable | DepthBufferEnable | CullCounterClockwiseFace
    }
}
namespace ExEngine.SceneGraph
{
    public interface ExIParticleAffector<T>
    {
        /// <summary>
        /// The particle comes by ref, so the affector writes its initial values straight into the
        /// caller's particle storage.
        /// </summary>
        void Initialize(ref T particle, ExParticleSetting particleSetting, Vector3 particlePosition, Vector3 emiterPos, Vector3 emitterVelocity, float currentTime);
    }

    public enum ExPivotHint
    {
        Center,
        BottomLeft,
        BottomRight,
        TopLeft,
        TopRight,
        Left,
        Right
    }

    public enum ExTextHint
    {
        Text3D,
        Text2D,
        TextPx,
    }

    /// <summary>
    /// None is last, value 4, so default(ExTextureCardHint) is KeepSizeRender2d rather than None.
    /// </summary>
    public enum ExTextureCardHint
    {
        KeepSizeRender2d,
        KeepSizeRenderPx,
        FullscreenRender2d,
        FullscreenRenderPx,
        None,
    }
}
namespace ExEngine.UI
{
    public enum ExAxisOrientation
    {
        Positive,
        Negative
    };

    public enum ExUIControlState
    {
        Normal,
        Disabled,
        Hidden,
        Focus,
        MouseOver,
        Pressed,
        /// <summary>
        /// Length is 6, the count of members before it; new states must go before Length to keep
        /// that true.
        /// </summary>
        Length
    };


    // 各コントロールタイプ
    public enum ExUIControlType
    {
        Button,
        Static,
        CheckBox,
        RadioButton,
        ComboBox,
        Slider,
        EditBox,
        IMEEditBox,
        ListBox,
        ScrollBar,
        /// <summary>
        /// Length is 10, one past ScrollBar at 9, and equals the number of control types.
        /// </summary>
        Length,
    };

    // UI情報が格納されたテクスチャ内の各コントロールUV
    public enum ExUIControlUV
    {
        Caption,
        Static,
        ButtonButton,
        ButtonFillLayer,
        CheckBoxBox,
        CheckBoxCheck,
        RadioButtonBox,
        RadioButtonCheck,
        ComboBoxMain,
        ComboBoxButton,
        ComboBoxDropdown,
        ComboBoxSelection,
        SliderTrack,
        SliderButton,
        ScrollBarTrack,
        ScrollBarUpArrow,
        ScrollBarDownArrow,
        ScrollBarButton,
        EditBoxTextArea, // Text area
        EditBoxTopLeftBorder, // Top left
        EditBoxTopBorder, // Upper boarder
        EditBoxTopRightBorder, // Top right
        EditBoxLeftBorder, // Left border
        EditBoxRightBorder, // Right border
        EditBoxLowerLeftBorder, // Lower left
        EditBoxLowerBorder, // Bottom border
        EditBoxLowerRightBorder, // Lower right
        ListBoxMain,
        ListBoxSelection,
        /// <summary>
        /// Length is 29: eighteen general slots, nine edit box pieces and two list box slots, so
        /// new slots must precede it.
        /// </summary>
        Length,
    };
}
