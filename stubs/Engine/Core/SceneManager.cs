// Stand-in for the engine's UnityEngine.SceneManagement: scenes are the builders registered with Host.RegisterScene.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Loads in the next frame: every object not kept by DontDestroyOnLoad goes, then the scene's builder runs.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return Host.LoadScene(sceneName);
        }
    }
}
