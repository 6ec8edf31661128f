// Stand-in for the engine's RenderTexture (UnityEngine): a pixel array that Graphics and GL draw into.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            Width = GpuWidth = width;
            Height = GpuHeight = height;
            Gpu = new byte[width * height * 4];
            this.depth = depth;
        }

        /// <summary>
        /// The target of drawing and of Texture2D.ReadPixels; null stands for the screen.
        /// </summary>
        public static RenderTexture active { get; set; }

        public int depth { get; private set; }

        /// <summary>
        /// Frees the pixel array.
        /// </summary>
        public void Release()
        {
            Gpu = null;
        }
    }
}
