namespace ExEngine.PostProcessor
{
    /// <summary>
    /// Values of the bloom chain: the bright pass threshold, the blur amount, and the intensity and
    /// saturation of the bloom and of the base scene in the composite.
    /// </summary>
    public class ExBloomSettings
    {
        public readonly float BloomThreshold;
        public readonly float BlurAmount;
        public readonly float BloomIntensity;
        public readonly float BaseIntensity;
        public readonly float BloomSaturation;
        public readonly float BaseSaturation;

        public ExBloomSettings(float bloomThreshold, float blurAmount, float bloomIntensity, float baseIntensity,
            float bloomSaturation, float baseSaturation)
        {
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        /// <summary>
        /// Preset 0 blooms what is brighter than a quarter, blurred over 4 texels, on top of the
        /// unchanged scene.
        /// </summary>
        public static ExBloomSettings[] PresetSettings =
        {
            new ExBloomSettings(0.25f, 4, 1.25f, 1, 1, 1),
        };
    }
}
