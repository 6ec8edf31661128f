// Stand-in for the engine's Graphics and GL (UnityEngine): a plain renderer that draws textures into the
// pixels of the active RenderTexture.
using System;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void SetRenderTarget(RenderTexture rt)
        {
            RenderTexture.active = rt;
        }

        /// <summary>
        /// Draws the texture into screenRect (rect y runs down the texture: yMin meets its top row),
        /// scaled with its filterMode and blended over the target by alpha.
        /// </summary>
        public static void DrawTexture(Rect screenRect, Texture texture)
        {
            // With no active RenderTexture nothing is drawn here, whereas Unity then draws to the
            // screen.
            var target = RenderTexture.active;
            if (target == null)
            {
                return;
            }

            int width = target.Width;
            int height = target.Height;
            float left, right, bottom, top;
            GL.GetPixelMatrix(width, height, out left, out right, out bottom, out top);
            bool point = texture.filterMode == FilterMode.Point;
            int sourceWidth = texture.GpuWidth;
            int sourceHeight = texture.GpuHeight;
            var source = texture.Gpu;
            var pixels = target.Gpu;
            var sample = new float[4];

            for (int py = 0; py < height; py++)
            {
                float wy = bottom + (py + 0.5f) / height * (top - bottom);
                float v = 1f - (wy - screenRect.y) / screenRect.height;
                if (v < 0f || v > 1f)
                {
                    continue;
                }

                for (int px = 0; px < width; px++)
                {
                    float wx = left + (px + 0.5f) / width * (right - left);
                    float u = (wx - screenRect.x) / screenRect.width;
                    if (u < 0f || u > 1f)
                    {
                        continue;
                    }

                    if (point)
                    {
                        int index = (Math.Min((int)(v * sourceHeight), sourceHeight - 1) * sourceWidth
                            + Math.Min((int)(u * sourceWidth), sourceWidth - 1)) * 4;
                        for (int c = 0; c < 4; c++)
                        {
                            sample[c] = source[index + c];
                        }
                    }
                    else
                    {
                        Bilinear(source, sourceWidth, sourceHeight, u, v, sample);
                    }

                    Blend(pixels, (py * width + px) * 4, sample);
                }
            }
        }

        private static void Bilinear(byte[] source, int width, int height, float u, float v, float[] sample)
        {
            float fx = u * width - 0.5f;
            float fy = v * height - 0.5f;
            int x0 = (int)Math.Floor(fx);
            int y0 = (int)Math.Floor(fy);
            float tx = fx - x0;
            float ty = fy - y0;
            int x1 = Math.Min(Math.Max(x0 + 1, 0), width - 1);
            int y1 = Math.Min(Math.Max(y0 + 1, 0), height - 1);
            x0 = Math.Min(Math.Max(x0, 0), width - 1);
            y0 = Math.Min(Math.Max(y0, 0), height - 1);
            int i00 = (y0 * width + x0) * 4;
            int i10 = (y0 * width + x1) * 4;
            int i01 = (y1 * width + x0) * 4;
            int i11 = (y1 * width + x1) * 4;
            for (int c = 0; c < 4; c++)
            {
                float lower = source[i00 + c] + (source[i10 + c] - source[i00 + c]) * tx;
                float upper = source[i01 + c] + (source[i11 + c] - source[i01 + c]) * tx;
                sample[c] = lower + (upper - lower) * ty;
            }
        }

        private static void Blend(byte[] pixels, int index, float[] sample)
        {
            float sourceAlpha = sample[3] / 255f;
            float targetAlpha = pixels[index + 3] / 255f;
            float alpha = sourceAlpha + targetAlpha * (1f - sourceAlpha);
            for (int c = 0; c < 3; c++)
            {
                float color = alpha <= 0f ? 0f
                    : (sample[c] * sourceAlpha + pixels[index + c] * targetAlpha * (1f - sourceAlpha)) / alpha;
                pixels[index + c] = (byte)Math.Round(Math.Min(color, 255f));
            }
            pixels[index + 3] = (byte)Math.Round(alpha * 255f);
        }
    }

    public static class GL
    {
        private static bool _hasPixelMatrix;
        private static float _left;
        private static float _right;
        private static float _bottom;
        private static float _top;

        /// <summary>
        /// Maps x from left..right onto the target's columns and y from bottom..top onto its rows
        /// (bottom row first).
        /// </summary>
        public static void LoadPixelMatrix(float left, float right, float bottom, float top)
        {
            _hasPixelMatrix = true;
            _left = left;
            _right = right;
            _bottom = bottom;
            _top = top;
        }

        /// <summary>
        /// clearDepth and depth are ignored here, since targets hold only color bytes; Unity also
        /// clears the depth buffer when clearDepth is true.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
            var target = RenderTexture.active;
            if (target == null || !clearColor)
            {
                return;
            }

            Color32 color = backgroundColor;
            var pixels = target.Gpu;
            for (int i = 0; i < pixels.Length; i += 4)
            {
                pixels[i] = color.r;
                pixels[i + 1] = color.g;
                pixels[i + 2] = color.b;
                pixels[i + 3] = color.a;
            }
        }

        /// <summary>
        /// Without LoadPixelMatrix, coordinates are the target's pixels with y running down from the top.
        /// </summary>
        internal static void GetPixelMatrix(int width, int height, out float left, out float right, out float bottom, out float top)
        {
            left = _hasPixelMatrix ? _left : 0f;
            right = _hasPixelMatrix ? _right : width;
            bottom = _hasPixelMatrix ? _bottom : height;
            top = _hasPixelMatrix ? _top : 0f;
        }
    }
}
