/*
 * Keeps one text row per SlideController. A row is copied from the template the first time that
 * slide reports a time change and is reused on later calls. Each call shows the row only while the
 * slide is on the timeline, and rewrites its number, start and duration.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TelneMex.Components.Panels
{
    /// <summary>
    /// The list beside the timeline bar: a row per timeline slide with its start and duration.
    /// </summary>
    public class TimelineSlidesListPanel : MonoBehaviour
    {
        [SerializeField]
        private Text rowTemplate;

        [SerializeField]
        private Transform rowsParent;

        /// <summary>
        /// Keyed by controller instance, so each slide gets exactly one row however often it
        /// reports.
        /// </summary>
        private readonly Dictionary<SlideController, Text> _rows = new Dictionary<SlideController, Text>();

        public void SlideTimeValueChanged(SlideController controller)
        {
            Text row;
            if (!_rows.TryGetValue(controller, out row))
            {
                row = Instantiate(rowTemplate, rowsParent);
                _rows.Add(controller, row);
            }

            // Rows of slides taken off the timeline are hidden, not destroyed, so they come back
            // with their place kept.
            row.gameObject.SetActive(controller.Data.IsOnTimeline);
            row.text = string.Format("Slide {0}: start {1}, duration {2}", controller.Data.Order + 1,
                FormatTime(controller.StartSlideTime), FormatTime(controller.DurationInSeconds));
        }

        private static string FormatTime(float time)
        {
            // Rounds to whole seconds, and the minutes are not capped: 125.6 gives "2:06", and
            // 3725 gives "62:05".
            int seconds = Mathf.RoundToInt(time);
            return string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
        }
    }
}
