using TelneMex.Audio;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of the soundtrack playlist showing the track's name. Its bar on the timeline
/// (AudioBarItem, in the playlist panel) goes away with the row.
/// </summary>
public class AudioCell : MonoBehaviour
{
    [SerializeField]
    private Text nameText;

    public AudioTrack AudioTrack { get; private set; }

    public AudioBarCell AudioBarItem { get; set; }

    public PlaylistPanel PlaylistPanel { get; set; }

    public void SetData(string uid, string trackName, string trackPath)
    {
        SetData(new AudioTrack { Uid = uid, Name = trackName, Path = trackPath });
    }

    /// <summary>
    /// The row is made from a hidden template, so it shows itself once it has its track.
    /// </summary>
    public void SetData(AudioTrack track)
    {
        AudioTrack = track;
        nameText.text = track.Name;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Puts the bar's object (the parent of the AudioBarCell) under the playlist's items.
    /// </summary>
    public void SetAudioBarParent(Transform parent)
    {
        AudioBarItem.transform.parent.SetParent(parent, false);
    }

    /// <summary>
    /// Destroys the bar and this row, then tells AddAudioPanel's listeners the track is gone.
    /// </summary>
    public void DestroyAudioBar()
    {
        PlaylistPanel.RemoveAudioItem(AudioBarItem);
        Destroy(AudioBarItem.transform.parent.gameObject);
        Destroy(gameObject);
        AddAudioPanel.Instance.NotifyAudioDeleted(AudioTrack.Name);
    }
}
