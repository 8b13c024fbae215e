// Stand-in for the Unity engine's input, cursor, application, screen, camera, renderer and texture
// parts: only the members that the game's scripts and the example host call.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>Set by the host for one frame.</summary>
    public static class Input
    {
        internal static readonly HashSet<string> buttons = new HashSet<string>();
        internal static bool mouseDown;
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetButtonDown(string buttonName) => buttons.Contains(buttonName);
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        internal static void EndFrame() { buttons.Clear(); mouseDown = false; }
    }

    public enum CursorMode { Auto }

    public static class Cursor
    {
        internal static Texture2D current;
        /// <summary>
        /// The hotspot and mode are ignored; only the texture is kept.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => current = texture;
    }

    public static class Application
    {
        static string dataPath;
        internal static bool quitting;

        public static string persistentDataPath
        {
            get => dataPath ?? (persistentDataPath = Path.Combine(Directory.GetCurrentDirectory(), "saves"));
            internal set { dataPath = Path.GetFullPath(value).TrimEnd('/'); Directory.CreateDirectory(dataPath); }
        }

        public static void Quit() => quitting = true;
        /// <summary>
        /// The URL is printed instead of opened.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("Opening " + url);
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 800 by 600, unlike Unity, which reports the real window.
        /// </summary>
        public static int width => 800;
        public static int height => 600;
    }

    /// <summary>An orthographic camera looking down the z axis.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;

        public static Camera main
        {
            get
            {
                foreach (var c in Object.FindObjectsOfType<Camera>())
                    if (c.enabled && c.tag == "MainCamera") return c;
                return null;
            }
        }

        Vector2 half => new Vector2(orthographicSize * Screen.width / Screen.height, orthographicSize);

        public Vector3 WorldToViewportPoint(Vector3 p) => new Vector3(
            (p.x - transform.position.x) / (2 * half.x) + 0.5f, (p.y - transform.position.y) / (2 * half.y) + 0.5f, p.z - transform.position.z);

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p) => new Vector3(
            (p.x / Screen.width - 0.5f) * 2 * half.x + transform.position.x, (p.y / Screen.height - 0.5f) * 2 * half.y + transform.position.y, p.z + transform.position.z);
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public class Sprite : Object
    {
        public Bounds bounds;
    }

    public class Texture2D : Object
    {
        readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public int width { get; }
        public int height { get; }

        public Color GetPixel(int x, int y) => pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
    }
}
