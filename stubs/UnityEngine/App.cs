// Part of the stand-in for the Unity engine (not Unity's code): Application, Screen, Cursor,
// Input (set through StandIn) and Debug (writes to the console).
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public static class Application
    {
        internal static string sDataPath;

        public static string dataPath { get { return sDataPath ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets"); } }
        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
    }

    public static class Screen
    {
        internal static int sWidth = 1920, sHeight = 1080;

        public static int width { get { return sWidth; } }
        public static int height { get { return sHeight; } }
        public static Resolution currentResolution { get { return new Resolution { width = sWidth, height = sHeight, refreshRate = 60 }; } }
        /// <summary>
        /// Only the size is kept and the mode and refresh rate are ignored, so currentResolution
        /// reports this size at a fixed 60, whereas Unity applies the requested mode.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate) { sWidth = width; sHeight = height; }
    }

    public static class Cursor
    {
        public static bool visible = true;
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        internal static Vector3 sMousePosition;
        internal static bool sPressed, sPrevPressed, sDown, sUp;
        internal static Touch[] sTouches = new Touch[0];

        public static Vector3 mousePosition { get { return sMousePosition; } }
        /// <summary>
        /// Only button 0 can read as pressed here, whereas Unity also reports the right and middle
        /// buttons.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && sPressed; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && sDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && sUp; }
        public static int touchCount { get { return sTouches.Length; } }
        public static Touch GetTouch(int index) { return sTouches[index]; }

        // The mouse button's Down / Up edges of the frame that starts.
        internal static void BeginFrame()
        {
            sDown = sPressed && !sPrevPressed;
            sUp = !sPressed && sPrevPressed;
            sPrevPressed = sPressed;
        }
        internal static void Reset()
        {
            sMousePosition = Vector3.zero;
            sPressed = sPrevPressed = sDown = sUp = false;
            sTouches = new Touch[0];
        }
    }

    public static class Debug
    {
        static Debug() { if (Console.OutputEncoding.WebName != "utf-8") Console.OutputEncoding = new UTF8Encoding(false); }

        static void Write(string prefix, object message)
        {
            Console.Out.WriteLine(prefix + (message ?? "Null"));
            Console.Out.Flush();
        }
        public static void Log(object message) { Write("Log: ", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
        // Pauses the editor in Unity; the stand-in goes on.
        public static void Break() { }
    }
}
