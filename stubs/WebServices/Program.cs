// Starts the local replacements of the outside web services on 127.0.0.1. Settings are environment variables:
// WEBSERVICES_PORT (5080), IMAGE_SEARCH_FOLDER (pictures to search), IMAGE_SEARCH_KEY (the accepted key),
// VIDEO_UPLOAD_FOLDER (where uploads are kept), VIDEO_API_KEY and SIGN_IN_CLIENT_ID (what the editor sends).
using System;
using System.Threading;

namespace WebServices
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(Setting("WEBSERVICES_PORT", "5080"));
            LocalServices services = new LocalServices(port);
            string baseUrl = "http://127.0.0.1:" + port;
            services.Add("pixabay", new ImageSearchService(Setting("IMAGE_SEARCH_FOLDER", "Data/SearchImages"),
                Setting("IMAGE_SEARCH_KEY", "local-key"), baseUrl + "/pixabay"));
            SignInService signIn = new SignInService(Setting("SIGN_IN_CLIENT_ID", "editor-desktop.apps.googleusercontent.com"));
            services.Add("oauth2", signIn);
            services.Add("googleapis", new VideoSiteService(Setting("VIDEO_UPLOAD_FOLDER", "Data/Uploads"),
                Setting("VIDEO_API_KEY", "editor-api-key"), signIn));
            services.Start();
            Console.WriteLine("Web services listening on " + baseUrl);
            Thread.Sleep(Timeout.Infinite);
        }

        private static string Setting(string name, string defaultValue)
        {
            return Environment.GetEnvironmentVariable(name) ?? defaultValue;
        }
    }
}
