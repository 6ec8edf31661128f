using UnityEngine;

namespace FFMPEG
{
    public static class FfmpegMain
    {
        /// <summary>
        /// Метод для инициализации пути к Ffmpeg.exe
        /// </summary>
        /// <returns>Путь к исполняемому файлу Ffmpeg</returns>
        public static string InitializeFfmpegPath()
        {
            return Application.streamingAssetsPath + "/Plugins/WIN/x86/ffmpeg.exe";
        }

        /// <summary>
        /// Метод для инициализации пути к Ffprobe.exe
        /// </summary>
        /// <returns>Путь к Ffprobe.exe</returns>
        public static string InitializeFfprobePath()
        {
            return Application.streamingAssetsPath + "/Plugins/WIN/x86/ffprobe.exe";
        }
    }
}
