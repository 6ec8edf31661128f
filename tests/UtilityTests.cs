/*
 * Checks the project's helpers for colours, JSON, text, folders, tar archives, image loading, file
 * loading and a list enumerator, mostly through returned values and thrown exceptions. Tests that
 * need files use the folder from TestEnvironment.Fresh and create it themselves, since Fresh only
 * names it. Loaders that run as coroutines are hosted on the empty Runner component and pumped
 * with Host.RunUntil until their callbacks have fired.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Svelto.DataStructures;
using TelneMex.Utils;
using UnityEngine;
using Xunit;

public class UtilityTests
{
    /// <summary>
    /// An empty component that only gives coroutines and FileLoader a MonoBehaviour to run on.
    /// </summary>
    public class Runner : MonoBehaviour
    {
    }

    [Fact]
    public void ColorsGoToHexAndBack()
    {
        // The hex form is eight upper-case digits in RRGGBBAA order.
        Assert.Equal("FF8000FF", ColorUtils.ColorToHex(new Color32(255, 128, 0, 255)));
        // A 0x prefix is accepted, and the fourth byte is kept as alpha.
        Color32 withAlpha = ColorUtils.HexToColor("0x12345678");
        Assert.Equal("12345678", ColorUtils.ColorToHex(withAlpha));
        // Six digits, with or without '#', get alpha FF; a seventh digit does not change the
        // result either.
        Assert.Equal("FF8000FF", ColorUtils.ColorToHex(ColorUtils.HexToColor("#FF8000")));
        Assert.Equal("FF8000FF", ColorUtils.ColorToHex(ColorUtils.HexToColor("FF80001")));
        // Too few digits throw ArgumentOutOfRangeException, and non-hex digits throw
        // FormatException.
        Assert.Throws<ArgumentOutOfRangeException>(() => ColorUtils.HexToColor("#FF80"));
        Assert.Throws<FormatException>(() => ColorUtils.HexToColor("GG8000"));
    }

    [Fact]
    public void JsonGoesThroughHashtables()
    {
        Hashtable hash = JSONUtils.FromString("{\"n\":3,\"f\":1.5,\"s\":\"a\\\"b\\n\",\"l\":[1,\"x\"],\"o\":{\"t\":true},\"z\":null}");
        // Whole numbers come back as long, fractions as double, arrays as List<object> and nested
        // objects as Dictionary<string, object>.
        Assert.Equal(3L, hash["n"]);
        Assert.Equal(1.5, hash["f"]);
        Assert.Equal(new List<object> { 1L, "x" }, hash["l"]);
        Assert.Equal(true, ((Dictionary<string, object>) hash["o"])["t"]);
        // A round trip through ToString keeps escaped quotes and newlines, null values together
        // with their keys, and doubles.
        Hashtable back = JSONUtils.FromString(JSONUtils.ToString(hash));
        Assert.Equal("a\"b\n", back["s"]);
        Assert.Null(back["z"]);
        Assert.True(back.ContainsKey("z"));
        Assert.Equal(1.5, back["f"]);
        Assert.Equal(true, JSONUtils.FromDictionary((Dictionary<string, object>) back["o"])["t"]);
        // A top-level array cannot become a Hashtable, and a key that is not a string makes
        // ToString fail.
        Assert.Throws<InvalidCastException>(() => JSONUtils.FromString("[1]"));
        Assert.Throws<ArgumentNullException>(() => JSONUtils.ToString(new Hashtable { { 1, "a" } }));
    }

    [Fact]
    public void LongTextIsShortened()
    {
        // Text longer than the limit is cut to that many characters plus "..."; text exactly as
        // long as the limit is left alone.
        Assert.Equal("Hello...", TextUtils.GetShortFormatText("Hello world", 5));
        Assert.Equal("Hello", TextUtils.GetShortFormatText("Hello", 5));
    }

    [Fact]
    public void FoldersAreCopiedAndArchived()
    {
        // Fresh returns a path that does not exist yet, so it is created here.
        string root = Directory.CreateDirectory(TestEnvironment.Fresh()).FullName;
        string source = Path.Combine(root, "source");
        Directory.CreateDirectory(Path.Combine(source, "sub", "deep"));
        Directory.CreateDirectory(Path.Combine(source, "empty"));
        File.WriteAllText(Path.Combine(source, "a.txt"), "top");
        File.WriteAllText(Path.Combine(source, "sub", "deep", "b.txt"), "nested");

        // With false only the top-level files are copied; with true the whole tree is copied,
        // including empty folders.
        DirectoryUtil.Copy(source, Path.Combine(root, "flat"), false);
        Assert.True(File.Exists(Path.Combine(root, "flat", "a.txt")));
        Assert.Empty(Directory.GetDirectories(Path.Combine(root, "flat")));
        DirectoryUtil.Copy(source, Path.Combine(root, "full"), true);
        Assert.Equal("nested", File.ReadAllText(Path.Combine(root, "full", "sub", "deep", "b.txt")));
        Assert.True(Directory.Exists(Path.Combine(root, "full", "empty")));
        // Copying onto an existing target throws IOException. A missing source throws before the
        // target is created.
        Assert.Throws<IOException>(() => DirectoryUtil.Copy(source, Path.Combine(root, "full"), true));
        Assert.Throws<DirectoryNotFoundException>(() => DirectoryUtil.Copy(Path.Combine(root, "none"), Path.Combine(root, "x"), true));
        Assert.False(Directory.Exists(Path.Combine(root, "x")));

        string archive = Path.Combine(root, "pack.tar");
        TarUtil.ArchiveDirectory(source, archive);
        var entries = new List<string>();
        using (FileStream stream = File.OpenRead(archive))
        {
            var reader = new tar_cs.TarReader(stream);
            while (reader.MoveNext(false))
            {
                var data = new MemoryStream();
                reader.Read(data);
                entries.Add(reader.FileInfo.FileName + "=" + reader.FileInfo.EntryType + ":" + Encoding.UTF8.GetString(data.ToArray()));
            }
        }
        // Sorted ordinally because only the set of entries is checked, not the order in which
        // TarUtil writes them.
        entries.Sort(StringComparer.Ordinal);
        Assert.Equal(new[] { "a.txt=File:top", "empty/=Directory:", "sub/=Directory:", "sub/deep/=Directory:", "sub/deep/b.txt=File:nested" },
            entries);
        Assert.Throws<DirectoryNotFoundException>(() => TarUtil.ArchiveDirectory(Path.Combine(root, "none"), archive));
    }

    [Fact]
    public void LargePicturesAreScaledDown()
    {
        string root = Directory.CreateDirectory(TestEnvironment.Fresh()).FullName;
        // Pixels holds four bytes per pixel in RGBA order, and pixel i/4 lies in column (i/4) %
        // 5000. So the left 2500 columns are red and the rest blue.
        var wide = new Texture2D(5000, 100);
        for (int i = 0; i < wide.Pixels.Length; i += 4)
        {
            bool left = i / 4 % 5000 < 2500;
            wide.Pixels[i] = (byte) (left ? 255 : 0);
            wide.Pixels[i + 2] = (byte) (left ? 0 : 255);
            wide.Pixels[i + 3] = 255;
        }
        string path = Path.Combine(root, "wide picture.png");
        File.WriteAllBytes(path, wide.EncodeToPNG());

        Texture2D texture = null;
        string error = null;
        Runner runner = new GameObject("runner").AddComponent<Runner>();
        runner.StartCoroutine(ImageTools.LoadTexture2DFromDiskAsync(ImageTools.PathToUrl(path), (t, e) => { texture = t; error = e; }));
        // The callback sets error to an empty string on success, so waiting for a non-null error
        // waits for either outcome.
        Assert.True(Host.RunUntil(() => error != null, 20));
        Assert.Equal(string.Empty, error);
        Assert.Equal("wide picture", texture.name);
        // Width 5000 scales down to 4096, and the height becomes 100 × 4096 / 5000 = 81.92,
        // rounded to 82.
        Assert.Equal(4096, texture.width);
        Assert.Equal(82, texture.height);
        // Byte offset of row 41, column 100, in the red half; moving 3900 columns on reaches
        // column 4000, in the blue half.
        int middle = (41 * 4096 + 100) * 4;
        Assert.Equal(new byte[] { 255, 0, 0 }, new ArraySegment<byte>(texture.Pixels, middle, 3));
        middle += 3900 * 4;
        Assert.Equal(new byte[] { 0, 0, 255 }, new ArraySegment<byte>(texture.Pixels, middle, 3));
        // The render texture of the scaling is no longer the target.
        Assert.Null(RenderTexture.active);

        Texture2D tall;
        Assert.True(ImageTools.LoadTexture2DFromDisk(TestEnvironment.WritePng(Path.Combine(root, "tall.png"), 40, 4200), out tall, out error));
        // With the height capped at 4096, the width becomes 40 × 4096 / 4200 = 39.01, which gives
        // 39.
        Assert.Equal(39, tall.width);
        Assert.Equal(4096, tall.height);
    }

    [Fact]
    public void SmallOrBrokenPicturesAreRefused()
    {
        string root = Directory.CreateDirectory(TestEnvironment.Fresh()).FullName;
        // A height of 31 px is one under the 32 px minimum.
        string small = TestEnvironment.WritePng(Path.Combine(root, "small.png"), 100, 31);
        string broken = Path.Combine(root, "broken.png");
        File.WriteAllText(broken, "no picture");
        var errors = new List<string>();
        Runner runner = new GameObject("runner").AddComponent<Runner>();
        foreach (string path in new[] { small, broken, Path.Combine(root, "none.png") })
        {
            runner.StartCoroutine(ImageTools.LoadTexture2DFromDiskAsync(ImageTools.PathToUrl(path),
                (t, e) => errors.Add(t.width + "x" + t.height + " " + e)));
        }
        Assert.True(Host.RunUntil(() => errors.Count == 3, 20));
        // Errors arrive in the order the loads started, and each of these failures still hands
        // over a 2×2 texture, so t is not null.
        Assert.Equal(new[] { "2x2 Your image should be at least 32x32 px", "2x2 Incorrect file type", "2x2 Image can't be loaded" }, errors);

        Texture2D texture;
        string error;
        Assert.False(ImageTools.LoadTexture2DFromDisk(small, out texture, out error));
        Assert.Equal("Your image should be at least 32x32 px", error);
        // Unlike the coroutine loader, the synchronous one reports the file that is not an image
        // as one that can't be loaded.
        Assert.False(ImageTools.LoadTexture2DFromDisk(broken, out texture, out error));
        Assert.Equal("Image can't be loaded", error);
    }

    [Fact]
    public void FileLoaderReadsOrReportsMissingFiles()
    {
        string root = Directory.CreateDirectory(TestEnvironment.Fresh()).FullName;
        string path = Path.Combine(root, "a file.txt");
        File.WriteAllText(path, "content");
        var results = new List<string>();
        var loader = new FileLoader(new GameObject("loader").AddComponent<Runner>());
        loader.LoadFile(new Uri(path), www => results.Add("ok " + www.text), message => results.Add(message));
        loader.LoadFile(new Uri(Path.Combine(root, "no file.txt")), www => results.Add("ok"), message => results.Add(message));
        Assert.True(Host.RunUntil(() => results.Count == 2, 20));
        Assert.Equal("ok content", results[0]);
        // The message uses the URI's AbsolutePath, so the space in "no file.txt" appears as %20.
        Assert.Equal("Sorry file '" + new Uri(Path.Combine(root, "no file.txt")).AbsolutePath + "' doesn't exist.", results[1]);
        Assert.Contains("%20", results[1]);
    }

    [Fact]
    public void FasterListEnumeratorStopsAtSize()
    {
        // The enumerator walks only the first size items of the array, here 2 of 4.
        var enumerator = new FasterListEnumerator<string>(new[] { "a", "b", "c", "d" }, 2);
        var seen = new List<string>();
        while (enumerator.MoveNext())
        {
            seen.Add(enumerator.Current);
        }
        Assert.Equal(new[] { "a", "b" }, seen);
        // Past the end, Current is the default, which is null for strings; Reset starts again at
        // the first item.
        Assert.Null(enumerator.Current);
        enumerator.Reset();
        Assert.True(enumerator.MoveNext());
        Assert.Equal("a", enumerator.Current);
    }
}
