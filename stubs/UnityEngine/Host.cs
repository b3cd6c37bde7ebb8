// Part of the stand-in for the Unity engine: EngineHost, the frame loop that the start and the tests drive.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static string projectRoot = Directory.GetCurrentDirectory();

        // Resets the world: destroys every object, clears registries, invokes and coroutines; clock to 0.
        public static void Init(string projectRoot, string dataRoot)
        {
            Engine.Reset();
            EngineHost.projectRoot = Path.GetFullPath(projectRoot);
            dataRoot = Path.GetFullPath(dataRoot);
            Application.dataPath = Path.Combine(dataRoot, "Data");
            Application.persistentDataPath = Path.Combine(dataRoot, "Persistent");
            Directory.CreateDirectory(Application.persistentDataPath);
            Application.streamingAssetsPath = Path.Combine(EngineHost.projectRoot, "StreamingAssets");
            Resources.Clear();
            Caching.Clear();
            PlayerPrefs.Load(Path.Combine(dataRoot, "PlayerPrefs.txt"));
            QuitRequested = false;
            Platform = RuntimePlatform.WindowsPlayer;
            Screen.SetResolution(1024, 768, false);
        }

        // The machine's hosts entries: a host name the game's addresses name, mapped to a loopback "127.0.0.1:port" that
        // WWW reaches instead (e.g. a web service played by the server stand-in's HTTP API). Kept across Init, as a
        // hosts file is.
        public static Dictionary<string, string> Hosts { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // The device the game runs on (Application.platform): a desktop player unless the host says otherwise.
        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.WindowsPlayer;

        public static float FrameDelta { get; set; } = 1f / 30f;
        public static int FrameCount => Time.frameCount;

        // True once the game called Application.Quit (and did not cancel it).
        public static bool QuitRequested { get => Application.quitRequested; private set => Application.quitRequested = value; }

        // Called after Application.LoadLevel destroyed the old scene, with the level name, to build the new one.
        public static Action<string> LevelLoader { get; set; }

        public static void Frame() => Engine.Frame(FrameDelta);

        // The mouse in screen pixels (origin at the bottom left, as Input.mousePosition).
        public static Vector3 MousePosition { get => Input.mouse; set => Input.mouse = value; }

        // Presses or releases a mouse button (0 left, 1 right, 2 middle); it shows from the next frame on,
        // one change per button per frame in the order asked.
        public static void MouseButton(int button, bool pressed)
        {
            if (button < 0 || button > 2) throw new ArgumentOutOfRangeException(nameof(button));
            Input.pending.Add((button, pressed));
        }

        // Moves the mouse there and clicks the left button: GetMouseButtonDown(0) in the next frame,
        // GetMouseButtonUp(0) in the frame after.
        public static void MouseClick(Vector3 screenPosition)
        {
            MousePosition = screenPosition;
            MouseButton(0, true);
            MouseButton(0, false);
        }

        // What the host types into the text field, and the button it presses, that the next OnGUI pass draws.
        public static void GuiType(string text) => GUI.typed = text;

        public static void GuiPress(string buttonText) => GUI.pressed = buttonText;

        // Presses a key for a frame: GetKeyDown(key) in the next frame, GetKeyUp(key) in the frame after.
        public static void KeyPress(KeyCode key) => Input.pendingKeys.Add(key);

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++) Frame();
        }

        // Frames until s seconds of game time have passed (real time while the game is paused by timeScale 0).
        public static void Seconds(float s)
        {
            double start = Time.timeD, realStart = Time.realD;
            while (Time.timeD - start < s - 1e-6 && !(Time.timeScale <= 0f && Time.realD - realStart >= s - 1e-6)) Frame();
        }

        // Frames until done() or maxSeconds of game time; true when done.
        public static bool Until(Func<bool> done, float maxSeconds = 30f)
        {
            double start = Time.realD;
            while (!done())
            {
                if (Time.realD - start >= maxSeconds) return false;
                Frame();
            }
            return true;
        }
    }
}
