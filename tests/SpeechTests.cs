/*
 * Exercises SpeechManager against the speech-to-text client, checking the language list and the
 * recognition of generated clips. GetLanguageList and the two events are not public, so they are
 * reached through reflection with Internal. The helpers step the host's frames until a callback
 * has filled its value. Clip writes a three-second WAV that sounds only within the given start and
 * end pairs, which the timestamps asserted later match.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using IBM.Watson.DeveloperCloud.Services.SpeechToText.v1;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class SpeechTests
{
    private const BindingFlags Internal = BindingFlags.NonPublic | BindingFlags.Instance;

    private static SpeechManager Create()
    {
        var manager = new SpeechManager();
        manager.CreateSpeechToTextInstance("user", "password", null, "https://stream.watsonplatform.net/speech-to-text/api");
        return manager;
    }

    private static IList<string> Languages(SpeechManager manager)
    {
        IList<string> languages = null;
        UnityAction<IList<string>> callback = list => languages = list;
        typeof(SpeechManager).GetMethod("GetLanguageList", Internal).Invoke(manager, new object[] { callback });
        Assert.True(Host.RunUntil(() => languages != null, 20));
        return languages;
    }

    private static T Event<T>(SpeechManager manager, string name)
    {
        // This reads the event object itself, so listeners added to it are the ones the manager
        // invokes.
        return (T) typeof(SpeechManager).GetField(name, Internal).GetValue(manager);
    }

    private static AudioClip Clip(string root, string name, params float[] voiced)
    {
        AudioClip clip = new WWW("file://" + TestEnvironment.WriteWav(Path.Combine(root, name), 3, voiced)).GetAudioClip();
        Assert.True(clip.LoadAudioData());
        return clip;
    }

    [Fact]
    public void UsEnglishModelsComeFirst()
    {
        TestEnvironment.Fresh();
        IList<string> languages = Languages(Create());
        Assert.Equal(6, languages.Count);
        // The two US English models lead the six descriptions.
        Assert.Equal(new[] { true, true, false, false, false, false }, languages.Select(description => description.StartsWith("US English")));
    }

    [Fact]
    public void VoicedStretchesAreRecognizedAndSilenceFails()
    {
        string root = Directory.CreateDirectory(TestEnvironment.Fresh()).FullName;
        AudioClip voiced = Clip(root, "voiced.wav", 0.5f, 1, 2, 2.6f);
        AudioClip silent = Clip(root, "silent.wav");
        SpeechManager manager = Create();
        string model = Languages(manager)[0];
        var answers = new List<SpeechRecognitionEvent>();
        var failures = new List<string>();
        Event<SpeechTextReady>(manager, "onSpeechTextReady").AddListener(answers.Add);
        Event<SpeechTextFail>(manager, "onSpeechTextFail").AddListener(failures.Add);

        Assert.True(manager.Recognize(voiced, model));
        // Creating the client again while a request is pending means that request's answer never
        // arrives.
        manager.CreateSpeechToTextInstance("user", "password", null, "https://stream.watsonplatform.net/speech-to-text/api");
        Host.RunFrames(5);
        Assert.Empty(answers);

        Assert.True(manager.Recognize(voiced, model));
        Assert.True(Host.RunUntil(() => answers.Count > 0, 20));
        SpeechRecognitionResult[] results = answers[0].results;
        // Each voiced stretch becomes its own result, with timestamps from 0.5 to 1.0 and from 2.0
        // to 2.6.
        Assert.Equal(2, results.Length);
        Assert.Equal(0.5, results[0].alternatives[0].Timestamps[0].Start, 2);
        Assert.Equal(1.0, results[0].alternatives[0].Timestamps[0].End, 2);
        Assert.Equal(2.0, results[1].alternatives[0].Timestamps[0].Start, 2);
        Assert.Equal(2.6, results[1].alternatives[0].Timestamps[0].End, 2);

        // The first silent request reports nothing within five frames. After the listener is added
        // again, the next request reports the message exactly once and adds no answer.
        Assert.True(manager.Recognize(silent, model));
        Host.RunFrames(5);
        Assert.Empty(failures);
        Event<SpeechTextFail>(manager, "onSpeechTextFail").AddListener(failures.Add);
        Assert.True(manager.Recognize(silent, model));
        Assert.True(Host.RunUntil(() => failures.Count > 0, 20));
        Assert.Equal(new[] { "Recognition response empty for some unknown reason" }, failures);
        Assert.Single(answers);
        // A model description that is not in the list makes Recognize throw instead of returning
        // false.
        Assert.Throws<KeyNotFoundException>(() => manager.Recognize(voiced, "Klingon model."));
    }
}
