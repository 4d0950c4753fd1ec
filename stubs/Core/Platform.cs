// Stand-in for Unity's Debug, Gizmos, Application, Screen, Display, Cursor and QualitySettings (not Unity's code): written from what the game calls.
using System;

namespace UnityEngine
{
    // Log is silent; warnings, errors and exceptions go to standard error.
    public static class Debug
    {
        public static void Log(object message) { }
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception exception) { EngineLoop.Errors.Add(exception); Console.Error.WriteLine("Exception: " + exception); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        public static bool isMobilePlatform { get; set; }

        // Sends OnApplicationQuit to every awake MonoBehaviour (the host calls it when it ends).
        public static void Quit()
        {
            // This only sends the message and the program keeps running, unlike Unity, where Quit
            // also closes the player.
            foreach (var b in EngineLoop.s_behaviours.ToArray()) if (b.m_awoken && !b.m_destroyed) b.Send(MonoBehaviour.QuitMsg);
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// In this stub the safe area is always the whole screen. Unity gives the part of the
        /// device screen that nothing covers, which can be smaller.
        /// </summary>
        public static Rect safeArea => new Rect(0f, 0f, width, height);
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        public int systemWidth { get; set; } = 1920;
        public int systemHeight { get; set; } = 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}

namespace UnityEngine.Device
{
    public static class Application
    {
        public static bool isMobilePlatform => UnityEngine.Application.isMobilePlatform;
    }
}
