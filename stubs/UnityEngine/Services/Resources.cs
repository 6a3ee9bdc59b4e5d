// Stand-in of UnityEngine.Resources and TextAsset: text assets are read from the project's Assets/Resources folder (Host.ResourcesPath);
// a Sprite, Texture, AudioClip or Material is a blank placeholder where a file of that name is there; prefabs are not part of the project.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Loads resources from files under Host.ResourcesPath: text files become a TextAsset holding
    /// raw bytes, other files a blank instance of the asked type, and Load returns a matching entry
    /// of the given dictionary first.
    /// </summary>
    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
        public byte[] bytes => data;
    }

    public static class Resources
    {
        static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".yml", ".fnt" };

        static string[] Files(string path)
        {
            path = path.Replace('\\', '/').Trim('/');
            if (Host.ResourcesPath == null) return new string[0];
            string dir = Path.Combine(Host.ResourcesPath, Path.GetDirectoryName(path) ?? "");
            string file = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return new string[0];
            return Directory.GetFiles(dir).Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), file, StringComparison.OrdinalIgnoreCase) && !f.EndsWith(".meta")).ToArray();
        }

        static Object Make(string file, Type type)
        {
            bool isText = textExtensions.Contains(Path.GetExtension(file).ToLowerInvariant());
            Object result = null;
            if (isText && type.IsAssignableFrom(typeof(TextAsset))) result = new TextAsset(File.ReadAllBytes(file));
            else if (!isText && type != typeof(Object) && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && !type.IsAbstract)
                result = (Object)Activator.CreateInstance(type, true);
            if (result != null) result.name = Path.GetFileNameWithoutExtension(file);
            return result;
        }

        /// <summary>
        /// Unlike Unity, which returns the asset found, this stub gives null for a non-text file
        /// here.
        /// </summary>
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        internal static readonly System.Collections.Generic.Dictionary<string, Object> given = new System.Collections.Generic.Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        public static Object Load(string path, Type systemTypeInstance) =>
            given.TryGetValue(path.Replace('\\', '/'), out var o) && systemTypeInstance.IsInstanceOfType(o) ? o
            : Files(path).Select(f => Make(f, systemTypeInstance)).FirstOrDefault(x => x != null);

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Host.ResourcesPath ?? "", path.Replace('\\', '/').Trim('/'));
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).Where(f => !f.EndsWith(".meta")).Select(f => Make(f, typeof(T))).OfType<T>().ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Engine.FindAll(typeof(T), true).OfType<T>().ToArray();
    }
}
