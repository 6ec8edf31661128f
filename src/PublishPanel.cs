using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The publish stage's panel: shows the exported video's path and uploads it.
/// </summary>
public class PublishPanel : MonoBehaviour
{
    [SerializeField]
    private Text videoPathLabel;

    [SerializeField]
    private Button uploadButton;

    private string _presentationVideoPath;

    public string PresentationVideoPath
    {
        get { return _presentationVideoPath; }
        set
        {
            _presentationVideoPath = value;
            videoPathLabel.text = value;
        }
    }

    private void Awake()
    {
        uploadButton.onClick.AddListener(() => YoutubeController.sharedInstance.TryUploadVideo(PresentationVideoPath));
    }
}
