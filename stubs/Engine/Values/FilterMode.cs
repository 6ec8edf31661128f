// Stand-in for the engine's FilterMode (UnityEngine): how a texture is sampled when scaled.
namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1
    }
}
