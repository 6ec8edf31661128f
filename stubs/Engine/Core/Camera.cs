// Stand-in for the engine's Camera (UnityEngine): only referenced; screen space is world space, so no camera math is done.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
    }
}
