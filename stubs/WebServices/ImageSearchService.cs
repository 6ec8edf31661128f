// Local replacement of the image search service's API: searches a folder of pictures by the words of
// the query in their file names and serves the pictures it lists.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using StbImageSharp;

namespace WebServices
{
    public class ImageSearchService : IService
    {
        private readonly string _folder;
        private readonly string _key;
        private readonly string _baseUrl;

        /// <param name="baseUrl">The URL under which this service is reached, e.g. http://127.0.0.1:5080/pixabay</param>
        public ImageSearchService(string folder, string key, string baseUrl)
        {
            _folder = folder;
            _key = key;
            _baseUrl = baseUrl;
        }

        public void Handle(HttpListenerContext context, string path)
        {
            if (path.StartsWith("images/", StringComparison.Ordinal))
            {
                string file = Path.Combine(_folder, Path.GetFileName(Uri.UnescapeDataString(path.Substring(7))));
                if (File.Exists(file))
                {
                    LocalServices.Reply(context, 200, "image/" + Path.GetExtension(file).TrimStart('.'), File.ReadAllBytes(file));
                }
                else
                {
                    LocalServices.Reply(context, 404, "text/plain", "[ERROR 404] Image not found.");
                }
                return;
            }
            if (path != "api/")
            {
                LocalServices.Reply(context, 404, "text/plain", "[ERROR 404] Unknown endpoint.");
                return;
            }

            var query = context.Request.QueryString;
            if (query["key"] != _key)
            {
                LocalServices.Reply(context, 400, "text/plain", "[ERROR 400] \"key\" is wrong or missing.");
                return;
            }

            int page = ReadInt(query["page"], 1);
            int perPage = ReadInt(query["per_page"], 20);
            string[] words = (query["q"] ?? string.Empty).ToLowerInvariant()
                .Split(new[] { ' ', '+' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> found = Directory.Exists(_folder)
                ? Directory.GetFiles(_folder)
                    .Where(file => IsPicture(file) && words.All(word => Path.GetFileName(file).ToLowerInvariant().Contains(word)))
                    .OrderBy(file => file, StringComparer.Ordinal).ToList()
                : new List<string>();
            if (page < 1 || perPage < 3 || perPage > 200 || (page - 1) * perPage > found.Count)
            {
                LocalServices.Reply(context, 400, "text/plain", "[ERROR 400] \"page\" is out of valid range.");
                return;
            }

            StringBuilder hits = new StringBuilder();
            foreach (string file in found.Skip((page - 1) * perPage).Take(perPage))
            {
                ImageInfo? info;
                using (FileStream stream = File.OpenRead(file))
                {
                    info = ImageInfo.FromStream(stream);
                }
                int width = info.HasValue ? info.Value.Width : 0;
                int height = info.HasValue ? info.Value.Height : 0;
                // Preview, web-format and full-size fields all give this one file and its own size
                // here, where the real API returns scaled copies of differing sizes.
                string url = _baseUrl + "/images/" + Uri.EscapeDataString(Path.GetFileName(file));
                if (hits.Length > 0)
                {
                    hits.Append(',');
                }
                // The id is the picture's 1-based place in the sorted matches, so it shifts as
                // pictures are added to the folder, unlike the real API's fixed ids.
                hits.AppendFormat(CultureInfo.InvariantCulture,
                    "{{\"id\":{0},\"tags\":\"{1}\",\"previewURL\":\"{2}\",\"previewWidth\":{3},\"previewHeight\":{4}," +
                    "\"webformatURL\":\"{2}\",\"webformatWidth\":{3},\"webformatHeight\":{4},\"imageWidth\":{3},\"imageHeight\":{4}," +
                    "\"type\":\"photo\",\"pageURL\":\"{2}\"}}",
                    found.IndexOf(file) + 1, Path.GetFileNameWithoutExtension(file).Replace("\"", string.Empty), url, width, height);
            }
            LocalServices.Reply(context, 200, "application/json",
                "{\"total\":" + found.Count + ",\"totalHits\":" + found.Count + ",\"hits\":[" + hits + "]}");
        }

        private static bool IsPicture(string file)
        {
            string extension = Path.GetExtension(file).ToLowerInvariant();
            return extension == ".png" || extension == ".jpg" || extension == ".jpeg";
        }

        private static int ReadInt(string value, int defaultValue)
        {
            int result;
            return int.TryParse(value, out result) ? result : defaultValue;
        }
    }
}
