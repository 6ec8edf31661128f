using System.IO;
using System.Linq;
using TelneMex.Presentations;
using UnityEngine;
using Xunit;

public class ExampleTests
{
    [Fact]
    public void NewPresentationOpensInDesignSettingsAndReopensWithItsSlide()
    {
        TestEnvironment.Fresh();
        string id = Program.Open(null, null);

        string screen = Host.Screen();
        Assert.Contains("DashboardBtn: button locked", screen);
        Assert.True(Host.Find("DesignSettingsWindow").activeInHierarchy);

        Host.Click(Host.Find("Kinetic"));
        Host.RunFrames(3);
        Assert.Contains("EditSlidesBtn: button interactable", Host.Screen());
        Assert.True(File.Exists(Path.Combine(PresentationManager.GetPresentationRootPath(id), "fvsl.json")));

        Host.Reset();
        Program.Open(id, null);
        Assert.Single(SlidesManager.Instance.SlideList);
        Assert.Equal("Kinetic", Presentation.Current.Pattern.Id);
        Assert.True(Host.Find("SlidesEditorPanel").activeInHierarchy);
    }
}
