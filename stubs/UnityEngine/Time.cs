// Part of the stand-in for the Unity engine: the game clock, advanced by the frame loop (EngineHost).
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeD, realD;
        static float scale = 1f;

        public static float time => (float)timeD;
        public static float deltaTime { get; internal set; }
        public static float smoothDeltaTime { get; internal set; }
        public static float timeScale { get => scale; set => scale = value < 0f ? 0f : value; }
        public static float realtimeSinceStartup => (float)realD;
        public static int frameCount { get; internal set; }

        // One frame of dt real seconds: game time moves by dt * timeScale.
        internal static void Advance(float dt)
        {
            frameCount++;
            realD += dt;
            deltaTime = dt * scale;
            timeD += deltaTime;
            smoothDeltaTime = frameCount == 1 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
        }

        internal static void Reset()
        {
            timeD = realD = 0;
            deltaTime = smoothDeltaTime = 0f;
            scale = 1f;
            frameCount = 0;
        }
    }
}
