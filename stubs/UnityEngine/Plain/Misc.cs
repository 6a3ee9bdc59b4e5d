// Stand-in of UnityEngine.GUI, GUIStyle, GUIStyleState, ColorUtility, AndroidJavaObject and AndroidJavaClass, and of the namespaces UnityEngine.Android (Permission),
// UnityEngine.Assertions (Assert, Must), UnityEngine.Scripting (PreserveAttribute) and UnityEngine.Serialization
// (FormerlySerializedAsAttribute). They keep what is set on them; nothing is drawn, and there is no Java VM to call.
using System;
using System.Globalization;

namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public static class GUI
    {
        // immediate-mode GUI draws nothing
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public static class ColorUtility
    {
        // #RGB, #RRGGBB, #RGBA, #RRGGBBAA or a colour name, as Unity accepts them
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString)) return false;
            if (htmlString[0] != '#') return Named(htmlString.ToLowerInvariant(), out color);
            string hex = htmlString.Substring(1);
            if (!uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out _)) return false;
            if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => new string(c, 2)));
            if (hex.Length != 6 && hex.Length != 8) return false;
            byte Part(int i) => byte.Parse(hex.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            color = new Color(Part(0) / 255f, Part(1) / 255f, Part(2) / 255f, hex.Length == 8 ? Part(3) / 255f : 1f);
            return true;
        }

        static bool Named(string name, out Color color)
        {
            switch (name)
            {
                case "red": color = new Color(1f, 0f, 0f, 1f); return true;
                case "cyan": case "aqua": color = new Color(0f, 1f, 1f, 1f); return true;
                case "blue": color = new Color(0f, 0f, 1f, 1f); return true;
                case "darkblue": color = new Color(0f, 0f, 160f / 255f, 1f); return true;
                case "lightblue": color = new Color(173f / 255f, 216f / 255f, 230f / 255f, 1f); return true;
                case "purple": color = new Color(128f / 255f, 0f, 128f / 255f, 1f); return true;
                case "yellow": color = new Color(1f, 1f, 0f, 1f); return true;
                case "lime": color = new Color(0f, 1f, 0f, 1f); return true;
                case "fuchsia": case "magenta": color = new Color(1f, 0f, 1f, 1f); return true;
                case "white": color = new Color(1f, 1f, 1f, 1f); return true;
                case "silver": color = new Color(192f / 255f, 192f / 255f, 192f / 255f, 1f); return true;
                case "grey": case "gray": color = new Color(128f / 255f, 128f / 255f, 128f / 255f, 1f); return true;
                case "black": color = new Color(0f, 0f, 0f, 1f); return true;
                case "orange": color = new Color(1f, 165f / 255f, 0f, 1f); return true;
                case "brown": color = new Color(165f / 255f, 42f / 255f, 42f / 255f, 1f); return true;
                case "maroon": color = new Color(128f / 255f, 0f, 0f, 1f); return true;
                case "green": color = new Color(0f, 128f / 255f, 0f, 1f); return true;
                case "olive": color = new Color(128f / 255f, 128f / 255f, 0f, 1f); return true;
                case "navy": color = new Color(0f, 0f, 128f / 255f, 1f); return true;
                case "teal": color = new Color(0f, 128f / 255f, 128f / 255f, 1f); return true;
                default: color = new Color(0f, 0f, 0f, 1f); return false;
            }
        }

    }
}

namespace UnityEngine
{
    // the player is not on Android: there is no Java VM to reach
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args) { throw new Exception("AndroidJavaObject: there is no Java VM in this player (" + className + ")"); }
        public T GetStatic<T>(string fieldName) => default;
        public void Call(string methodName, params object[] args) { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.Android
{
    // the game imports the namespace and calls nothing in it
    public struct Permission { }
}

namespace UnityEngine.Assertions
{
    // the game imports the namespace and calls nothing in it
    public static class Assert { }
}

namespace UnityEngine.Assertions.Must
{
    // the game imports the namespace and calls nothing in it
    public static class MustExtensions { }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public class PreserveAttribute : Attribute { }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
        public string oldName { get; }
    }
}
