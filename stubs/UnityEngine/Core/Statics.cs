// Stands in for Unity's Time, Application, Screen, SleepTimeout, Input and Debug (game time comes from EngineLoop).
using System;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get { return (float)EngineLoop.time; } }
        public static float deltaTime { get { return EngineLoop.FrameSeconds; } }
        public static float unscaledDeltaTime { get { return EngineLoop.FrameSeconds; } }
        /// <summary>Game time too: nothing waits in real time.</summary>
        public static float realtimeSinceStartup { get { return (float)EngineLoop.time; } }
    }

    public static class Application
    {
        public static string dataPath = "";
        public static string persistentDataPath = "";
        public static string streamingAssetsPath = "";
        public static int targetFrameRate = -1;
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
    }

    public static class Screen
    {
        public static int width { get { return 720; } }
        public static int height { get { return 1280; } }
        public static int sleepTimeout = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Input
    {
        public static bool multiTouchEnabled = true;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine(message); }
    }
}
