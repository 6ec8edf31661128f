using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     attach this script to a ScrollRect component
/// </summary>
public class ScrollSensitivity : MonoBehaviour
{
    #region Private Methods
    private void Start()
    {
        var scrollRect = this.GetComponent<ScrollRect>();
        // Set in Start, so it replaces any value from the inspector. Needs a ScrollRect on the
        // same object.
        scrollRect.scrollSensitivity = 100;
    }

    #endregion Private Methods
}
