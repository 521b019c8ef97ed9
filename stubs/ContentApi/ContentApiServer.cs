// Stand-in for the content, ad and impression server that the player calls. It listens on
// 127.0.0.1 and answers from its data folder:
//   GET  .../content/<id>  data/content/<id>.json, else 404
//   POST .../ad/<id>       data/ad/<id>.json, else 404
//   POST .../im/<id>       records the impression
//   GET  /track/...        records a tracking hit
//   GET  /<path>           the data file at that path (VAST XML, media, PNG), else 404
// "{server}" in served JSON and XML becomes its own host:port. Every request is printed and kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ContentApi
{
    public class ContentApiServer
    {
        public class Request
        {
            public string Method, Path, Body, Params;
        }

        readonly HttpListener listener = new HttpListener();
        readonly List<Request> requests = new List<Request>();
        readonly string host;
        static readonly string data = System.IO.Path.Combine(AppContext.BaseDirectory, "data");

        public ContentApiServer(int port)
        {
            host = "127.0.0.1:" + port;
            listener.Prefixes.Add("http://" + host + "/");
        }

        public string BaseUrl { get { return "http://" + host + "/api/v2/"; } }

        public List<Request> Requests { get { lock (requests) return requests.ToList(); } }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    Serve(context);
                }
            });
        }

        void Serve(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            string body = new StreamReader(req.InputStream).ReadToEnd();
            string path = req.Url.AbsolutePath.Trim('/');
            string[] parts = path.Split('/');
            lock (requests) requests.Add(new Request { Method = req.HttpMethod, Path = path, Body = body, Params = req.Headers["BellaVan-Params"] });
            Console.WriteLine("server: " + req.HttpMethod + " /" + path + (body == "" ? "" : " " + body));

            string kind = parts.Length >= 2 ? parts[parts.Length - 2] : "";
            string file = null;
            int status = 200;
            if (kind == "content" || kind == "ad") file = System.IO.Path.Combine(data, kind, parts[parts.Length - 1] + ".json");
            else if (kind != "im" && parts[0] != "track") file = System.IO.Path.Combine(data, path);
            byte[] answer = new byte[0];
            if (file != null && File.Exists(file))
            {
                answer = File.ReadAllBytes(file);
                if (file.EndsWith(".json") || file.EndsWith(".xml"))
                    answer = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(answer).Replace("{server}", host));
            }
            else if (file != null)
            {
                status = 404;
            }
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        public static void Main(string[] args)
        {
            ContentApiServer server = new ContentApiServer(args.Length > 0 ? int.Parse(args[0]) : 5080);
            server.Start();
            Console.WriteLine("content API at " + server.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
