// Local replacement of the video site's data API: the video categories list and the multipart upload.
// Uploads are kept in a folder (ID.video for the video, ID.json for its snippet and status).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace WebServices
{
    public class VideoSiteService : IService
    {
        private static readonly string[] _categories =
            { "Film & Animation", "Autos & Vehicles", "Music", "Pets & Animals", "Sports", "Short Movies", "Education" };

        private readonly string _folder;
        private readonly string _key;
        private readonly SignInService _signIn;

        public VideoSiteService(string folder, string key, SignInService signIn)
        {
            _folder = folder;
            _key = key;
            _signIn = signIn;
        }

        public void Handle(HttpListenerContext context, string path)
        {
            if (path == "youtube/v3/videoCategories")
            {
                if (context.Request.QueryString["key"] != _key)
                {
                    Error(context, 400, "API key not valid. Please pass a valid API key.", "keyInvalid");
                    return;
                }
                // "Short Movies" is listed but cannot be given to a video, as on the real site.
                string items = string.Join(",", _categories.Select((title, index) =>
                    "{\"kind\":\"youtube#videoCategory\",\"id\":\"" + (index + 1) + "\",\"snippet\":{\"title\":\"" + title
                    + "\",\"assignable\":" + (title == "Short Movies" ? "false" : "true") + "}}"));
                // Ids here are the list positions 1 to 7, and the part and regionCode arguments
                // are not read, unlike the real API, which needs part and numbers these categories
                // with gaps.
                LocalServices.Reply(context, 200, "application/json", "{\"kind\":\"youtube#videoCategoryListResponse\",\"items\":[" + items + "]}");
            }
            else if (path == "upload/youtube/v3/videos" && context.Request.HttpMethod == "POST")
            {
                string authorization = context.Request.Headers["Authorization"] ?? string.Empty;
                if (!authorization.StartsWith("Bearer ", StringComparison.Ordinal) || !_signIn.IsValid(authorization.Substring(7)))
                {
                    Error(context, 401, "Invalid Credentials", "authError");
                    return;
                }
                Upload(context);
            }
            else
            {
                Error(context, 404, "Not Found", "notFound");
            }
        }

        /// <summary>
        /// Splits the multipart/related body into its JSON metadata part and its video part.
        /// </summary>
        private void Upload(HttpListenerContext context)
        {
            string contentType = context.Request.ContentType ?? string.Empty;
            int at = contentType.IndexOf("boundary=", StringComparison.Ordinal);
            byte[] body;
            using (MemoryStream memory = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }
            List<byte[]> parts = at < 0 ? new List<byte[]>() : Split(body, Encoding.ASCII.GetBytes("--" + contentType.Substring(at + 9).Trim('"')));
            if (parts.Count < 2)
            {
                Error(context, 400, "Media type not supported or the request has no video.", "badContent");
                return;
            }

            string id = Guid.NewGuid().ToString("N").Substring(0, 11);
            Directory.CreateDirectory(_folder);
            File.WriteAllBytes(Path.Combine(_folder, id + ".json"), Content(parts[0]));
            File.WriteAllBytes(Path.Combine(_folder, id + ".video"), Content(parts[1]));
            // Only kind and id come back, where the real API returns the whole video resource; the
            // snippet part is stored without being checked.
            LocalServices.Reply(context, 200, "application/json", "{\"kind\":\"youtube#video\",\"id\":\"" + id + "\"}");
        }

        private static List<byte[]> Split(byte[] body, byte[] boundary)
        {
            List<byte[]> parts = new List<byte[]>();
            int start = IndexOf(body, boundary, 0);
            while (start >= 0)
            {
                int next = IndexOf(body, boundary, start + boundary.Length);
                if (next < 0)
                {
                    break;
                }
                // The part lies between the CRLF after one boundary and the CRLF before the next.
                parts.Add(body.Skip(start + boundary.Length + 2).Take(next - start - boundary.Length - 4).ToArray());
                start = next;
            }
            return parts;
        }

        /// <summary>
        /// A part without its headers.
        /// </summary>
        private static byte[] Content(byte[] part)
        {
            int at = IndexOf(part, Encoding.ASCII.GetBytes("\r\n\r\n"), 0);
            return part.Skip(at + 4).ToArray();
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int index = from; index <= data.Length - pattern.Length; index++)
            {
                int matched = 0;
                while (matched < pattern.Length && data[index + matched] == pattern[matched])
                {
                    matched++;
                }
                if (matched == pattern.Length)
                {
                    return index;
                }
            }
            return -1;
        }

        private static void Error(HttpListenerContext context, int code, string message, string reason)
        {
            LocalServices.Reply(context, code, "application/json",
                "{\"error\":{\"code\":" + code + ",\"message\":\"" + message + "\",\"errors\":[{\"domain\":\"global\",\"reason\":\""
                + reason + "\",\"message\":\"" + message + "\"}]}}");
        }
    }
}
