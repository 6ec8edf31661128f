using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     Attach this script to where you want to define the window.
/// </summary>
public abstract class UIWindow : MonoBehaviour
{
    #region Public Methods

    public virtual void ShowWindow()
    {
        // Pushes this window onto the stack so it receives key presses until hidden. Overrides
        // should call the base method to keep the stack balanced.
        WindowManager.Instance.RegisterWindow(this); 
    }

    public virtual void HideWindow()
    {
        // Pops the top entry, whichever window it is, so windows must be hidden in the reverse of
        // the order they were shown.
        WindowManager.Instance.UnRegisterWindow();
    }

    public virtual void OnEscKeyCode()
    {
        this.HideWindow();
    }

    /// <summary>
    /// Space and Return do nothing unless a window overrides them.
    /// </summary>
    public virtual void OnReturnKeyCode()
    {
    }

    public virtual void OnSpaceKeyCode()
    {
    }

    #endregion Public Methods
}
