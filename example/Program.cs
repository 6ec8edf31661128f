using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using TelneMex;
using TelneMex.Models.Presentations;
using TelneMex.Presentations;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The host's part: opens the editor scene for a presentation, runs frames and reads input lines on stdin.
/// Usage: Example [PRESENTATION_ID [design|edit|timeline|publish]]. With no id a new presentation opens in design
/// settings, as the dashboard's "new presentation" would; with an id the stage given (edit slides when none).
/// Lines: click OBJ, type OBJ TEXT, key KEYCODE, drag OBJ DX DY, scroll OBJ DY, wait SECONDS, screen, quit.
/// </summary>
public static class Program
{
    private const string _SCENE = "WorkingRegion";

    public static int Main(string[] args)
    {
        Host.RealTime = true;
        string id = Open(args.Length > 0 ? args[0] : null, args.Length > 1 ? args[1] : null);
        if (id == null)
        {
            Console.Error.WriteLine("The new presentation could not be created.");
            return 1;
        }
        Console.WriteLine("Presentation " + id);

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!Host.QuitRequested)
        {
            string line;
            if (lines.TryTake(out line))
            {
                Run(line.Trim());
                Host.RunFor(0.1f);
            }
            else if (lines.IsCompleted)
            {
                // End of input quits as `quit` does; a question nobody can answer any more does not hold it long.
                Application.Quit();
                Host.RunUntil(() => Host.QuitRequested, 5f);
                break;
            }
            else
            {
                Host.RunFor(1f / 30f);
            }
        }
        return 0;
    }

    /// <summary>
    /// Opens the editor scene for the presentation id (a new one when null) in the stage given; answers the id.
    /// </summary>
    public static string Open(string id, string stage)
    {
        Host.RegisterScene(_SCENE, WorkingRegionScene.Build);
        // The dashboard's scene controller, kept through scene loads.
        new GameObject("SceneController").AddComponent<SceneController>();

        stage = stage ?? (id == null ? "design" : "edit");
        if (id == null)
        {
            PresentationBrief brief = null;
            PresentationManager.CreateEmptyPresentation("New presentation", created => brief = created);
            if (brief == null)
            {
                return null;
            }
            id = brief.UniqueIdentifier;
        }

        Presentation.SetCurrentPresentation(new Presentation(id));
        Constants.SceneMode mode = stage == "design" ? Constants.SceneMode.DESIGN_SETTINGS
            : stage == "publish" ? Constants.SceneMode.PUBLISH : Constants.SceneMode.EDIT_SLIDES;
        SceneController.Instance.SetSceneMode(_SCENE, mode);
        SceneManager.LoadSceneAsync(_SCENE);
        Host.RunFrames(3);
        if (stage == "timeline")
        {
            Host.Click(Host.Find("TimeLineBtn"));
            Host.RunFrames(3);
        }
        return id;
    }

    private static void Run(string line)
    {
        string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }

        try
        {
            switch (words[0])
            {
                case "click":
                    Host.Click(Find(line.Substring(words[0].Length).Trim()));
                    break;
                case "type":
                    Host.Type(Find(words[1]), words.Length > 2 ? words[2] : string.Empty);
                    break;
                case "key":
                    Host.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                    break;
                case "drag":
                    string[] delta = words[2].Split(' ');
                    Host.Drag(Find(words[1]), Number(delta[0]), Number(delta[1]));
                    break;
                case "scroll":
                    Host.Scroll(Find(words[1]), Number(words[2]));
                    break;
                case "wait":
                    Host.RunFor(Number(words[1]));
                    break;
                case "screen":
                    Console.Write(Host.Screen());
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    Console.WriteLine("Unknown command: " + words[0]);
                    break;
            }
        }
        catch (Exception exception)
        {
            Console.WriteLine(line + ": " + exception.Message);
        }
    }

    private static GameObject Find(string nameOrPath)
    {
        GameObject found = Host.Find(nameOrPath);
        return found != null ? found : throw new ArgumentException("no active object " + nameOrPath);
    }

    private static float Number(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }
}
