/*
 * Shows an overlay with a percentage while a scene loads asynchronously: LoadScene starts the load
 * and enables the component, and Update polls it each frame until done.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Loader : MonoBehaviour {
    public static Loader instance;

    [SerializeField]GameObject loader;
    AsyncOperation mOperation;

    [SerializeField]
    private Text percentLabel;

    // Use this for initialization
    void Awake() {
        instance = this;
        // Keeps this object alive through the scene load it starts, so Update can finish the
        // display.
        DontDestroyOnLoad(this);
    }

    void Update() {
        if (mOperation != null) {
            // Progress 0.421 becomes 42.1, rounded up to 43 %.
            percentLabel.text = Mathf.Ceil(mOperation.progress * 100) + " %";
            if (mOperation.isDone) {
                loader.SetActive(false);
                // Stops Update until LoadScene re-enables it.
                enabled = false;
                percentLabel.text = "0 %";
            }
        }
    }

    public void LoadScene(object name) {
        enabled = true;
        loader.SetActive(true);
        // The scene name is taken from name.ToString().
        mOperation = SceneManager.LoadSceneAsync(name.ToString());
    }
}
