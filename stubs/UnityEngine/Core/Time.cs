// Stand-in of UnityEngine.Time: advanced by the host's frame call (Host.RunFrame).
namespace UnityEngine
{
    public static class Time
    {
        internal static float frameDelta, fixedAccumulator;
        internal static bool inFixedStep;
        static float scaledTime, fixedTimeOwn, unscaledDelta;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float unscaledDeltaTime => unscaledDelta;
        public static float time => inFixedStep ? fixedTimeOwn : scaledTime;
        public static float fixedTime => fixedTimeOwn;
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// This is the sum of the host's fixed frame lengths, so it does not move within a frame;
        /// Unity reports real elapsed time.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; internal set; }

        internal static void Advance(float frame)
        {
            unscaledDelta = frame;
            unscaledTime += frame;
            frameDelta = System.Math.Min(frame, maximumDeltaTime) * timeScale;
            scaledTime += frameDelta;
            fixedAccumulator += frameDelta;
        }

        internal static bool NextFixedStep()
        {
            if (fixedDeltaTime <= 0 || fixedAccumulator < fixedDeltaTime * 0.999f) return false;
            fixedAccumulator -= fixedDeltaTime;
            fixedTimeOwn += fixedDeltaTime;
            return true;
        }

        internal static void Reset()
        {
            scaledTime = fixedTimeOwn = unscaledDelta = frameDelta = fixedAccumulator = 0f;
            unscaledTime = 0f; frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f; inFixedStep = false;
        }
    }
}
