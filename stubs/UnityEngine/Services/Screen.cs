// Stand-in of UnityEngine.Screen: a fixed 1920x1080 display at 60 Hz.
namespace UnityEngine
{
    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public struct RefreshRate { public uint numerator; public uint denominator; public double value => denominator == 0 ? 0 : (double)numerator / denominator; }

    public struct Resolution
    {
        public int width, height;
        public RefreshRate refreshRateRatio;
    }

    public static class Screen
    {
        /// <summary>
        /// These sizes are fixed, whereas Unity reports the real window or display size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };
    }
}
