// STAND-IN for the company's sales REST API, which can't be had here: only what the service calls.
//   POST {url}login with the UserName and Password it was started with: 200 with a new random Token,
//   else 401.
//   POST {url}salemovement with "Authorization: Bearer <a token it issued>": keeps the sale, gives it
//   an Id, prints it as one line and answers 201 with it; else 401.
// Run: mono SoldaRio.SalesApi.exe URL USER PASSWORD (Ctrl-C stops it).
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace SoldaRio.SalesApi
{
    public class SalesApi : IDisposable
    {
        public readonly List<JObject> Sales = new List<JObject>();
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _url, _user, _password;

        public SalesApi(string url, string user, string password)
        {
            _url = url;
            _user = user;
            _password = password;
            _listener.Prefixes.Add(url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            new SalesApi(args[0], args[1], args[2]);
            Console.WriteLine($"Sales API stand-in listening on {args[0]}");
            Thread.Sleep(Timeout.Infinite);
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                using (var response = context.Response)
                {
                    var body = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                    var path = context.Request.Url.AbsoluteUri.Substring(_url.Length);
                    var auth = context.Request.Headers["Authorization"] ?? "";
                    JObject answer = null;
                    lock (Sales)
                    {
                        if (path == "login" && (string)body["UserName"] == _user && (string)body["Password"] == _password)
                        {
                            answer = new JObject { ["Token"] = Guid.NewGuid().ToString("N") };
                            _tokens.Add((string)answer["Token"]);
                            response.StatusCode = 200;
                        }
                        else if (path == "salemovement" && auth.StartsWith("Bearer ") && _tokens.Contains(auth.Substring(7)))
                        {
                            answer = body;
                            Sales.Add(body);
                            body["Id"] = Sales.Count;
                            response.StatusCode = 201;
                            Console.WriteLine($"Sale {body["Id"]}: company {context.Request.Headers["CurrentCompanyId"]}, " +
                                $"{body["MovementDate"]:yyyy-MM-dd HH:mm:ss}, nozzle {body["NozzleCodeAutomation"]}, " +
                                $"quantity {body["Quantity"]}, total {body["TotalValue"]}");
                        }
                        else
                        {
                            response.StatusCode = 401;
                        }
                    }

                    var bytes = Encoding.UTF8.GetBytes(answer?.ToString() ?? "");
                    response.ContentType = "application/json";
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
