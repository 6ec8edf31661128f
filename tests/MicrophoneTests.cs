/*
 * Drives the microphone panel of the timeline stage through the test host, with the recording
 * device either fed from a generated WAV or absent. OpenPanel writes the WAV and sets the device
 * variable before the timeline opens. It then returns the WAV's own samples, so a test can hold
 * the recording against them. The tests cover a two-second recording checked sample by sample,
 * pausing and confirming with Return, and the layout without a device.
 */
using System;
using System.IO;
using System.Linq;
using TelneMex.Audio.Record;
using UnityEngine;
using Xunit;

public class MicrophoneTests
{
    /// <summary>
    /// The timeline stage with the microphone panel open and, when a WAV is given, the device playing it.
    /// </summary>
    private static float[] OpenPanel(bool device)
    {
        string root = Directory.CreateDirectory(TestEnvironment.Fresh()).FullName;
        string wav = TestEnvironment.WriteWav(Path.Combine(root, "voice.wav"), 4, 0.5f, 1.5f, 2.2f, 3);
        // A null value clears the variable, which is what brings the panel up without a device in
        // the last test.
        Environment.SetEnvironmentVariable("UNITY_MICROPHONE_WAV", device ? wav : null);
        SoundtrackTests.OpenTimeline();
        Host.Click(Host.Find("MicrophoneBtn"));
        Host.RunFrames(2);
        AudioClip clip = new WWW("file://" + wav).GetAudioClip();
        Assert.True(clip.LoadAudioData());
        var samples = new float[clip.samples];
        clip.GetData(samples, 0);
        return samples;
    }

    private static float[] Bars()
    {
        return Enumerable.Range(0, 8).Select(i => Host.Find("Bar" + i).transform.localScale.y).ToArray();
    }

    [Fact]
    public void TwoSecondsRecordedGiveAClipOfTheDevicesSamples()
    {
        float[] wav = OpenPanel(true);
        MicrophoneInput input = MicrophoneInput.Instance;
        Assert.NotNull(Host.Find("microphoneVizualization"));
        Assert.Null(Host.Find("informationText"));
        Assert.True(input.IsPaused);

        // The device position at the start press is needed to line the recorded clip up with the
        // WAV below.
        int start = Microphone.GetPosition(null);
        Host.Click(Host.Find("buttonToStartRecord"));
        Host.RunFor(2);
        Assert.Equal(2, input.RecordTime);
        Host.Click(Host.Find("MicrophonePanel/panel/closeButton"));
        Assert.False(Microphone.IsRecording(null));
        AudioClip clip = input.AudioSource.clip;
        Assert.StartsWith("MICROPHONE", clip.name);
        Assert.Equal(new[] { 1, 44100 }, new[] { clip.channels, clip.frequency });
        // The bounds are two seconds at 44100 Hz, with up to a tenth of a second (4410 samples) of
        // slack for the frame the close lands on.
        Assert.InRange(clip.samples, 2 * 44100, 2 * 44100 + 44100 / 10);

        // The clip holds each of the device's samples from the start press to the close once, in order. The WAV has
        // half the rate.
        var recorded = new float[clip.samples];
        clip.GetData(recorded, 0);
        // Each WAV sample covers two device positions, and only even absolute positions are
        // checked, so i starts at start % 2. With start 5, i starts at 1 and recorded[1] must
        // equal wav[3].
        for (int i = start % 2; i < recorded.Length; i += 2)
        {
            Assert.True(Math.Abs(recorded[i] - wav[(start + i) / 2]) < 1e-4, "sample " + i);
        }
    }

    [Fact]
    public void PauseKeepsTheBarsAndReturnUsesTheRecording()
    {
        OpenPanel(true);
        Host.Click(Host.Find("buttonToStartRecord"));
        Host.RunFor(1);
        Assert.Contains(Bars(), height => height > 0.01f);
        Host.Click(Host.Find("buttonToStartRecord"));
        float[] paused = Bars();
        Host.RunFor(0.5f);
        // After the pause, half a second of frames must leave every bar height unchanged.
        Assert.Equal(paused, Bars());

        Host.PressKey(KeyCode.Return);
        Host.RunFrames(1);
        Assert.Null(Host.Find("MicrophonePanel/panel"));
        // Return closes the panel and starts the countdown at 3, while the recorded clip stays on
        // the audio source.
        Assert.Equal("3", Host.Find("countdownText").GetComponent<UnityEngine.UI.Text>().text);
        Assert.StartsWith("MICROPHONE", MicrophoneInput.Instance.AudioSource.clip.name);
    }

    [Fact]
    public void WithoutDeviceTheInformationShows()
    {
        OpenPanel(false);
        Assert.NotNull(Host.Find("informationText"));
        Assert.Null(Host.Find("buttonToStartRecord"));
        Assert.Null(Host.Find("microphoneVizualization"));
        // 3725 seconds is 1 h, 2 min and 5 s, since 3600 + 120 + 5 = 3725.
        Assert.Equal("01h:02m:05s", MicrophoneInput.GetFormattedTime(3725));
    }
}
