using UnityEngine;

/// <summary>
/// The busy sign shown while a soundtrack is loading.
/// </summary>
public class AudioActivityIndicator : MonoBehaviour
{
    [SerializeField]
    private GameObject indicator;

    public static AudioActivityIndicator Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public void ShowHide(bool isShown)
    {
        indicator.SetActive(isShown);
    }
}
