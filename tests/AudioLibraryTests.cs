/*
 * Tests the audio managers through their public calls and the files they leave on disk. Import
 * wraps the callback-based import and pumps the host until the callback comes. Restart drops the
 * managers' singletons so that the next Instance access reloads them from disk. The library key is
 * the MD5 of the stored file's bytes. The tests cover deduplication by content, mp3 conversion,
 * presentation copies whose reference counts survive a restart, and clip batches that report in
 * request order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using TelneMex.Audio;
using TelneMex.Models.Audio;
using UnityEngine;
using Xunit;

public class AudioLibraryTests
{
    private static string Hash(string path)
    {
        using (MD5 md5 = MD5.Create())
        {
            // Gives the lowercase hex MD5 with the dashes removed (BitConverter gives "9E-10-…",
            // which becomes "9e10…"), the form the tests compare with UniqueIdentifier.
            return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(path))).Replace("-", string.Empty).ToLowerInvariant();
        }
    }

    private static KeyValuePair<bool, AudioFileDescription> Import(string path)
    {
        // The value is nullable so that the wait can tell a callback that has not come yet from
        // one that has; the lambda writes it from inside the manager's callback.
        KeyValuePair<bool, AudioFileDescription>? result = null;
        GlobalAudioManager.Instance.Import(path, (ok, description) => result = new KeyValuePair<bool, AudioFileDescription>(ok, description));
        // Host.RunUntil must return true, so a callback that never comes within the limit of 20
        // fails the test here rather than failing later on result.Value.
        Assert.True(Host.RunUntil(() => result.HasValue, 20));
        return result.Value;
    }

    /// <summary>
    /// As when the program starts again: the managers load what the folder holds.
    /// </summary>
    private static void Restart()
    {
        foreach (Type type in new[] { typeof(GlobalAudioManager), typeof(PresentationAudioManager), typeof(CommonAudioManager) })
        {
            // All three manager classes must have a static field named exactly _instance; if one
            // does not, GetField returns null and SetValue throws NullReferenceException.
            type.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
    }

    [Fact]
    public void SameContentIsImportedOnce()
    {
        string root = Directory.CreateDirectory(TestEnvironment.Fresh()).FullName;
        string first = TestEnvironment.WriteWav(Path.Combine(root, "first.wav"), 1, 0, 0.5f);
        string copy = Path.Combine(root, "copy.wav");
        // The copy has the same bytes under another name, so its hash matches the first import's
        // UniqueIdentifier.
        File.Copy(first, copy);

        KeyValuePair<bool, AudioFileDescription> added = Import(first);
        Assert.True(added.Key);
        Assert.Equal("first", added.Value.Name);
        Assert.Equal(Hash(first), added.Value.UniqueIdentifier);
        Assert.Equal(Hash(first), Hash(GlobalAudioManager.GetAudioFilePath("first")));
        Restart();
        // After the restart the manager must find the duplicate from its reloaded state, so the
        // deduplication is not kept only in memory. The call returns false together with the entry
        // that already exists, still named "first".
        KeyValuePair<bool, AudioFileDescription> again = Import(copy);
        Assert.False(again.Key);
        Assert.Equal("first", again.Value.Name);
        Assert.Single(GlobalAudioManager.Instance.GetAudioLibrary());
        Assert.False(File.Exists(GlobalAudioManager.GetAudioFilePath("copy")));
        // A missing source throws from the Import call itself, before any callback, so
        // Assert.Throws catches it synchronously.
        Assert.Throws<FileNotFoundException>(() => GlobalAudioManager.Instance.Import(Path.Combine(root, "none.wav"), (ok, d) => { }));
        // Other content under the same file name gets a name, and a file, of its own.
        string other = TestEnvironment.WriteWav(Path.Combine(Directory.CreateDirectory(Path.Combine(root, "other")).FullName, "first.wav"), 1, 0.5f, 1);
        // Only the stored file's hash is compared, because the name this import gets is whatever
        // the manager chooses to avoid the clash with "first".
        AudioFileDescription renamed = Import(other).Value;
        Assert.Equal(Hash(other), Hash(GlobalAudioManager.GetAudioFilePath(renamed.Name)));

        // Removing by the duplicate's uid removes the "first" entry, since both imports share that
        // uid; the renamed entry and its file must stay.
        GlobalAudioManager.Instance.RemoveByUniqueIdentifier(again.Value.UniqueIdentifier);
        Assert.Equal(renamed.UniqueIdentifier, Assert.Single(GlobalAudioManager.Instance.GetAudioLibrary()).UniqueIdentifier);
        Assert.False(File.Exists(GlobalAudioManager.GetAudioFilePath("first")));
        Assert.True(File.Exists(GlobalAudioManager.GetAudioFilePath(renamed.Name)));
    }

    [Fact]
    public void Mp3IsConvertedAndAddedWithTheConvertedHash()
    {
        string root = Directory.CreateDirectory(TestEnvironment.Fresh()).FullName;
        string wav = TestEnvironment.WriteWav(Path.Combine(root, "tone.wav"), 1, 0, 1);
        string mp3 = Path.Combine(root, "song.mp3");
        // Needs ffmpeg on the PATH; a nonzero exit fails the test before any import runs.
        using (Process ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", "-nostdin -y -loglevel error -i \"" + wav + "\" \"" + mp3 + "\"")))
        {
            ffmpeg.WaitForExit();
            Assert.Equal(0, ffmpeg.ExitCode);
        }

        KeyValuePair<bool, AudioFileDescription> added = Import(mp3);
        Assert.True(added.Key);
        Assert.Equal("song", added.Value.Name);
        string converted = GlobalAudioManager.GetAudioFilePath("song");
        // The uid comes from the converted file kept under "song", not from the mp3, so the two
        // hashes must differ.
        Assert.Equal(Hash(converted), added.Value.UniqueIdentifier);
        Assert.NotEqual(Hash(mp3), added.Value.UniqueIdentifier);

        string broken = Path.Combine(root, "broken.ogg");
        File.WriteAllText(broken, "no sound");
        KeyValuePair<bool, AudioFileDescription> failed = Import(broken);
        Assert.False(failed.Key);
        // A file that cannot be read as sound reports false with a null description and adds
        // nothing to the library.
        Assert.Null(failed.Value);
        Assert.Single(GlobalAudioManager.Instance.GetAudioLibrary());
    }

    [Fact]
    public void PresentationCopyIsDeletedAtTheLastRemovalAcrossARestart()
    {
        string root = Directory.CreateDirectory(TestEnvironment.Fresh()).FullName;
        AudioFileDescription description = Import(TestEnvironment.WriteWav(Path.Combine(root, "voice.wav"), 1, 0, 1)).Value;
        // The presentation's own copy of the clip sits in the root folder of presentation p1,
        // under the clip's file name.
        string copy = Path.Combine(TelneMex.Presentations.PresentationManager.GetPresentationRootPath("p1"), "voice.wav");

        PresentationAudioManager.Instance.AddAudio("p1", description);
        Assert.True(File.Exists(copy));
        Assert.Equal(1L, PresentationAudioManager.Instance.GetAudioFileReference("p1", description.UniqueIdentifier).ReferenceCount);
        PresentationAudioManager.Instance.AddAudio("p1", description);
        Restart();
        // The count of 2 read after the restart shows that the second AddAudio was saved and not
        // only counted in memory.
        Assert.Equal(2L, PresentationAudioManager.Instance.GetAudioFileReference("p1", description.UniqueIdentifier).ReferenceCount);

        // The first removal only lowers the count from 2 to 1: it returns false and the copy
        // stays.
        Assert.False(PresentationAudioManager.Instance.RemoveAudioByUniqueIdentifier("p1", description.UniqueIdentifier));
        Assert.True(File.Exists(copy));
        Restart();
        // The last reference is dropped after another restart, so it returns true and deletes the
        // copy. A further removal returns false, and the global library file is never touched.
        Assert.True(PresentationAudioManager.Instance.RemoveAudioByUniqueIdentifier("p1", description.UniqueIdentifier));
        Assert.False(File.Exists(copy));
        Assert.Empty(PresentationAudioManager.Instance.GetPresentationAudioLibrary("p1"));
        Assert.False(PresentationAudioManager.Instance.RemoveAudioByUniqueIdentifier("p1", description.UniqueIdentifier));
        Assert.True(File.Exists(GlobalAudioManager.GetAudioFilePath("voice")));
    }

    [Fact]
    public void ClipsLoadInListOrderPastABadUid()
    {
        string root = Directory.CreateDirectory(TestEnvironment.Fresh()).FullName;
        string one = Import(TestEnvironment.WriteWav(Path.Combine(root, "one.wav"), 1, 0, 1)).Value.UniqueIdentifier;
        string two = Import(TestEnvironment.WriteWav(Path.Combine(root, "two.wav"), 2, 0, 2)).Value.UniqueIdentifier;
        Restart();

        var loaded = new List<string>();
        var clips = new List<AudioClip>();
        // The batch asks for "two", then an unknown uid, then "one". The callback must come for
        // each uid in that order, with a null clip for the unknown one.
        CommonAudioManager.Instance.LoadAudioClips(new[] { two, "unknown", one }, (uid, path, clip) =>
        {
            loaded.Add(uid);
            clips.Add(clip);
        });
        // A batch asked for while the first one runs does not stop it.
        AudioClip alone = null;
        CommonAudioManager.Instance.LoadAudioClip(one, (uid, path, clip) => alone = clip);
        Assert.True(Host.RunUntil(() => loaded.Count == 3 && alone != null, 20));
        // Extra frames after the wait make sure that no further callbacks arrive, so loaded stays
        // at exactly three entries.
        Host.RunFrames(3);
        Assert.Equal(new[] { two, "unknown", one }, loaded);
        Assert.Null(clips[1]);
        // Clip names are the library names, not the uids.
        Assert.Equal(new[] { "two", "one" }, new[] { clips[0].name, clips[2].name });
        Assert.Equal(2f, clips[0].length, 3);
        Assert.Equal(22050, clips[2].samples);
        var samples = new float[clips[2].samples];
        clips[2].GetData(samples, 0);
        Assert.InRange(samples.Max(), 0.35f, 0.37f);
    }
}
