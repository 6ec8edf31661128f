using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The countdown before a microphone recording: the text counts down a second a step, then hides.
/// </summary>
public class StartRecordAnimation : MonoBehaviour
{
    [SerializeField]
    private Text countdownText;

    [SerializeField]
    private int seconds = 3;

    public static StartRecordAnimation Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public IEnumerator AnimateText()
    {
        countdownText.gameObject.SetActive(true);
        for (int second = seconds; second > 0; second--)
        {
            countdownText.text = second.ToString();
            yield return new WaitForSeconds(1f);
        }

        countdownText.gameObject.SetActive(false);
    }
}
