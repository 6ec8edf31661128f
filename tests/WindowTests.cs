/*
 * Drives the editor's UI through Host and checks how its windows behave: stacked windows closing
 * on Escape, resize limits, file name input, microphone panel stacking and small widget states.
 * Each test starts from TestEnvironment.Fresh and Program.Open, then clicks, types, drags or
 * presses keys. It then asserts on the objects Host.Find returns and on WindowManager state.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class WindowTests
{
    /// <summary>
    /// A path counts as shown only while Host.Find returns an object for it.
    /// </summary>
    private static bool Shown(string path)
    {
        return Host.Find(path) != null;
    }

    private static void Key(KeyCode key)
    {
        Host.PressKey(key);
        // One frame runs after the press so its handlers have acted before the caller asserts.
        Host.RunFrame();
    }

    [Fact]
    public void EscClosesOnlyTheTopOfTwoStackedWindows()
    {
        TestEnvironment.Fresh();
        Program.Open(null, "edit");
        Host.Click(Host.Find("PublishBtn"));
        Host.Click(Host.Find("exportButton"));
        Assert.True(Shown("PublishSettingsController/window") && Shown("MessageController/window"));
        Assert.Same(MessageController.Instance, WindowManager.Instance.LastWindow());
        // The repeated check shows that calling LastWindow leaves the message window on top rather
        // than taking it off.
        Assert.Same(MessageController.Instance, WindowManager.Instance.LastWindow());

        // The first Escape closes only the message window, the most recently opened one, and
        // leaves the publish window open.
        Key(KeyCode.Escape);
        Assert.False(Shown("MessageController/window"));
        Assert.True(Shown("PublishSettingsController/window"));
        Key(KeyCode.Escape);
        Assert.False(Shown("PublishSettingsController/window"));
        Assert.False(WindowManager.IsAnyModalWindowOpen);
    }

    [Fact]
    public void ResizeIsClampedBetweenTheMinimumAndTheWindow()
    {
        TestEnvironment.Fresh();
        Program.Open(null, "edit");
        Host.Click(Host.Find("MediaLibraryBtn"));
        RectTransform panel = (RectTransform) Host.Find("MediaLibraryWindow").transform;
        GameObject handle = Host.Find("ResizePanel");
        // Each expected size below is checked after its own drag, so every clamp is seen
        // separately.
        Host.Drag(handle, 100, -50);
        Assert.Equal(new Vector2(1100, 650), panel.sizeDelta);
        Host.Drag(handle, 500, -500);
        // A large drag stops at 1280 by 720, the largest size allowed.
        Assert.Equal(new Vector2(1280, 720), panel.sizeDelta);
        Host.Drag(handle, -3000, 3000);
        // A drag the other way stops at 100 by 100, the smallest size allowed.
        Assert.Equal(new Vector2(100, 100), panel.sizeDelta);

        Host.Drag(handle, 3000, -3000);
        try
        {
            // Narrowing the screen to 800 reclamps the panel's width on the next frame, while its
            // height stays at 720.
            Screen.width = 800;
            Host.RunFrame();
            Assert.Equal(new Vector2(800, 720), panel.sizeDelta);
        }
        finally
        {
            // Restoring the width in finally keeps a failed assert from leaving an 800-wide screen
            // for later tests.
            Screen.width = 1280;
        }

        Host.Click(Host.Find("closeButton"));
        Host.Click(Host.Find("MediaLibraryBtn"));
        // Pressing the resize handle sets a cursor texture, and closing the window must clear it
        // again.
        Host.Click(handle);
        Assert.NotNull(Cursor.Texture);
        Host.Click(Host.Find("MediaLibraryWindow/closeButton"));
        Assert.Null(Cursor.Texture);
    }

    [Fact]
    public void FileNameFieldDropsCharactersAFileNameCanNotHold()
    {
        TestEnvironment.Fresh();
        Program.Open(null, "edit");
        Host.Click(Host.Find("PublishBtn"));
        GameObject field = Host.Find("fileNameField");
        Assert.Same(field, EventSystem.current.currentSelectedGameObject);
        // The star, colon, question mark, angle brackets, pipe, quote and both slashes are
        // dropped, and the space is kept.
        Host.Type(field, "a*b:c?d<e>f|g\"h\\i/j k");
        Assert.Equal("abcdefghij k", field.GetComponent<InputField>().text);
    }

    [Fact]
    public void HiddenMicrophonePanelLeavesTheStackAndReturnOpensTheRecordPanel()
    {
        TestEnvironment.Fresh();
        Program.Open(null, null);
        Host.Click(Host.Find("Kinetic"));
        Host.Click(Host.Find("TimeLineBtn"));
        Host.Click(Host.Find("MicrophoneBtn"));
        Host.Click(Host.Find("MicrophonePanel/panel/closeButton"));
        Assert.False(WindowManager.IsAnyModalWindowOpen);
        // The closed panel has left the stack, so Return starts no countdown.
        Key(KeyCode.Return);
        Assert.False(Shown("countdownText"));

        Host.Click(Host.Find("MicrophoneBtn"));
        // Space leaves the panel open, and only Return moves on to recording.
        Key(KeyCode.Space);
        Assert.True(Shown("MicrophonePanel/panel"));
        Key(KeyCode.Return);
        Assert.False(Shown("MicrophonePanel/panel"));
        // Return hides the panel and starts the countdown at "3".
        Assert.Equal("3", Host.Find("countdownText").GetComponent<Text>().text);
        Assert.False(WindowManager.IsAnyModalWindowOpen);
    }

    [Fact]
    public void SmallBehavioursOfToggleTextScrollAndLoader()
    {
        TestEnvironment.Fresh();
        Program.Open(null, "edit");
        Text label = Host.Find("SaveAspectRatioToggle/Text").GetComponent<Text>();
        Host.Click(Host.Find("SaveAspectRatioToggle"));
        Assert.Equal(Color.green, label.color);
        Host.Click(Host.Find("SaveAspectRatioToggle"));
        Assert.Equal(Color.white, label.color);

        Host.Click(Host.Find("MediaLibraryBtn"));
        Host.RunFrame();
        Assert.Equal(100, Host.Find("MediaLibraryWebImagesManager/scrollRect").GetComponent<ScrollRect>().scrollSensitivity);

        const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
        Text percent = (Text) typeof(Loader).GetField("percentLabel", flags).GetValue(Loader.instance);
        // Reflection sets the loader's non-public operation and reads its label. A progress of
        // 0.423 shows "43 %", so 42.3 is rounded up.
        typeof(Loader).GetField("mOperation", flags).SetValue(Loader.instance, new AsyncOperation { progress = 0.423f });
        Host.RunFrame();
        Assert.Equal("43 %", percent.text);
        SceneController.LoadDashboard();
        Assert.True(Shown("Loader/loader"));
        Host.RunFrame();
        // After one frame the loader is hidden, no stage bar is found, and the label is back at "0
        // %".
        Assert.False(Shown("Loader/loader") || Shown("StagebarController"));
        Assert.Equal("0 %", percent.text);
    }
}
