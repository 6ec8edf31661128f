// Stand-in for the engine's KeyCode (UnityEngine): the keys the editor reads, with their usual values.
namespace UnityEngine
{
    public enum KeyCode
    {
        Return = 13,
        Escape = 27,
        Space = 32
    }
}
