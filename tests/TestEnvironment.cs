/*
 * Sets up, once per test process, a temporary folder tree, a linked ffmpeg binary and loopback
 * HTTP services for image search, sign-in and video upload, and points the editor at them through
 * environment variables. The static constructor runs before any member is first used, so every
 * test that calls Fresh or reads Port already has the services running. Fresh gives each test its
 * own persistent data folder, and WriteWav and WritePng create input files for the tests. The
 * assembly attribute turns off parallel test runs, which matters because the environment variables
 * and the counter are shared by the whole process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using WebServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The settings the engine stand-in reads, the local web services and a fresh engine for each test.
/// </summary>
public static class TestEnvironment
{
    /// <summary>
    /// The process id is part of the name, so test processes running at the same time on one
    /// machine each get their own folder tree.
    /// </summary>
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "editor-tests-" + Process.GetCurrentProcess().Id);
    public static readonly string SearchImages = Path.Combine(Root, "SearchImages");
    public static readonly string Uploads = Path.Combine(Root, "Uploads");
    /// <summary>
    /// Assigned once in the static constructor; all local services listen on this loopback port.
    /// </summary>
    public static readonly int Port;
    /// <summary>
    /// Counts calls to Fresh, so each call gets a new numbered folder.
    /// </summary>
    private static int _count;

    static TestEnvironment()
    {
        string streamingAssets = Path.Combine(Root, "StreamingAssets");
        // The link named ffmpeg.exe in this folder points at the ffmpeg found on PATH, so a lookup
        // of ffmpeg.exe under Plugins/WIN/x86 reaches a real program.
        string plugins = Path.Combine(streamingAssets, "Plugins", "WIN", "x86");
        Directory.CreateDirectory(plugins);
        Directory.CreateDirectory(SearchImages);
        // Which throws FileNotFoundException when ffmpeg is absent. That makes the static
        // constructor fail, so every test that touches TestEnvironment fails with
        // TypeInitializationException.
        File.CreateSymbolicLink(Path.Combine(plugins, "ffmpeg.exe"), Which("ffmpeg"));
        Environment.SetEnvironmentVariable("UNITY_STREAMING_ASSETS_PATH", streamingAssets);

        // Binding to port 0 lets the OS choose a free loopback port; its number is read and the
        // listener is stopped, so LocalServices can bind that port next.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint) probe.LocalEndpoint).Port;
        probe.Stop();
        string local = "http://127.0.0.1:" + Port;
        LocalServices services = new LocalServices(Port);
        // The same instance is registered as the oauth2 route and also handed to VideoSiteService,
        // so the two share it.
        SignInService signIn = new SignInService("editor-desktop.apps.googleusercontent.com");
        // Search hits are served from the SearchImages folder, which tests fill before searching;
        // the service gets its own base URL under /pixabay.
        services.Add("pixabay", new ImageSearchService(SearchImages, "test-key", local + "/pixabay"));
        services.Add("oauth2", signIn);
        services.Add("googleapis", new VideoSiteService(Uploads, "editor-api-key", signIn));
        services.Start();
        // Each entry maps a public origin to a local route, and entries are separated by
        // semicolons. UploadTests rewrites /oauth2 in this value to break sign-in, so the route
        // names here and there must stay in step.
        Environment.SetEnvironmentVariable("UNITY_WWW_REDIRECT", "https://pixabay.com=" + local + "/pixabay;"
            + "https://www.googleapis.com=" + local + "/googleapis;https://oauth2.googleapis.com=" + local + "/oauth2");
    }

    /// <summary>
    /// A new engine and an empty data folder; the project's own singletons forget the old folder.
    /// </summary>
    public static string Fresh()
    {
        // Pre-increment, so the first call gives persistent1. The folder is only named here, not
        // created; tests that need it on disk create it from the returned path.
        string persistent = Path.Combine(Root, "persistent" + ++_count);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", persistent);
        // Setting null removes the variable, so a WAV chosen by an earlier test does not carry
        // over into the next one.
        Environment.SetEnvironmentVariable("UNITY_MICROPHONE_WAV", null);
        // The variables are set before Host.Reset, so whatever the reset reads already sees this
        // test's folder.
        Host.Reset();
        foreach (Type type in new[] { typeof(TelneMex.Audio.GlobalAudioManager), typeof(TelneMex.Audio.PresentationAudioManager),
                     typeof(TelneMex.Audio.CommonAudioManager) })
        {
            // The field is static, so the target is null. If a manager no longer has a private
            // static _instance field, GetField returns null and this line throws
            // NullReferenceException.
            type.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
        return persistent;
    }

    /// <summary>
    /// A 16-bit mono WAV at 22050 Hz: a 440 Hz tone during each (from, to) pair of seconds, silence elsewhere.
    /// </summary>
    public static string WriteWav(string path, float seconds, params float[] voiced)
    {
        const int rate = 22050;
        // The sample count is truncated. For example, 2 s gives 44100 samples, 88200 data bytes
        // and a RIFF size of 36 + 88200.
        int count = (int) (seconds * rate);
        using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
        {
            writer.Write(new[] { 'R', 'I', 'F', 'F' });
            // RIFF chunk size: 36 bytes of WAVE tag, fmt chunk and data header that follow this
            // field, plus the sample bytes.
            writer.Write(36 + count * 2);
            writer.Write(new[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
            // The fmt chunk is 16 bytes long, followed by format 1 (PCM) and a channel count of 1.
            writer.Write(16);
            writer.Write((short) 1);
            writer.Write((short) 1);
            writer.Write(rate);
            // Byte rate is the rate times 2 bytes per mono 16-bit sample; block align 2 and 16
            // bits per sample follow.
            writer.Write(rate * 2);
            writer.Write((short) 2);
            writer.Write((short) 16);
            writer.Write(new[] { 'd', 'a', 't', 'a' });
            writer.Write(count * 2);
            for (int index = 0; index < count; index++)
            {
                float time = (float) index / rate;
                bool on = false;
                // The test pair + 1 < Length drops an unpaired last value, so (0.5, 1, 3) voices
                // only 0.5 s to 1 s.
                for (int pair = 0; pair + 1 < voiced.Length; pair += 2)
                {
                    // Intervals include their start and exclude their end, and overlapping pairs
                    // simply OR together. At 22050 Hz, the pair (0.5, 1) turns on samples 11025 to
                    // 22049.
                    on |= time >= voiced[pair] && time < voiced[pair + 1];
                }
                // An amplitude of 12000 stays inside the short range, so the cast never wraps.
                writer.Write((short) (on ? 12000 * Math.Sin(2 * Math.PI * 440 * time) : 0));
            }
        }
        return path;
    }

    /// <summary>
    /// A PNG picture of the given size.
    /// </summary>
    public static string WritePng(string path, int width, int height)
    {
        // The texture is encoded as created, with no pixels written; the tests here only read its
        // size.
        Texture2D texture = new Texture2D(width, height);
        File.WriteAllBytes(path, texture.EncodeToPNG());
        return path;
    }

    private static string Which(string program)
    {
        // PATH is split on ':' only. An unset PATH yields one empty folder, and then the bare
        // program name is checked against the working directory.
        foreach (string folder in (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(':'))
        {
            string path = Path.Combine(folder, program);
            if (File.Exists(path))
            {
                return path;
            }
        }
        throw new FileNotFoundException(program + " is not installed");
    }
}
