using System.Collections.Generic;
using TelneMex;
using UnityEngine;

/// <summary>
/// Kept through scene loads: tells each scene the stage it opens in and loads the dashboard.
/// </summary>
public class SceneController : MonoBehaviour
{
    private const string _DASHBOARD_SCENE = "Dashboard";

    public static SceneController Instance { get; private set; }

    private readonly Dictionary<string, Constants.SceneMode> _sceneModes = new Dictionary<string, Constants.SceneMode>();

    private void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// The stage a scene opens in, set by whoever opens it; UNKNOWN when none was set.
    /// </summary>
    public Constants.SceneMode GetSceneMode(string scene)
    {
        Constants.SceneMode mode;
        return _sceneModes.TryGetValue(scene, out mode) ? mode : Constants.SceneMode.UNKNOWN;
    }

    public void SetSceneMode(string scene, Constants.SceneMode mode)
    {
        _sceneModes[scene] = mode;
    }

    public static void LoadDashboard()
    {
        Loader.instance.LoadScene(_DASHBOARD_SCENE);
    }
}
