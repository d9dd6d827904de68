// Stand-in for Unity's Time: the game and real clocks, advanced by Engine.Step.
namespace UnityEngine
{
    public static class Time
    {
        // Kept in double so long runs do not lose precision; Unity exposes floats.
        internal static double gameTime;
        internal static double fixedGameTime;
        internal static double unscaledClock;
        internal static float frameDelta;
        internal static float unscaledFrameDelta;
        internal static int frames;
        internal static bool inFixedStep;

        private static float scale = 1f;
        private static float fixedDelta = 0.02f;

        // Inside FixedUpdate this is fixedTime, as in Unity.
        public static float time { get { return inFixedStep ? (float)fixedGameTime : (float)gameTime; } }
        public static double timeAsDouble { get { return inFixedStep ? fixedGameTime : gameTime; } }

        // Inside FixedUpdate this is fixedDeltaTime, as in Unity.
        public static float deltaTime { get { return inFixedStep ? fixedDelta : frameDelta; } }

        public static float fixedDeltaTime
        {
            get { return fixedDelta; }
            set { fixedDelta = value < 0.0001f ? 0.0001f : value; }
        }

        public static float fixedTime { get { return (float)fixedGameTime; } }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        public static float unscaledTime { get { return (float)unscaledClock; } }
        public static float unscaledDeltaTime { get { return unscaledFrameDelta; } }
        public static float realtimeSinceStartup { get { return (float)unscaledClock; } }
        public static int frameCount { get { return frames; } }

        internal static void Reset()
        {
            gameTime = 0;
            fixedGameTime = 0;
            unscaledClock = 0;
            frameDelta = 0f;
            unscaledFrameDelta = 0f;
            frames = 0;
            inFixedStep = false;
            scale = 1f;
            fixedDelta = 0.02f;
        }
    }
}
