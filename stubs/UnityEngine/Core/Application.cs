// Stand-in of UnityEngine.Application: paths set by the host, version, language and platform; OpenURL prints the address.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsPlayer = 2, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17 }
    public enum SystemLanguage { Belarusian = 3, Chinese = 6, English = 10, Japanese = 22, Korean = 23, Russian = 30, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }

    public static class Application
    {
        internal static string persistentDataPathOwn = "", streamingAssetsPathOwn = "";
        public static string persistentDataPath => persistentDataPathOwn;
        public static string streamingAssetsPath => streamingAssetsPathOwn;
        public static string version { get; } = "1.0";
        /// <summary>
        /// Only Russian or English, picked from the UI culture. Unity reports the device's language
        /// from its full list.
        /// </summary>
        public static SystemLanguage systemLanguage { get; } =
            System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ru" ? SystemLanguage.Russian : SystemLanguage.English;
        /// <summary>
        /// Always LinuxPlayer, whatever the real system is.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
        public static void Quit() { Host.QuitRequested = true; }
    }
}
