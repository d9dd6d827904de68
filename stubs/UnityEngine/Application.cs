// Stand-in for Unity's Application: data folders, the quit request and the log event.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        // Called for every Debug message, from the thread that logged it.
        public static event LogCallback logMessageReceived;

        // The folder named by GAME_DATA_PATH, else one under the user's local application data; created on first use.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
                    if (string.IsNullOrEmpty(root)) root = Path.GetTempPath();
                    path = Path.Combine(root, "CityGame");
                }
                path = Path.GetFullPath(path);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        // The folder of the running program.
        public static string dataPath
        {
            get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar); }
        }

        public static bool isPlaying { get { return true; } }

        public static int targetFrameRate { get; set; } = -1;

        public static string version { get { return "1.0"; } }

        // Not Unity: true once Quit was called; Engine.Run stops and Engine.Reset clears it.
        public static bool isQuitting { get; internal set; }

        public static void Quit()
        {
            isQuitting = true;
        }

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null) handler(condition, stackTrace, type);
        }
    }
}
