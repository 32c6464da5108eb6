// Stand-in for Unity's player loop and input (UnityEngine): the host calls PlayerLoop.Frame once a
// frame and moves the mouse and presses keys through Input; Time, Event, Cursor and Screen as the
// game reads them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

        /// <summary>
        /// Awake for every behaviour on an active object that has not had it, Start before a
        /// behaviour's first Update, Update, then OnGUI for each queued key event and for Repaint.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (var b in behaviours.ToArray())
            {
                if (!b.awoken && !b.destroyed && b.gameObject.activeInHierarchy) { b.awoken = true; b.Call("Awake"); }
            }
            foreach (var b in Live()) if (!b.started) { b.started = true; b.Call("Start"); }
            foreach (var b in Live()) if (b.started) b.Call("Update");
            foreach (var e in Input.TakeEvents())
            {
                Event.current = e;
                if (e.type == EventType.Repaint) GUI.drawn.Clear();
                foreach (var b in Live()) b.Call("OnGUI");
            }
            Input.EndFrame();
        }

        private static IEnumerable<MonoBehaviour> Live() => behaviours.ToArray().Where(b => b.awoken && !b.destroyed && b.isActiveAndEnabled);

        /// <summary>Destroys every object and resets the stand-ins' static state.</summary>
        public static void Unload()
        {
            foreach (var go in GameObject.all.ToArray()) Object.Destroy(go);
            Time.time = Time.deltaTime = 0f;
            Input.Reset();
            Cursor.lockState = CursorLockMode.None;
            GUI.drawn.Clear();
            GUI.color = Color.white;
            GUI.skin = null;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height are settable here and start at 800 by 600, unlike Unity, where they are
        /// read-only and give the real size of the game window.
        /// </summary>
        public static int width { get; set; } = 800;
        public static int height { get; set; } = 600;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    /// <summary>
    /// This stub has only seven key codes, with values 0 to 6. Unity's KeyCode has far more keys,
    /// and its numbers differ: Space there is 32, not 1.
    /// </summary>
    public enum KeyCode { None, Space, UpArrow, DownArrow, RightArrow, LeftArrow, F5 }

    public enum EventType { KeyDown, KeyUp, Repaint }

    public class Event
    {
        public static Event current { get; internal set; }
        public EventType type { get; private set; }
        public KeyCode keyCode { get; private set; }
        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
        internal Event(EventType type, KeyCode keyCode) { this.type = type; this.keyCode = keyCode; }
    }

    public static class Input
    {
        private static bool[] held = new bool[3], down = new bool[3];
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static readonly List<Event> events = new List<Event>();

        public static Vector3 mousePosition { get; private set; }
        public static bool GetMouseButton(int button) => held[button];
        public static bool GetMouseButtonDown(int button) => down[button];
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        // Host-facing: what the player does before the next frame.
        public static void MoveMouse(Vector3 position) => mousePosition = position;
        public static void PressMouse(int button) { down[button] = !held[button]; held[button] = true; }
        public static void ReleaseMouse(int button) => held[button] = false;
        public static void PressKey(KeyCode key) { keysDown.Add(key); events.Add(new Event(EventType.KeyDown, key)); }
        public static void ReleaseKey(KeyCode key) => events.Add(new Event(EventType.KeyUp, key));

        internal static Event[] TakeEvents()
        {
            events.Add(new Event(EventType.Repaint, KeyCode.None));
            var taken = events.ToArray();
            events.Clear();
            return taken;
        }

        internal static void EndFrame()
        {
            down = new bool[3];
            keysDown.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
            held = new bool[3];
            events.Clear();
            mousePosition = Vector3.zero;
        }
    }
}
