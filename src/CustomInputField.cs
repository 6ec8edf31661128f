using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     Entitles that used UNITY inputfield's characters validator does not work. We have to set validate Regex expression with onValueChanged. We finally found that It could be
///     result of not updating UNITY.
///     Until solving this issue, you need to attach this to input field that has a validating regex expression.
/// </summary>
public class CustomInputField : MonoBehaviour
{
    #region Properties

    [Header("Input Field")]
    [SerializeField]
    private InputField inputField;

    #region private methods

    /// <summary>
    /// Gives the field focus whenever the object is activated, so the user can type at once.
    /// </summary>
    public void OnEnable()
    {
        inputField.Select();
    }

    public void OnValueChange(string text)
    {
        // The argument is ignored and the field's current text is filtered. Each run of * : ? < >
        // | " \ / is dropped, so "a:b" becomes "ab".
        inputField.text = Regex.Replace(inputField.text, @"[*:?<>|""\\/]+", string.Empty);
    }

    #endregion private methods

    #endregion Properties
}
