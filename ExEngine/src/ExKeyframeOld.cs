namespace ExEngine
{
    /// <summary>
    /// Keyframe of ExAnimationClipOld's flat list. Nothing reads its members (ExAnimationClip and
    /// ExKeyframe replaced it), so it declares none.
    /// </summary>
    public class ExKeyframeOld
    {
    }
}
