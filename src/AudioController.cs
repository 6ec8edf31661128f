using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays soundtrack clips, each on its own AudioSource of this object, until StopAudio.
/// </summary>
public class AudioController : MonoBehaviour
{
    private readonly List<AudioSource> _sources = new List<AudioSource>();

    public static AudioController Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public void PlayAudio(AudioClip clip)
    {
        AudioSource source = gameObject.AddComponent<AudioSource>();
        source.clip = clip;
        source.Play();
        _sources.Add(source);
    }

    public void StopAudio()
    {
        foreach (AudioSource source in _sources)
        {
            source.Stop();
            Destroy(source);
        }

        _sources.Clear();
    }
}
