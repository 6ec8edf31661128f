// Stand-in for the engine's Texture2D (UnityEngine): CPU pixels decoded/encoded through StbImageSharp and
// StbImageWriteSharp; Apply uploads them to the copy the renderer samples.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private const int _ERROR_TEXTURE_SIZE = 8;

        /// <summary>
        /// CPU copy: RGBA bytes, rows from the bottom up. Shared with Gpu until the next CPU write.
        /// </summary>
        private byte[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            SetSize(width, height);
            Apply();
        }

        public TextureFormat format { get; private set; }

        /// <summary>
        /// The CPU pixels (RGBA, rows from the bottom up).
        /// </summary>
        internal byte[] Pixels
        {
            get { return _pixels; }
        }

        /// <summary>
        /// Decodes PNG or JPG data and uploads it. Other data gives the 8x8 error texture and false.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult image = null;
            if (IsPngOrJpg(data))
            {
                try
                {
                    image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                }
                catch (Exception)
                {
                    image = null;
                }
            }

            if (image == null)
            {
                SetSize(_ERROR_TEXTURE_SIZE, _ERROR_TEXTURE_SIZE);
                for (int i = 0; i < _pixels.Length; i += 4)
                {
                    // Magenta and white squares.
                    bool odd = ((i / 4 % _ERROR_TEXTURE_SIZE) + (i / 4 / _ERROR_TEXTURE_SIZE)) % 2 == 1;
                    _pixels[i] = 255;
                    _pixels[i + 1] = (byte)(odd ? 255 : 0);
                    _pixels[i + 2] = 255;
                    _pixels[i + 3] = 255;
                }
                Apply();
                return false;
            }

            SetSize(image.Width, image.Height);
            FlipRows(image.Data, _pixels, Width, Height);
            Apply();
            return true;
        }

        public byte[] EncodeToPNG()
        {
            var topDown = new byte[_pixels.Length];
            FlipRows(_pixels, topDown, Width, Height);
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WritePng(topDown, Width, Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// New size with blank pixels; the uploaded copy stays as it was until Apply.
        /// </summary>
        public bool Resize(int width, int height)
        {
            SetSize(width, height);
            return true;
        }

        /// <summary>
        /// Copies the source rect of the active render texture to (destX, destY) of the CPU pixels.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var target = RenderTexture.active;
            if (target == null)
            {
                Debug.LogError("ReadPixels: there is no active render texture to read from.");
                return;
            }

            if (_pixels == Gpu)
            {
                _pixels = (byte[])_pixels.Clone();
            }

            int sourceX = (int)source.x;
            int sourceY = (int)source.y;
            int left = Math.Max(Math.Max(0, -sourceX), -destX);
            int right = Math.Min(Math.Min((int)source.width, target.Width - sourceX), Width - destX);
            int bottom = Math.Max(Math.Max(0, -sourceY), -destY);
            int top = Math.Min(Math.Min((int)source.height, target.Height - sourceY), Height - destY);
            for (int y = bottom; y < top && left < right; y++)
            {
                Buffer.BlockCopy(target.Gpu, ((sourceY + y) * target.Width + sourceX + left) * 4,
                    _pixels, ((destY + y) * Width + destX + left) * 4, (right - left) * 4);
            }
        }

        /// <summary>
        /// Uploads the CPU pixels to the copy the renderer samples.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            Gpu = _pixels;
            GpuWidth = Width;
            GpuHeight = Height;
        }

        private void SetSize(int width, int height)
        {
            Width = width;
            Height = height;
            _pixels = new byte[width * height * 4];
        }

        private static bool IsPngOrJpg(byte[] data)
        {
            return data != null && data.Length > 8
                && ((data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
                    || (data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF));
        }

        private static void FlipRows(byte[] source, byte[] destination, int width, int height)
        {
            int row = width * 4;
            for (int y = 0; y < height; y++)
            {
                Buffer.BlockCopy(source, y * row, destination, (height - 1 - y) * row, row);
            }
        }
    }
}
