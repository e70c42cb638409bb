// Stand-in for the BUDDI web service that 004 BUDDILink calls (the real one is a remote
// server that can't be reached here). It answers GET <prefix>GetUrl?url=NAME&region=N with
// {"result":{"url":...}} from a table file of tab-separated lines: name, region, url.
// An unknown name or region gets 404. Run it as a program (BUDDIService.exe prefix table)
// or start it in-process with Start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace BUDDIService
{
    public class BUDDIService : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> urls = new Dictionary<string, string>();

        public static BUDDIService Start(string prefix, string tableFile)
        {
            var service = new BUDDIService();
            foreach (var line in File.ReadAllLines(tableFile))
            {
                var fields = line.Split('\t');
                if (fields.Length == 3)
                    service.urls[fields[0] + "|" + fields[1]] = fields[2];
            }
            service.listener.Prefixes.Add(prefix);
            service.listener.Start();
            new Thread(service.Serve) { IsBackground = true }.Start();
            return service;
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                string key = context.Request.QueryString["url"] + "|" + (context.Request.QueryString["region"] ?? "1");
                string url;
                if (context.Request.Url.AbsolutePath.EndsWith("/GetUrl") && urls.TryGetValue(key, out url))
                    Reply(context.Response, 200, new JObject(new JProperty("result", new JObject(new JProperty("url", url)))).ToString());
                else
                    Reply(context.Response, 404, "{\"error\":\"not found\"}");
            }
        }

        private static void Reply(HttpListenerResponse response, int status, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            response.StatusCode = status;
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static void Main(string[] args)
        {
            using (Start(args[0], args[1]))
            {
                Console.WriteLine("BUDDI stand-in listening on " + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
