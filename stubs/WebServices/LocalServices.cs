// Local replacement of the outside web services the editor calls (image search, video site data API,
// sign-in). One HttpListener on the loopback address; each service answers under its own path prefix.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace WebServices
{
    public interface IService
    {
        void Handle(HttpListenerContext context, string path);
    }

    public class LocalServices
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, IService> _services = new Dictionary<string, IService>();

        public LocalServices(int port)
        {
            // Plain HTTP on the loopback address only, where the real services answer over HTTPS
            // on their own hosts.
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        /// <summary>
        /// Serves requests whose path starts with /prefix/ by the service; it sees the rest of the path.
        /// </summary>
        public void Add(string prefix, IService service)
        {
            _services.Add(prefix, service);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(state => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            try
            {
                foreach (KeyValuePair<string, IService> service in _services)
                {
                    string prefix = "/" + service.Key + "/";
                    if (path.StartsWith(prefix, StringComparison.Ordinal))
                    {
                        service.Value.Handle(context, path.Substring(prefix.Length));
                        return;
                    }
                }
                Reply(context, 404, "text/plain", "Not found: " + path);
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception);
                Reply(context, 500, "text/plain", exception.Message);
            }
        }

        public static void Reply(HttpListenerContext context, int status, string contentType, string body)
        {
            Reply(context, status, contentType, Encoding.UTF8.GetBytes(body));
        }

        public static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public static string ReadBody(HttpListenerContext context)
        {
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
