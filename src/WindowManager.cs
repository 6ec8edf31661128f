using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///  Attach this script to an empty object in each scene so UIWindow in the scene can refer to this.
///  WindowManager manages windows in the stack by registering stacks when it is gotten an request.
///  Esc key means negative action        (Close/Exit/Cancel)
///  Return key means positive action     (OK/View)
/// </summary>
public class WindowManager : MonoBehaviour
{
    #region Properties
    public static WindowManager Instance { get; private set; }

    public static bool IsAnyModalWindowOpen { get { return Instance != null && Instance.windowsStack.Count > 0; } }

    private Stack windowsStack;

    #endregion Properties

    #region Private Methods

    private void Awake()
    {
        // The most recent Awake wins, so only one manager per scene should exist.
        Instance = this;
        this.windowsStack = new Stack();
    }

    public void RegisterWindow(UIWindow window)
    { 
        this.windowsStack.Push(window);
    }
    public void UnRegisterWindow()
    { 
        // Throws InvalidOperationException if nothing is registered.
        this.windowsStack.Pop();
    }
     

    private void Update()
    {
        // The else-if chain handles at most one key per frame, with Esc first, then Space, then
        // Return. Only the top window receives it.
        if (Input.GetKeyUp(KeyCode.Escape) && this.windowsStack.Count > 0)
        {
            var window = (UIWindow)this.windowsStack.Peek();
            window.OnEscKeyCode();
        }
        else if (Input.GetKeyUp(KeyCode.Space) && this.windowsStack.Count > 0)
        {
            var window = (UIWindow)this.windowsStack.Peek();
            window.OnSpaceKeyCode();
        }
        else if (Input.GetKeyUp(KeyCode.Return) && this.windowsStack.Count > 0)
        {
            var window = (UIWindow)this.windowsStack.Peek();
            window.OnReturnKeyCode();
        }
    }

    #endregion Private Methods

    internal UIWindow LastWindow()
    {
        UIWindow window = null;
        if (this.windowsStack.Count > 0)
        {
            // Pop then Push leaves the stack unchanged and returns the top window; the result is
            // null when the stack is empty.
            window = (UIWindow)this.windowsStack.Pop();
            this.windowsStack.Push(window);
        }

        return window;
    }
}
