using UnityEngine;

/// <summary>
/// Play, pause and stop of the timeline preview: while playing, the playhead runs over the
/// timeline in game time and each soundtrack starts when the playhead reaches its start.
/// </summary>
public class PreviewControls : MonoBehaviour
{
    [SerializeField]
    private PlaylistPanel playlistPanel;

    private bool _isPlaying;

    public void OnButtonPlayClicked()
    {
        _isPlaying = true;
    }

    public void OnButtonPauseClicked()
    {
        _isPlaying = false;
        AudioController.Instance.StopAudio();
    }

    /// <summary>
    /// Pauses and puts the playhead back at the start.
    /// </summary>
    public void StopPlayer()
    {
        OnButtonPauseClicked();
        playlistPanel.SetHandlerPosition(0f);
    }

    private void Update()
    {
        if (!_isPlaying)
        {
            return;
        }

        float wholeTime = playlistPanel.WholeTime;
        float previousTime = playlistPanel.Handler.RelativePosition * wholeTime;
        float time = Mathf.Min(previousTime + Time.deltaTime, wholeTime);
        foreach (AudioBarCell audioBar in playlistPanel.AudioBarList)
        {
            float beginFrom = audioBar.Cell.AudioTrack.BeginFrom;
            if (beginFrom >= previousTime && beginFrom < time)
            {
                AudioController.Instance.PlayAudio(audioBar.Clip);
            }
        }

        playlistPanel.Handler.RelativePosition = time / wholeTime;
        if (time >= wholeTime)
        {
            OnButtonPauseClicked();
        }
    }
}
