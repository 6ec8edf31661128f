/*
 * Loads images from disk or from a URL into a Texture2D. It rejects any result that is 8x8 or has
 * a side under 32 pixels. Anything wider or taller than 4096 pixels is shrunk so its longer side
 * is 4096 and the aspect ratio is kept. Shrinking goes through ScaleTexture, which draws the
 * texture into a render texture with GpuScaleTexture and reads the pixels back into the same,
 * resized texture object. The async loader reports through a callback and the sync loader through
 * out parameters, while SaveTexture writes a texture out as PNG.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace TelneMex.Utils
{
    /// <summary>
    ///     Обеспечивает асинхронную загрузку изображений для клиента
    ///     Класс зависит от Monobehaviour.
    /// </summary>
    public static class ImageTools
    {
        #region Constants

        private const int _MAXIMAL_SIDE_SIZE = 4096;
        private const int _MIN_TEXTURE_SIZE = 32;
        private const int _ERROR_TEXTURE_SIZE = 8;
        private const string _FILE_NOT_EXSIST_MESSAGE = "Image can't be loaded";
        private const string _FILE_INCORRECT_FILE_TYPE = "Incorrect file type";
        private const string _FILE_INCORRECT_FILE_SIZE = "Your image should be at least {0}x{0} px";
        #endregion Constants

        public static bool LoadTexture2DFromDisk(string path, out Texture2D texture, out string errorText)
        { 
            errorText = string.Empty;

            // The 2x2 size is a placeholder; LoadImage replaces it with the dimensions of the
            // decoded image.
            texture = new Texture2D(2, 2);
            // ReadAllBytes throws for a missing or unreadable path rather than returning false.
            byte[] fileData = File.ReadAllBytes(path); 
            bool successfullyLoadedImage = texture.LoadImage(fileData);
            if (!successfullyLoadedImage)
            {
                errorText = _FILE_NOT_EXSIST_MESSAGE;
                return false;
            }

            texture.name = Path.GetFileNameWithoutExtension(path);

            int width = texture.width;
            int height = texture.height;

            // check incorrect file
            if (width == _ERROR_TEXTURE_SIZE && height == _ERROR_TEXTURE_SIZE)
            {
                // An 8x8 result is reported as a wrong file type, so a genuine 8x8 image also
                // lands here instead of reaching the size check below.
                errorText = _FILE_INCORRECT_FILE_TYPE;
                return false;
            }

            // check incorrect file size
            if (width < _MIN_TEXTURE_SIZE || height < _MIN_TEXTURE_SIZE)
            {
                errorText = string.Format(_FILE_INCORRECT_FILE_SIZE, _MIN_TEXTURE_SIZE);
                return false;
            }

            // Examples: 8192x2048 gives ratio 4 and becomes 4096x1024. 3000x5000 gives ratio 0.6
            // and becomes 2458x4096. A square over the limit takes the else branch and becomes
            // 4096x4096.
            float ratio = (width * 1.0f) / height; 
            if (width > _MAXIMAL_SIDE_SIZE || height > _MAXIMAL_SIDE_SIZE)
            {
                if (width > height)
                {
                    ScaleTexture(texture, _MAXIMAL_SIDE_SIZE, Mathf.RoundToInt(_MAXIMAL_SIDE_SIZE / ratio));
                } 
                else
                {
                    ScaleTexture(texture, Mathf.RoundToInt(_MAXIMAL_SIDE_SIZE * ratio), _MAXIMAL_SIDE_SIZE);
                }
            }

            // The texture converts to bool through UnityEngine.Object, so this returns true
            // whenever the texture still exists.
            return texture;
        }

        public static IEnumerator LoadTexture2DFromDiskAsync(string url, UnityAction<Texture2D, string> callback)
        {
            string errorText = string.Empty;
            // This stays the 2x2 placeholder on every error path, so the callback always gets a
            // texture and a non-empty errorText signals failure.
            Texture2D texture = new Texture2D(2, 2);
 
            var request = new WWW(url); 
            yield return request;
             
            if (string.IsNullOrEmpty(request.error))
            {
                var loadedTexture = request.texture;

                int width = loadedTexture.width;
                int height = loadedTexture.height;

                // check incorrect file
                if (width == _ERROR_TEXTURE_SIZE && height == _ERROR_TEXTURE_SIZE)
                {
                    errorText = _FILE_INCORRECT_FILE_TYPE;
                }
                // check incorrect file size
                else if (width < _MIN_TEXTURE_SIZE || height < _MIN_TEXTURE_SIZE)
                {
                    errorText = string.Format(_FILE_INCORRECT_FILE_SIZE, _MIN_TEXTURE_SIZE);
                }
                else
                { 
                    texture = loadedTexture;
                    texture.name = Path.GetFileNameWithoutExtension(url) ?? string.Empty;

                    float ratio = (width * 1.0f) / height;
                    if (width > _MAXIMAL_SIDE_SIZE || height > _MAXIMAL_SIDE_SIZE)
                    {
                        // The defaults fit a portrait or square image and are overwritten for
                        // landscape, which matches the branches of the sync loader.
                        var newWidth = Mathf.RoundToInt(_MAXIMAL_SIDE_SIZE * ratio);
                        var newHeight = _MAXIMAL_SIDE_SIZE;

                        if (width > height)
                        {
                            newWidth = _MAXIMAL_SIDE_SIZE;
                            newHeight = Mathf.RoundToInt(_MAXIMAL_SIDE_SIZE / ratio);
                        }
                        ScaleTexture(texture, newWidth, newHeight);
                    } 
                } 
            }
            else
            {
                errorText = _FILE_NOT_EXSIST_MESSAGE;
            }

            // Runs once per call, after success or after any of the three failures.
            callback.Invoke(texture, errorText);
        }

        public static string PathToUrl( string path)
        {
            var imageBuilder = new StringBuilder();
            imageBuilder.Append("file://");
            imageBuilder.Append(path);

            return imageBuilder.ToString();
        }

        private static IEnumerator LoadFileImpl(
          [NotNull] Uri uri,
          [NotNull] Action<WWW> succeedAction,
          [NotNull] Action<string> failedAction)
        {
            // A missing local file fails before any request is made, and yield break ends the
            // coroutine so no second callback runs.
            if (uri.IsFile && !File.Exists(uri.AbsolutePath))
            {
                failedAction("Sorry file '" + uri.AbsolutePath + "' doesn't exist.");
                yield break;
            }

            var request = new WWW(uri.AbsoluteUri);
            yield return request;

            if (string.IsNullOrEmpty(request.error))
            {
                succeedAction(request);
            }
            else
            {
                failedAction(request.error);
            }
        }

        /// <summary>
        /// Same flow as LoadFileImpl, except that success passes on only the texture decoded by the
        /// request.
        /// </summary>
        private static IEnumerator LoadTextureImpl(
            [NotNull] Uri uri,
            [NotNull] Action<Texture2D> succeedAction,
            [NotNull] Action<string> failedAction)
        {
            if (uri.IsFile && !File.Exists(uri.AbsolutePath))
            {
                failedAction("Sorry file '" + uri.AbsolutePath + "' doesn't exist.");
                yield break;
            }

            var request = new WWW(uri.AbsoluteUri);
            yield return request;

            if (string.IsNullOrEmpty(request.error))
            {
                succeedAction(request.texture);
            }
            else
            {
                failedAction(request.error);
            }
        }

        public static void SaveTexture([NotNull] Texture2D texture, [NotNull] string filePath)
        {
            // Encodes to PNG whatever the source format; WriteAllBytes creates the file or
            // overwrites it.
            byte[] buffer = texture.EncodeToPNG();
            File.WriteAllBytes(filePath, buffer);
        }

        #region Scale method
        /// <summary>
        /// Order matters: the GPU pass leaves its render texture active, and ReadPixels copies from
        /// it into the resized texture before it is released.
        /// </summary>
        private static void ScaleTexture(
            Texture2D tex,
            int width,
            int height,
            FilterMode mode = FilterMode.Bilinear)
        {
            Rect texr = new Rect(0, 0, width, height);
            GpuScaleTexture(tex, width, height, mode);

            //Update new texture
            tex.Resize(width, height);
            // Copies the whole width x height render target into the resized texture from its
            // origin. Apply then uploads the pixels to the GPU with mipmaps updated.
            tex.ReadPixels(texr, 0, 0, true);
            tex.Apply(true);

            // The screen becomes the target again and the render texture's memory is freed.
            RenderTexture.active.Release();
            RenderTexture.active = null;
        }

        /// <summary>
        /// Leaves rtt as the active render target and keeps no reference to it; the caller reads
        /// from it and releases it.
        /// </summary>
        private static void GpuScaleTexture(Texture2D src, int width, int height, FilterMode fmode)
        {
            //We need the source texture in VRAM because we render with it
            src.filterMode = fmode;
            src.Apply(true);

            //Using RTT for best quality and performance. Thanks, Unity 5
            RenderTexture rtt = new RenderTexture(width, height, 32);

            //Set the RTT in order to render to it
            Graphics.SetRenderTarget(rtt);

            //Setup 2D matrix in range 0..1, so nobody needs to care about sized
            GL.LoadPixelMatrix(0, 1, 1, 0);

            //Then clear & draw the texture to fill the entire RTT.
            GL.Clear(true, true, new Color(0, 0, 0, 0));
            Graphics.DrawTexture(new Rect(0, 0, 1, 1), src);
        }
        #endregion Scale method
    }
}
