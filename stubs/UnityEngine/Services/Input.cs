// Stand-in of UnityEngine.Input: buttons, keys, axes, mouse and touches, whose state the host sets for a frame (Input.Press).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<string> down = new HashSet<string>(), held = new HashSet<string>(), up = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly List<Touch> touchList = new List<Touch>();

        /// <summary>Stand-in only: holds a button, key (KeyCode name) or mouse button ("Mouse0") for the next frame.</summary>
        public static void Press(string name) { down.Add(name); held.Add(name); }
        /// <summary>Stand-in only: sets an axis until it is set again.</summary>
        public static void SetAxis(string name, float value) => axes[name] = value;

        internal static void EndFrame()
        {
            up.Clear();
            up.UnionWith(held);
            held.Clear(); down.Clear();
        }

        internal static void Reset() { EndFrame(); up.Clear(); axes.Clear(); touchList.Clear(); mousePosition = Vector3.zero; mouseScrollDelta = Vector2.zero; }

        public static bool GetButton(string buttonName) => held.Contains(buttonName);
        public static bool GetButtonDown(string buttonName) => down.Contains(buttonName);
        public static bool GetButtonUp(string buttonName) => up.Contains(buttonName);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key.ToString());
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
        public static bool GetMouseButton(int button) => held.Contains("Mouse" + button);
        public static bool GetMouseButtonDown(int button) => down.Contains("Mouse" + button);
        public static bool GetMouseButtonUp(int button) => up.Contains("Mouse" + button);
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static int touchCount => touchList.Count;
        public static Touch GetTouch(int index) => touchList[index];
    }
}
