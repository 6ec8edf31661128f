using System;
using System.Collections;
using System.Diagnostics;
using System.Text;
using Svelto.Tasks;
using UnityEngine.Events;

namespace FFMPEG
{
    /// <summary>
    /// Converts audio files with ffmpeg; the destination's extension gives the format. The program
    /// runs in the background and the callback comes in a frame of the engine's loop, with whether
    /// ffmpeg succeeded and the end of its error output.
    /// </summary>
    public class AudioConverter
    {
        private const int _MESSAGE_LENGTH = 1000;

        private static AudioConverter _instance;

        public static AudioConverter Instance { get { return _instance ?? (_instance = new AudioConverter()); } }

        public void Convert(string sourcePath, string destinationPath, UnityAction<bool, string> callback)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(FfmpegMain.InitializeFfmpegPath())
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true
            };
            // -nostdin keeps ffmpeg off the editor's input; -y overwrites the destination.
            foreach (string argument in new[] { "-nostdin", "-y", "-i", sourcePath, destinationPath })
            {
                startInfo.ArgumentList.Add(argument);
            }

            Process process = new Process { StartInfo = startInfo };
            StringBuilder errorOutput = new StringBuilder();
            process.ErrorDataReceived += (sender, args) =>
            {
                lock (errorOutput)
                {
                    errorOutput.AppendLine(args.Data);
                }
            };

            try
            {
                process.Start();
            }
            catch (Exception exception)
            {
                process.Dispose();
                callback(false, exception.Message);
                return;
            }

            process.BeginErrorReadLine();
            TaskRunner.Instance.AllocateNewTaskRoutine()
                      .SetScheduler(StandardSchedulers.coroutineScheduler)
                      .SetEnumerator(WaitForExit(process, errorOutput, callback))
                      .Start();
        }

        private static IEnumerator WaitForExit(Process process, StringBuilder errorOutput, UnityAction<bool, string> callback)
        {
            while (!process.HasExited)
            {
                yield return null;
            }

            // This wait also lets the rest of the error output arrive.
            process.WaitForExit();
            bool isSucceeded = process.ExitCode == 0;
            process.Dispose();

            string message;
            lock (errorOutput)
            {
                message = errorOutput.ToString().Trim();
            }

            if (message.Length > _MESSAGE_LENGTH)
            {
                message = message.Substring(message.Length - _MESSAGE_LENGTH);
            }

            callback(isSucceeded, message);
        }
    }
}
