using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     this class is to change text's color based on its Toggle state.
///     attach it to the Text
/// </summary>
public class ToggleText : MonoBehaviour
{
    #region Properties
    [SerializeField]
    private Text text;

    [SerializeField]
    private Color toggleOffColor = Color.white;

    [SerializeField]
    private Color toggleOnColor = Color.white;

    #endregion Properties

    #region Public Methods
    public void OnValueChange(bool toggleValue)
    {
        if (toggleValue)
        {
            this.text.color = this.toggleOnColor;
        }
        else
        {
            this.text.color = this.toggleOffColor;
        }
    }
    #endregion Public Methods
}
