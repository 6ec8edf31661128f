// Stand-in for the engine's Texture and TextureFormat (UnityEngine): images kept as RGBA pixel arrays.
namespace UnityEngine
{
    /// <summary>
    /// Base of images. The renderer samples the "GPU" copy: RGBA bytes, rows from the bottom up.
    /// </summary>
    public class Texture : Object
    {
        internal int Width;
        internal int Height;
        internal byte[] Gpu;
        internal int GpuWidth;
        internal int GpuHeight;

        public int width
        {
            get { return Width; }
        }

        public int height
        {
            get { return Height; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }
}
