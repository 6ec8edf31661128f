// Stand-in for the engine's WWW (UnityEngine): reads file:// URLs at once and fetches http(s) URLs with
// HttpClient in the background. The setting UNITY_WWW_REDIRECT ("https://host=http://127.0.0.1:PORT/prefix;...")
// maps URL prefixes (longest match) to local ones before a request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        /// <summary>
        /// No proxy: every request goes to this machine's replacements.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient(new HttpClientHandler { UseProxy = false });

        private volatile bool _isDone;
        private byte[] _bytes = new byte[0];
        private string _error;

        public WWW(string url) : this(url, null, null)
        {
        }

        /// <summary>
        /// Posts postData (form-encoded unless headers name another Content-Type) when it is not null.
        /// </summary>
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            var target = Redirect(url);
            if (target.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                ReadFile(target);
                _isDone = true;
            }
            else
            {
                Task.Run(() => Send(target, postData, headers));
            }
        }

        public string url { get; private set; }

        public bool isDone
        {
            get { return _isDone; }
        }

        public override bool keepWaiting
        {
            get { return !_isDone; }
        }

        /// <summary>
        /// Null on success; "404 Not Found" and the like for an HTTP error status (the body is still kept).
        /// </summary>
        public string error
        {
            get { return _isDone ? _error : null; }
        }

        public string text
        {
            get
            {
                var data = _bytes;
                int start = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, start, data.Length - start);
            }
        }

        /// <summary>
        /// A new texture from the data; data that is no image gives the 8x8 error texture.
        /// </summary>
        public Texture2D texture
        {
            get
            {
                var result = new Texture2D(2, 2);
                result.LoadImage(_bytes);
                return result;
            }
        }

        /// <summary>
        /// A clip of the WAV data; its samples are decoded by LoadAudioData.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD = false, bool stream = false)
        {
            return AudioClip.FromWav(_bytes, Path.GetFileNameWithoutExtension(url));
        }

        /// <summary>
        /// Form-encodes: letters, digits and "-_." stay, a space becomes '+', other UTF-8 bytes %xx.
        /// </summary>
        public static string EscapeURL(string s)
        {
            var result = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.')
                {
                    result.Append(c);
                }
                else if (c == ' ')
                {
                    result.Append('+');
                }
                else
                {
                    result.Append('%').Append(b.ToString("x2"));
                }
            }
            return result.ToString();
        }

        public static string UnEscapeURL(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        /// <summary>
        /// "file:" followed by any number of slashes; the path is taken as written or, failing that, unescaped.
        /// </summary>
        private void ReadFile(string target)
        {
            var path = target.Substring(5).TrimStart('/');
            if (Path.DirectorySeparatorChar == '/')
            {
                path = "/" + path;
            }
            if (!File.Exists(path) && File.Exists(Uri.UnescapeDataString(path)))
            {
                path = Uri.UnescapeDataString(path);
            }

            try
            {
                _bytes = File.ReadAllBytes(path);
            }
            catch (Exception)
            {
                _error = "Couldn't open file " + path;
            }
        }

        private async Task Send(string target, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                using (var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target))
                {
                    if (postData != null)
                    {
                        request.Content = new ByteArrayContent(postData);
                        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                    }
                    if (headers != null)
                    {
                        foreach (var pair in headers)
                        {
                            if (!request.Headers.TryAddWithoutValidation(pair.Key, pair.Value) && request.Content != null)
                            {
                                request.Content.Headers.Remove(pair.Key);
                                request.Content.Headers.TryAddWithoutValidation(pair.Key, pair.Value);
                            }
                        }
                    }

                    using (var response = await _client.SendAsync(request))
                    {
                        _bytes = await response.Content.ReadAsByteArrayAsync();
                        if (!response.IsSuccessStatusCode)
                        {
                            _error = (int)response.StatusCode + " " + (response.ReasonPhrase ?? response.StatusCode.ToString());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _error = e.Message;
            }
            _isDone = true;
        }

        private static string Redirect(string url)
        {
            var setting = Environment.GetEnvironmentVariable("UNITY_WWW_REDIRECT");
            string from = string.Empty;
            string to = null;
            foreach (var entry in (setting ?? string.Empty).Split(';'))
            {
                int split = entry.IndexOf('=');
                var prefix = split > 0 ? entry.Substring(0, split).Trim() : string.Empty;
                if (prefix.Length > from.Length && url.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                    && (url.Length == prefix.Length || prefix.EndsWith("/") || "/?#:".IndexOf(url[prefix.Length]) >= 0))
                {
                    from = prefix;
                    to = entry.Substring(split + 1).Trim();
                }
            }
            return to == null ? url : to + url.Substring(from.Length);
        }
    }
}
