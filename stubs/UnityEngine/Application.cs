// Part of the stand-in for the Unity engine: Application (paths, platform, LoadLevel, Quit, OpenURL) and Screen.
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Application reports a fixed player state, with platform taken from EngineHost and paths
    /// under the working directory; Screen keeps one resolution, which SetResolution replaces.
    /// </summary>
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        OSXWebPlayer = 3,
        WindowsWebPlayer = 5,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public static class Application
    {
        internal static LogCallback logCallback;

        // Unity 4: one handler gets every Debug.Log* message.
        public static void RegisterLogCallback(LogCallback handler) => logCallback = handler;
        internal static bool quitRequested;

        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static RuntimePlatform platform => EngineHost.Platform;
        public static string dataPath { get; internal set; } = Path.Combine(Directory.GetCurrentDirectory(), "Data");
        public static string persistentDataPath { get; internal set; } = Path.Combine(Directory.GetCurrentDirectory(), "Persistent");
        public static string streamingAssetsPath { get; internal set; } = Path.Combine(Directory.GetCurrentDirectory(), "StreamingAssets");
        public static int targetFrameRate { get; set; } = -1;

        // The old scene goes at the end of the frame; DontDestroyOnLoad objects stay.
        public static void LoadLevel(string name) => Engine.pendingLevel = name;

        /// <summary>
        /// Quit only sends OnApplicationQuit to behaviours that are not destroyed and whose object
        /// is live, then saves PlayerPrefs unless a handler called CancelQuit; unlike Unity, which
        /// ends the player, Quit itself does not stop the process.
        /// </summary>
        public static void Quit()
        {
            quitRequested = true;
            foreach (var mb in Engine.behaviours.Where(b => !b.destroyed && b.gameObject.live).ToList())
                Engine.Call(mb, "OnApplicationQuit");
            if (quitRequested) PlayerPrefs.Save();
        }

        public static void CancelQuit() => quitRequested = false;

        // There is no browser: the URL is printed.
        public static void OpenURL(string url) => System.Console.WriteLine("OpenURL: " + url);
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public static class Screen
    {
        static Resolution current = new Resolution { width = 1024, height = 768, refreshRate = 60 };

        public static int width => current.width;
        public static int height => current.height;
        public static bool fullScreen { get; set; }
        public static bool showCursor { get; set; } = true;
        public static Resolution currentResolution => current;
        public static Resolution[] resolutions => new[] { new Resolution { width = 1024, height = 768, refreshRate = 60 }, new Resolution { width = 1280, height = 800, refreshRate = 60 }, new Resolution { width = 1920, height = 1080, refreshRate = 60 } };

        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen, 0);

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            current = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : 60 };
            fullScreen = fullscreen;
        }
    }
}
