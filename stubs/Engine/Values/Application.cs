// Stand-in for the engine's Application (UnityEngine): data folders come from the settings
// UNITY_PERSISTENT_DATA_PATH and UNITY_STREAMING_ASSETS_PATH; quitting is the host's.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        private static string _persistentDataPath;
        private static string _streamingAssetsPath;

        public static string persistentDataPath
        {
            get { return _persistentDataPath ?? (_persistentDataPath = Folder("UNITY_PERSISTENT_DATA_PATH", "persistent")); }
        }

        public static string streamingAssetsPath
        {
            get { return _streamingAssetsPath ?? (_streamingAssetsPath = Folder("UNITY_STREAMING_ASSETS_PATH", "StreamingAssets")); }
        }

        /// <summary>Asks every behaviour's OnApplicationQuit, then quits unless one of them called CancelQuit.</summary>
        public static void Quit()
        {
            Host.Quit();
        }

        public static void CancelQuit()
        {
            Host.CancelQuit();
        }

        /// <summary>There is no browser: the URL is printed.</summary>
        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("Open URL: " + url);
        }

        /// <summary>Forgets the folders so the settings are read again when next needed.</summary>
        internal static void ResetState()
        {
            _persistentDataPath = null;
            _streamingAssetsPath = null;
        }

        private static string Folder(string setting, string defaultName)
        {
            string path = Environment.GetEnvironmentVariable(setting);
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Directory.GetCurrentDirectory(), "Data", defaultName);
            }
            path = Path.GetFullPath(path).Replace('\\', '/').TrimEnd('/');
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
