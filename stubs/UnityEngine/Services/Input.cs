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
        // held: pressed in the coming frame; last: held in the frame before (a button is down in its first held frame, up in the first after)
        static readonly HashSet<string> held = new HashSet<string>(), last = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly List<Touch> touchList = new List<Touch>();

        /// <summary>Stand-in only: holds a button, key (KeyCode name) or mouse button ("Mouse0") for the next frame.</summary>
        public static void Press(string name) => held.Add(name);
        /// <summary>Stand-in only: sets an axis until it is set again.</summary>
        public static void SetAxis(string name, float value) => axes[name] = value;

        internal static void EndFrame()
        {
            last.Clear();
            last.UnionWith(held);
            held.Clear();
            mouseScrollDelta = Vector2.zero;   // the wheel turns for one frame
        }

        internal static void Reset() { EndFrame(); last.Clear(); axes.Clear(); touchList.Clear(); mousePosition = Vector3.zero; }

        public static bool GetButton(string buttonName) => held.Contains(buttonName);
        public static bool GetButtonDown(string buttonName) => held.Contains(buttonName) && !last.Contains(buttonName);
        public static bool GetButtonUp(string buttonName) => last.Contains(buttonName) && !held.Contains(buttonName);
        public static bool GetKeyUp(KeyCode key) => GetButtonUp(key.ToString());
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
        public static bool GetMouseButton(int button) => held.Contains("Mouse" + button);
        public static bool GetMouseButtonDown(int button) => GetButtonDown("Mouse" + button);
        public static bool GetMouseButtonUp(int button) => GetButtonUp("Mouse" + button);
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static int touchCount => touchList.Count;
        public static Touch GetTouch(int index) => touchList[index];
    }
}
