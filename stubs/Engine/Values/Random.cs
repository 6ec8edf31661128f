// Stand-in for the engine's Random (UnityEngine): the project only names the type (a using alias).
namespace UnityEngine
{
    public static class Random
    {
    }
}
