/*
 * Lets the user name a video, then a coroutine gathers the slides on the timeline and refreshes
 * their thumbnails. It saves the thumbnails as PNG files in a temporary folder with an ffmpeg
 * concat list, and runs ffmpeg without blocking the frame. The ffmpeg arguments turn the pictures
 * into a 30 fps video and mix every audio track, each delayed to its start, at the presentation's
 * sound volume. On exit code 0 OnSuccessfulExport gets the video path; otherwise the last line
 * ffmpeg wrote to stderr is shown. The temporary folder is deleted in both cases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using FFMPEG;
using JetBrains.Annotations;
using TelneMex.Presentations;
using TelneMex.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TelneMex.UI.PublishSettings
{
    /// <summary>
    /// The publish settings window: exports the presentation to a video with ffmpeg, each timeline
    /// slide's picture for its duration and the soundtracks from their start times.
    /// </summary>
    public class PublishSettingsController : UIWindow
    {
        private const string _VIDEO_FOLDER = "Videos";
        private const string _VIDEO_EXTENSION = ".mp4";
        private const int _FRAME_RATE = 30;

        /// <summary>
        /// Set in Awake, so the last instance to wake is the one reached through Instance.
        /// </summary>
        public static PublishSettingsController Instance { get; private set; }

        [SerializeField]
        private GameObject window;

        /// <summary>
        /// Sits on the file name's InputField and drops the characters a file name can not hold.
        /// </summary>
        [SerializeField]
        private CustomInputField fileNameField;

        /// <summary>
        /// Gets the video's path after an export that succeeded.
        /// </summary>
        public UnityAction<string> OnSuccessfulExport;

        private void Awake()
        {
            Instance = this;
        }

        public override void ShowWindow()
        {
            base.ShowWindow();
            window.SetActive(true);
        }

        public override void HideWindow()
        {
            window.SetActive(false);
            base.HideWindow();
        }

        public override void OnReturnKeyCode()
        {
            // Enter starts the export the same way as the button.
            Export();
        }

        /// <summary>
        /// The video goes to the Videos folder of the storage under the name in the field, as an
        /// .mp4 file when the name has no extension.
        /// </summary>
        [UsedImplicitly]
        public void Export()
        {
            // Trimmed first, so a name made only of spaces is refused like an empty one.
            var fileName = fileNameField.GetComponent<InputField>().text.Trim();
            if (string.IsNullOrEmpty(fileName))
            {
                MessageController.Instance.ShowErrorMessage(LocalizationManager.sharedInstance.Localize("Enter a file name for the video."));
                return;
            }

            HideWindow();
            var folder = Path.Combine(Configuration.DefaultStorage.RootPath, _VIDEO_FOLDER);
            Directory.CreateDirectory(folder);
            // "talk" becomes Videos/talk.mp4, while "talk.avi" is kept as typed and ffmpeg picks
            // the container from that extension. "my.talk" counts as having an extension, so no
            // ".mp4" is added.
            var videoPath = Path.Combine(folder, Path.HasExtension(fileName) ? fileName : fileName + _VIDEO_EXTENSION);
            StartCoroutine(ExportVideo(videoPath));
        }

        private IEnumerator ExportVideo(string videoPath)
        {
            // Start times only set the order. The video plays the pictures back to back, each for
            // its duration, so gaps between slides on the timeline do not appear.
            var slides = SlidesManager.Instance.SlideList
                .Where(slide => slide.Data.IsOnTimeline)
                .OrderBy(slide => slide.StartSlideTime)
                .ToList();
            if (slides.Count == 0)
            {
                MessageController.Instance.ShowErrorMessage(LocalizationManager.sharedInstance.Localize("The presentation has no slides on the timeline."));
                yield break;
            }

            foreach (var slide in slides)
            {
                slide.UpdateThumbnail();
            }
            // The thumbnails are rendered by the end of the frame.
            yield return new WaitForEndOfFrame();

            // A fresh folder per export, so the PNG files and the list of two exports never
            // collide.
            var workFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(workFolder);
            // ArgumentList hands each argument over as it is, so paths with spaces or quotes need
            // no escaping on the command line.
            var startInfo = new ProcessStartInfo(FfmpegMain.InitializeFfmpegPath())
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (var argument in GetArguments(slides, workFolder, videoPath))
            {
                startInfo.ArgumentList.Add(argument);
            }

            Process process;
            try
            {
                // Failing to start, for example with no ffmpeg executable at the resolved path,
                // still removes the work folder before reporting.
                process = Process.Start(startInfo);
            }
            catch (Exception exception)
            {
                Directory.Delete(workFolder, true);
                MessageController.Instance.ShowErrorMessage(LocalizationManager.sharedInstance.Localize("Failed to export the video.") + " " + exception.Message);
                yield break;
            }

            // Both redirected streams are drained in the background. ffmpeg writes progress to
            // stderr, and a full pipe would stall it so it never exits.
            process.StandardOutput.ReadToEndAsync();
            var errorOutput = process.StandardError.ReadToEndAsync();
            // Polls once per frame so the UI keeps running while ffmpeg works.
            while (!process.HasExited)
            {
                yield return null;
            }
            process.WaitForExit();
            // Deleted only after exit, because ffmpeg reads the PNG files and the list until it
            // ends.
            Directory.Delete(workFolder, true);

            if (process.ExitCode == 0)
            {
                if (OnSuccessfulExport != null)
                {
                    OnSuccessfulExport.Invoke(videoPath);
                }
            }
            else
            {
                // ffmpeg's final stderr line usually carries the reason. Blank output leaves only
                // the general message.
                var lines = errorOutput.Result.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                MessageController.Instance.ShowErrorMessage(LocalizationManager.sharedInstance.Localize("Failed to export the video.")
                    + " " + (lines.Length > 0 ? lines[lines.Length - 1] : string.Empty));
            }
        }

        /// <summary>
        /// The pictures go through ffmpeg's concat list with their durations (the last listed twice
        /// so its duration counts); each soundtrack is delayed to its start and the tracks are
        /// mixed; the video ends with the last slide.
        /// </summary>
        private static List<string> GetArguments(List<SlideController> slides, string workFolder, string videoPath)
        {
            var list = new StringBuilder();
            // Kept after the loop, so the last picture can be listed once more.
            var picturePath = string.Empty;
            var length = 0f;
            for (var index = 0; index < slides.Count; index++)
            {
                picturePath = Path.Combine(workFolder, index + ".png");
                ImageTools.SaveTexture(slides[index].Thumbnail, picturePath);
                // Inside single quotes a quote is written as '\'' (close, escaped quote, reopen),
                // so "it's" becomes 'it'\''s'.
                list.AppendLine("file '" + picturePath.Replace("'", "'\\''") + "'");
                list.AppendLine("duration " + ToText(slides[index].DurationInSeconds));
                // Slides 2 s and 3 s give the list file 0, duration 2, file 1, duration 3, file 1,
                // and length 5. That length later cuts the repeated last entry.
                length += slides[index].DurationInSeconds;
            }
            list.AppendLine("file '" + picturePath.Replace("'", "'\\''") + "'");
            var listPath = Path.Combine(workFolder, "slides.txt");
            File.WriteAllText(listPath, list.ToString());

            // -safe 0 lets the list hold absolute paths, -y overwrites an existing video, and
            // -nostdin keeps ffmpeg off the redirected stdin. The concat list is input 0.
            var arguments = new List<string> { "-nostdin", "-y", "-f", "concat", "-safe", "0", "-i", listPath };
            // fps repeats frames to a steady 30 per second. yuv420p needs even sides, so 1365x768
            // is scaled to 1364x768.
            var filter = new StringBuilder("[0:v]fps=" + _FRAME_RATE + ",scale=trunc(iw/2)*2:trunc(ih/2)*2,format=yuv420p[v]");
            var presentation = Presentation.Current;
            var tracks = presentation.AudioTracks.Items;
            for (var index = 0; index < tracks.Count; index++)
            {
                arguments.Add("-i");
                arguments.Add(tracks[index].Path);
                // Seconds to milliseconds: 1.25 gives 1250. The two values delay the first two
                // channels, and a mono track uses only the first.
                var delay = Mathf.RoundToInt(tracks[index].BeginFrom * 1000);
                // Audio inputs are numbered from 1 because input 0 is the slide list. Every track
                // gets the same volume.
                filter.Append(";[" + (index + 1) + ":a]volume=" + ToText(presentation.SoundsVolume)
                              + ",adelay=" + delay + "|" + delay + "[a" + index + "]");
            }
            if (tracks.Count > 0)
            {
                filter.Append(";");
                for (var index = 0; index < tracks.Count; index++)
                {
                    filter.Append("[a" + index + "]");
                }
                // Three tracks give "[a0][a1][a2]amix=inputs=3:duration=longest[a]". The mix lasts
                // as long as the longest delayed track.
                filter.Append("amix=inputs=" + tracks.Count + ":duration=longest[a]");
            }

            arguments.AddRange(new[] { "-filter_complex", filter.ToString(), "-map", "[v]" });
            if (tracks.Count > 0)
            {
                // Without tracks no audio is mapped, so the video has no audio stream.
                arguments.AddRange(new[] { "-map", "[a]" });
            }
            // Cuts the output at the slides' total, so a longer soundtrack is trimmed to the last
            // slide's end.
            arguments.AddRange(new[] { "-t", ToText(length), videoPath });
            return arguments;
        }

        private static string ToText(float value)
        {
            // Invariant culture keeps the decimal point in every locale, so 2.5 is written "2.5",
            // never "2,5", and 3 is written "3".
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }
    }
}
