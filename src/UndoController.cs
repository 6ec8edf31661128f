using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Undo history of the editor: each change adds its undo and redo actions. CurrentPointer is the
/// number of changes that can be undone; adding after an undo drops the changes above it.
/// </summary>
public class UndoController : MonoBehaviour
{
    private readonly List<KeyValuePair<UnityAction, UnityAction>> _actions = new List<KeyValuePair<UnityAction, UnityAction>>();

    private bool _isRunningAction;

    /// <summary>
    /// Changes (adds, undos and redos) since the presentation was last saved.
    /// </summary>
    private static int _changesCounter;

    public static UndoController Instance { get; private set; }

    public static bool HasChangesAfterSave
    {
        get { return _changesCounter > 0; }
    }

    public int CurrentPointer { get; private set; }

    /// <summary>
    /// While false (e.g. while a presentation is rebuilt) Add records nothing.
    /// </summary>
    public bool AllowToCreateActions { get; set; }

    private void Awake()
    {
        Instance = this;
        AllowToCreateActions = true;
        // A new editor scene starts a new history, also after leaving one without saving.
        _changesCounter = 0;
    }

    public static void ResetChangesCounter()
    {
        _changesCounter = 0;
    }

    /// <summary>
    /// Records a change that is already done. Actions added while an undo or redo runs are not
    /// recorded.
    /// </summary>
    public void Add(UnityAction undo, UnityAction redo)
    {
        if (!AllowToCreateActions || _isRunningAction)
        {
            return;
        }

        _actions.RemoveRange(CurrentPointer, _actions.Count - CurrentPointer);
        _actions.Add(new KeyValuePair<UnityAction, UnityAction>(undo, redo));
        CurrentPointer++;
        _changesCounter++;
    }

    public void Undo()
    {
        if (CurrentPointer == 0)
        {
            return;
        }

        CurrentPointer--;
        Run(_actions[CurrentPointer].Key);
    }

    public void Redo()
    {
        if (CurrentPointer == _actions.Count)
        {
            return;
        }

        CurrentPointer++;
        Run(_actions[CurrentPointer - 1].Value);
    }

    private void Run(UnityAction action)
    {
        _changesCounter++;
        _isRunningAction = true;
        try
        {
            action.Invoke();
        }
        finally
        {
            _isRunningAction = false;
        }
    }
}
