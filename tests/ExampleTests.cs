/*
 * Saves a presentation after the Kinetic pattern is picked, resets the host and reopens it by id,
 * then checks that it has one slide, keeps that pattern and shows the slides editor.
 */
using TelneMex.Presentations;
using UnityEngine;
using Xunit;

public class ExampleTests
{
    [Fact]
    public void SavedPresentationReopensByIdWithItsSlideAndPattern()
    {
        TestEnvironment.Fresh();
        string id = Program.Open(null, null);
        Host.Click(Host.Find("Kinetic"));

        Host.Reset();
        Program.Open(id, null);
        Assert.Single(SlidesManager.Instance.SlideList);
        Assert.Equal("Kinetic", Presentation.Current.Pattern.Id);
        Assert.True(Host.Find("SlidesEditorPanel").activeInHierarchy);
    }
}
