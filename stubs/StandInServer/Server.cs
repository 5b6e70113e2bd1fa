// Stand-in for the three outside servers that the program talks to: the marketplace web service
// (/marketplace/), the telemetry service (/telemetry/) and a file server for content packages and
// the Web Platform Installer's product list (/files/). One HttpListener serves them all.
namespace StandInServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;

    public class Server : IDisposable
    {
        public const string DefaultPrefix = "http://localhost:8370/";

        private readonly HttpListener listener = new HttpListener();
        private readonly string prefix;
        private readonly string dataFolder;
        private readonly Marketplace marketplace;

        public Server(string prefix, string dataFolder)
        {
            this.prefix = prefix ?? DefaultPrefix;
            this.dataFolder = Path.GetFullPath(dataFolder ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data")).TrimEnd(Path.DirectorySeparatorChar);
            this.marketplace = new Marketplace(Path.Combine(this.dataFolder, "marketplace.xml"));
            this.listener.Prefixes.Add(this.prefix);
        }

        public string DataFolder
        {
            get { return this.dataFolder; }
        }

        public static void Main(string[] args)
        {
            using (var server = new Server(args.Length > 0 ? args[0] : null, args.Length > 1 ? args[1] : null))
            {
                server.Start();
                Console.WriteLine("Serving {0} on {1}", server.DataFolder, server.prefix);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(this.Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            this.listener.Close();
        }

        private void Listen()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => this.Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                string path = context.Request.Url.AbsolutePath;
                if (path.StartsWith("/marketplace/", StringComparison.Ordinal))
                {
                    this.AnswerMarketplace(context, Uri.UnescapeDataString(path.Substring("/marketplace/".Length)));
                }
                else if (path.StartsWith("/telemetry/", StringComparison.Ordinal) && context.Request.HttpMethod == "POST")
                {
                    this.AppendTelemetry(context.Request);
                }
                else if (path.StartsWith("/files/", StringComparison.Ordinal))
                {
                    string file = Path.GetFullPath(Path.Combine(this.dataFolder, Uri.UnescapeDataString(path.Substring("/files/".Length))));
                    if (!file.StartsWith(this.dataFolder + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(file))
                    {
                        response.StatusCode = 404;
                    }
                    else
                    {
                        response.ContentType = file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) ? "application/xml" : "application/octet-stream";
                        Write(response, File.ReadAllBytes(file));
                    }
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
            catch (Exception e)
            {
                response.StatusCode = 500;
                Console.Error.WriteLine(e);
            }
            finally
            {
                response.Close();
            }
        }

        private void AnswerMarketplace(HttpListenerContext context, string path)
        {
            var answer = this.marketplace.Answer(path, ParseFields(context.Request.Url.Query.TrimStart('?')), this.prefix + "marketplace/", this.prefix);
            context.Response.StatusCode = answer.Item1;
            context.Response.ContentType = answer.Item1 == 200 ? "application/atom+xml;charset=utf-8" : "application/xml;charset=utf-8";
            context.Response.AddHeader("DataServiceVersion", "1.0;");
            Write(context.Response, Encoding.UTF8.GetBytes(answer.Item2.Declaration + answer.Item2.ToString(System.Xml.Linq.SaveOptions.DisableFormatting)));
        }

        /// <summary>
        /// Appends a posted entry to telemetry.log as one line: application, category, entry type
        /// and message, separated by tabs, line breaks written as \n.
        /// </summary>
        private void AppendTelemetry(HttpListenerRequest request)
        {
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            var fields = ParseFields(body);
            string line = string.Join("\t", new[] { "application", "category", "entryType", "message" }.Select(f => fields.ContainsKey(f) ? fields[f].Replace("\r", string.Empty).Replace("\n", "\\n") : string.Empty));
            lock (this.listener)
            {
                File.AppendAllText(Path.Combine(this.dataFolder, "telemetry.log"), line + Environment.NewLine);
            }
        }

        /// <summary>
        /// The fields of a query string or form body: name=value pairs separated by &amp;.
        /// </summary>
        private static Dictionary<string, string> ParseFields(string text)
        {
            var fields = new Dictionary<string, string>();
            foreach (var pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string name = Uri.UnescapeDataString(equals < 0 ? pair : pair.Substring(0, equals));
                fields[name] = equals < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(equals + 1).Replace('+', ' '));
            }

            return fields;
        }

        private static void Write(HttpListenerResponse response, byte[] body)
        {
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
