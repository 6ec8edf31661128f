/*
 * Exercises exporting a presentation to a video file and uploading it through the editor's form to
 * the local video service set up in TestEnvironment. Export builds and exports a fresh
 * presentation. Publish then fills the form, submits it and takes the video id from the link
 * printed when the user chooses to open the video. The local service stores each upload under
 * Uploads as id.json and id.video, which the tests compare against what was entered and exported.
 * Two tests change shared state, the redirect variable or the manager's private token fields, to
 * drive the sign-in failure and retry paths.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UploadTests
{
    /// <summary>A new presentation exported; answers the video's path.</summary>
    private static string Export()
    {
        TestEnvironment.Fresh();
        Program.Open(null, null);
        Host.Click(Host.Find("Kinetic"));
        Host.RunFrames(3);
        Host.Click(Host.Find("PublishBtn"));
        Host.Type(Host.Find("fileNameField"), "clip");
        Host.Click(Host.Find("exportButton"));
        // The export is awaited until the publish panel appears; the label then holds the exported
        // file's path.
        Assert.True(Host.RunUntil(() => Host.Find("PublishPanel") != null, 60));
        return Host.Find("videoPathLabel").GetComponent<Text>().text;
    }

    /// <summary>Fills the form, publishes by Return, opens the video; answers its id.</summary>
    private static string Publish(string title, string category, string privacy)
    {
        Host.Click(Host.Find("uploadButton"));
        Assert.True(Host.RunUntil(() => Host.Find("YoutubeWindow") != null, 10));
        Host.Type(Host.Find("titleField"), title);
        Host.Type(Host.Find("descriptionField"), "About " + title);
        Host.Click(Host.Find("categoryDropdown"));
        // The category list is open at this point, and this one entry must not be in it.
        Assert.DoesNotContain("Short Movies", Host.Screen());
        Host.Click(Host.Find(category));
        Host.Click(Host.Find("privacyDropdown"));
        Host.Click(Host.Find(privacy));
        // Return submits the form, and submitting by key is part of what is checked.
        Host.PressKey(KeyCode.Return);
        Assert.True(Host.RunUntil(() => MediaLibraryTests.Message() == "Upload success. Do you want to open video?", 20));
        // Console output is captured only around the click on the first message button, whose
        // click prints an "Open URL:" line.
        TextWriter console = Console.Out;
        var printed = new StringWriter();
        Console.SetOut(printed);
        Host.Click(Host.Find("MessageController/window/Button0"));
        Console.SetOut(console);
        string url = "Open URL: https://youtu.be/";
        Assert.StartsWith(url, printed.ToString().Trim());
        // The id is whatever follows the short-link prefix.
        return printed.ToString().Trim().Substring(url.Length);
    }

    [Fact]
    public void ExportedVideoUploadsWithItsTitleDescriptionCategoryAndPrivacy()
    {
        string video = Export();
        string id = Publish("Fox", "Item 2: Music", "Item 2: UNLISTED");
        // The stored metadata must match this JSON exactly, including the key order and the
        // category id that the chosen dropdown item maps to.
        Assert.Equal("{\"snippet\":{\"title\":\"Fox\",\"description\":\"About Fox\",\"categoryId\":\"3\"},"
            + "\"status\":{\"privacyStatus\":\"unlisted\"}}", File.ReadAllText(Path.Combine(TestEnvironment.Uploads, id + ".json")));
        // The uploaded bytes must equal the exported file's bytes.
        Assert.Equal(File.ReadAllBytes(video), File.ReadAllBytes(Path.Combine(TestEnvironment.Uploads, id + ".video")));
    }

    [Fact]
    public void MissingVideoShowsItsPath()
    {
        string video = Export();
        // With the export deleted, the upload button reports the missing path instead of opening
        // the form.
        File.Delete(video);
        Host.Click(Host.Find("uploadButton"));
        Assert.Equal("Video does not exist. " + video, MediaLibraryTests.Message());
    }

    [Fact]
    public void FailedSignInShowsWhyAndClosesTheForm()
    {
        Export();
        string redirect = Environment.GetEnvironmentVariable("UNITY_WWW_REDIRECT");
        // Pointing the sign-in origin at an unregistered /none route makes sign-in fail. The
        // finally block restores the variable, because it is shared by the whole process and would
        // break later tests.
        Environment.SetEnvironmentVariable("UNITY_WWW_REDIRECT", redirect.Replace("/oauth2", "/none"));
        try
        {
            Host.Click(Host.Find("uploadButton"));
            Assert.True(Host.RunUntil(() => Host.Find("YoutubeWindow") != null, 10));
            Host.PressKey(KeyCode.Return);
            Assert.True(Host.RunUntil(() => MediaLibraryTests.Message() != null, 10));
            // After the failure message is shown, the form is gone.
            Assert.Null(Host.Find("YoutubeWindow"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("UNITY_WWW_REDIRECT", redirect);
        }
    }

    [Fact]
    public void RevokedTokenSignsInAgainAndRetries()
    {
        Export();
        // The editor holds a token the site no longer knows.
        var manager = Host.Find("YoutubeManager").GetComponent<YoutubeManager>();
        const BindingFlags field = BindingFlags.Instance | BindingFlags.NonPublic;
        // Private fields are set by reflection to a token the site does not accept, with an expiry
        // an hour ahead so the token is not expired.
        typeof(YoutubeManager).GetField("_accessToken", field).SetValue(manager, "revoked");
        typeof(YoutubeManager).GetField("_tokenExpiry", field).SetValue(manager, DateTime.Now.AddHours(1));
        // Publish asserts the success message, so this test passes only if the rejected token
        // leads to a new sign-in and a retried upload.
        Publish("Owl", "Item 0: Film & Animation", "Item 1: PUBLIC");
    }
}
