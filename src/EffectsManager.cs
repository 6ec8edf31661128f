using UnityEngine;

/// <summary>
/// Runs the text effects as its coroutines.
/// </summary>
public class EffectsManager : MonoBehaviour
{
    /// <summary>
    /// Ends every running text effect, as a stage change needs a still slide.
    /// </summary>
    public void StopAnimation()
    {
        StopAllCoroutines();
    }
}
