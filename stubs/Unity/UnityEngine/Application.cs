// Stand-in for UnityEngine.Application (Unity engine): data folders from env UNITY_DATA_PATH, isPlaying, version, Quit.
using System;
using System.IO;

namespace UnityEngine
{
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum SystemLanguage { English = 10, Unknown = 42 }

    public static class Application
    {
        static bool s_Quitting;

        public static bool isPlaying => !s_Quitting;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        public static bool isFocused => true;
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static string version { get; set; } = "1.0.0";
        public static string productName { get; set; } = "Obletro";
        public static string companyName { get; set; } = "DefaultCompany";
        public static string identifier { get; set; } = "com.DefaultCompany.Obletro";
        public static string unityVersion => "2019.4.40f1";
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        /// <summary>
        /// This is fixed at LinuxPlayer whatever the host is, whereas Unity reports the platform it
        /// actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        static string DataRoot => Environment.GetEnvironmentVariable("UNITY_DATA_PATH");

        public static string persistentDataPath
        {
            get
            {
                var root = DataRoot;
                // Without UNITY_DATA_PATH this uses ~/.config/unity3d/productName, while Unity on
                // Linux also puts companyName between unity3d and the product name.
                var p = !string.IsNullOrEmpty(root) ? Path.Combine(root, "persistent")
                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", productName);
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static string temporaryCachePath
        {
            get
            {
                var root = DataRoot;
                var p = !string.IsNullOrEmpty(root) ? Path.Combine(root, "cache") : Path.Combine(Path.GetTempPath(), productName);
                Directory.CreateDirectory(p);
                return p;
            }
        }

        public static event Action quitting;
        public static event Func<bool> wantsToQuit;

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (s_Quitting) return;
            if (wantsToQuit != null) foreach (Func<bool> f in wantsToQuit.GetInvocationList()) if (!f()) return;
            s_Quitting = true;
            EngineLoop.Quit();
            PlayerPrefs.Save();
            quitting?.Invoke();
        }

        /// <summary>
        /// This only logs the URL, unlike Unity, which hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        internal static void ResetForTests() { s_Quitting = false; }
    }
}
