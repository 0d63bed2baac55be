namespace BraveFen
{
    /// <summary>
    /// One bloom look. BloomComponent picks a preset by Name (or index) from PresetSettings.
    /// </summary>
    public class BloomSettings
    {
        public readonly string Name;
        // Brightness (0 to 1) above which a pixel contributes to the bloom; 0 blooms everything.
        public readonly float BloomThreshold;
        // Spread of the Gaussian blur, in samples.
        public readonly float BlurAmount;
        // How much of the bloom and of the original picture go into the result.
        public readonly float BloomIntensity;
        public readonly float BaseIntensity;
        // 0 is grey, 1 keeps the colour, above 1 strengthens it.
        public readonly float BloomSaturation;
        public readonly float BaseSaturation;

        public BloomSettings(string name, float bloomThreshold, float blurAmount,
                             float bloomIntensity, float baseIntensity,
                             float bloomSaturation, float baseSaturation)
        {
            Name = name;
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        public static BloomSettings[] PresetSettings =
        {
            //                Name               Thresh  Blur  Bloom  Base  BloomSat  BaseSat
            new BloomSettings("Soft",            0,      3,    1,     1,    1,        1),
            new BloomSettings("WeakSoft",        0.25f,  3,    0.5f,  1,    1,        1),
            new BloomSettings("Avatar Climbing", 0.5f,   2,    1,     1,    1,        1),
        };
    }
}
