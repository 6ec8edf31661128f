using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The time scale over the timeline: its labels, spread evenly from start to end, show the time
/// at their places, the last one the whole time.
/// </summary>
public class TimelineScaleRenderer : MonoBehaviour
{
    [SerializeField]
    private Text[] labels;

    private float _wholeTime;

    public float WholeTime
    {
        get { return _wholeTime; }
        set
        {
            _wholeTime = value;
            for (int i = 0; i < labels.Length; i++)
            {
                int seconds = Mathf.RoundToInt(value * i / Mathf.Max(labels.Length - 1, 1));
                labels[i].text = string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
            }
        }
    }
}
