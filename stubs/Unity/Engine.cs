// Stand-in for UnityEngine's engine services and small types: Input with KeyCode, Time, Application,
// Screen, Canvas, Camera, RectTransformUtility, TextAnchor, Sprite and Material. The host drives
// input and screen size.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Escape, Return, Space,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);

        // Host side: a key pressed for the coming frame, and the end of that frame.
        public static void Press(KeyCode key) => Down.Add(key);
        public static void EndFrame() => Down.Clear();
    }

    public static class Time
    {
        static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static float unscaledTime => (float)Clock.Elapsed.TotalSeconds;
    }

    public static class Application
    {
        public static bool isBatchMode => Array.IndexOf(Environment.GetCommandLineArgs(), "-batchmode") >= 0;
    }

    public static class Screen
    {
        // Settable by the host, unlike Unity's.
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Camera : Behaviour { }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public float scaleFactor = 1f;

        public Canvas rootCanvas
        {
            get
            {
                var root = this;
                for (var t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() is Canvas canvas) root = canvas;
                return root;
            }
        }
    }

    public static class RectTransformUtility
    {
        // World units are screen pixels here, whatever the camera.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
            => new Vector2(worldPoint.x, worldPoint.y);
    }

    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight,
        MiddleLeft, MiddleCenter, MiddleRight,
        LowerLeft, LowerCenter, LowerRight,
    }

    public sealed class Sprite : Object { }

    public class Material : Object { }
}
