/*
 * The values that drive the bloom passes: how bright a pixel must be to glow, how far the glow
 * spreads, and how strongly and how saturated the glow and the original image are combined.
 */
namespace TelnoVel.Lotus.BloomPostprocess
{
    public class BloomSettings
    {
        // Brightness (0 to 1) below which a pixel gives no glow.
        public readonly float BloomThreshold;
        // Theta of the Gaussian blur, in texels.
        public readonly float BlurAmount;
        public readonly float BloomIntensity;
        public readonly float BaseIntensity;
        public readonly float BloomSaturation;
        public readonly float BaseSaturation;

        public BloomSettings(float bloomThreshold, float blurAmount,
                             float bloomIntensity, float baseIntensity,
                             float bloomSaturation, float baseSaturation)
        {
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        public static BloomSettings[] PresetSettings =
        {
            new BloomSettings(0.25f, 4, 1.25f, 1, 1, 1),
        };
    }
}
