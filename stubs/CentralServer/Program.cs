/*
 * Stands in for the program's central API server (the real one can't be had): one HTTP + WebSocket port
 * on 127.0.0.1. POST <path> with a JSON body goes to CentralApi; POST /converter answers the code converter
 * (no C#<->VB conversion here); GET /files/<appId>/<path> serves the --files folder; GET /getnewest2_7_18.do
 * and /update/<file> serve the --updates folder; /ws?token= is the WebSocket that kicks out an account's
 * earlier connection. Each request line is logged to stdout; each answer closes its connection.
 *   mono CentralServer.exe --port 10201 [--files DIR] [--updates DIR] [--user account:password:name]...
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;
using HttpListenerRequest = WebSocketSharp.Net.HttpListenerRequest;
using HttpListenerResponse = WebSocketSharp.Net.HttpListenerResponse;

namespace CentralServer
{
    /// <summary>
    /// Main reads its arguments as flag/value pairs, so a trailing flag with no value is ignored
    /// and an unknown flag prints the usage and returns 2; it then puts Serve on both POST and GET
    /// of one HttpServer and blocks forever. For a POST, an empty body becomes an empty JSON object
    /// and an unparsable one becomes null; /converter is answered before that null check, and other
    /// paths go to CentralApi.Handle with the token header, the sid cookie and the request's
    /// origin. Any exception becomes a 500 with code 999999. WsSession keeps one static map from
    /// account to its newest session ID. OnClose removes an entry only while it still names the
    /// closing session, so a kicked connection's close leaves its successor's entry in place.
    /// </summary>
    public class Program
    {
        private static readonly CentralApi Api = new CentralApi();
        private static string updatesDir;

        public static int Main(string[] args)
        {
            int port = 10201;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string v = args[i + 1];
                switch (args[i])
                {
                    case "--port": port = int.Parse(v); break;
                    case "--files": Api.FilesDir = Path.GetFullPath(v); break;
                    case "--updates": updatesDir = Path.GetFullPath(v); break;
                    case "--user":
                        string[] u = v.Split(new[] { ':' }, 3);
                        Api.AddUser(u[0], u.Length > 1 ? u[1] : "", u.Length > 2 ? u[2] : u[0]);
                        break;
                    default:
                        Console.Error.WriteLine("usage: CentralServer.exe --port N [--files DIR] [--updates DIR] [--user account:password:name]...");
                        return 2;
                }
            }
            HttpServer server = new HttpServer(IPAddress.Loopback, port);
            server.OnPost += (s, e) => Serve(e, true);
            server.OnGet += (s, e) => Serve(e, false);
            server.AddWebSocketService<WsSession>("/ws");
            server.Start();
            Console.WriteLine("central server stand-in listening on http://127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static void Serve(HttpRequestEventArgs e, bool post)
        {
            HttpListenerRequest req = e.Request;
            HttpListenerResponse res = e.Response;
            Console.WriteLine(req.HttpMethod + " " + req.RawUrl);
            try
            {
                string path = Uri.UnescapeDataString(req.Url.AbsolutePath).Trim();
                if (post)
                {
                    string text;
                    using (StreamReader r = new StreamReader(req.InputStream, Encoding.UTF8))
                    {
                        text = r.ReadToEnd();
                    }
                    JObject body = null;
                    try
                    {
                        body = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                    }
                    catch (JsonException) { }
                    if (path == "/converter")
                    {
                        Converter(res, body);
                        return;
                    }
                    if (body == null)
                    {
                        Send(res, 200, new JObject { { "code", "999999" }, { "message", "body is not a JSON object" }, { "rtn", new JObject() } });
                        return;
                    }
                    string setCookie;
                    JObject answer = Api.Handle(path, body, req.Headers["token"], Cookie(req.Headers["Cookie"], "sid"),
                        "http://" + req.Url.Authority, out setCookie);
                    if (setCookie != null)
                    {
                        res.Headers.Add("Set-Cookie", setCookie);
                    }
                    Send(res, 200, answer);
                }
                else if (path.StartsWith("/files/"))
                {
                    SendFile(res, Api.FilesDir, path.Substring(7));
                }
                else if (path.StartsWith("/update/"))
                {
                    SendFile(res, updatesDir, path.Substring(8));
                }
                else if (path == "/getnewest2_7_18.do")
                {
                    string name = req.QueryString["name"] ?? "";
                    string file = updatesDir == null || name != Path.GetFileName(name) ? null : Path.Combine(updatesDir, name + ".json");
                    Send(res, 200, file != null && File.Exists(file) ? File.ReadAllBytes(file) : Encoding.UTF8.GetBytes("{}"), "application/json; charset=utf-8");
                }
                else
                {
                    Send(res, 200, CentralApi.Unknown(path));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR " + ex);
                Send(res, 500, new JObject { { "code", "999999" }, { "message", ex.Message }, { "rtn", new JObject() } });
            }
        }

        //代码转换：这里不做 C#<->VB 转换，按请求回答
        private static void Converter(HttpListenerResponse res, JObject body)
        {
            if (body == null || body["code"] == null)
            {
                Send(res, 400, new JObject { { "Message", "The request is invalid: the body needs a JSON object with \"code\"." } });
                return;
            }
            string conv = body["requestedConversion"] == null ? "" : body["requestedConversion"].ToString();
            Send(res, 200, new JObject { { "conversionOk", false }, { "convertedCode", null },
                { "errorMessage", "C#<->VB conversion (" + conv + ") is not available in the stand-in central server（代码转换不可用）." } });
        }

        private static string Cookie(string header, string name)
        {
            foreach (string part in (header ?? "").Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0 && part.Substring(0, eq).Trim() == name) return part.Substring(eq + 1).Trim();
            }
            return null;
        }

        //只发送 root 之下的文件，其它为 404
        private static void SendFile(HttpListenerResponse res, string root, string rel)
        {
            string file = root == null ? null : Path.GetFullPath(Path.Combine(root, rel));
            if (file == null || !file.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(file))
            {
                Send(res, 404, Encoding.UTF8.GetBytes("404 Not Found"), "text/plain; charset=utf-8");
                return;
            }
            Send(res, 200, File.ReadAllBytes(file), "application/octet-stream");
        }

        private static void Send(HttpListenerResponse res, int status, JObject json)
        {
            Send(res, status, Encoding.UTF8.GetBytes(json.ToString(Formatting.None)), "application/json; charset=utf-8");
        }

        private static void Send(HttpListenerResponse res, int status, byte[] bytes, string contentType)
        {
            res.StatusCode = status;
            res.ContentType = contentType;
            res.KeepAlive = false;
            res.ContentLength64 = bytes.Length;
            res.OutputStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// /ws?token=&lt;access_token&gt;: a connection of a logged-in account; when the account opens another,
        /// the earlier one gets the user.kickout message and is closed.
        /// </summary>
        public class WsSession : WebSocketBehavior
        {
            private static readonly Dictionary<string, string> Open = new Dictionary<string, string>();
            private string account;

            protected override void OnOpen()
            {
                account = Api.AccountOfToken(Context.QueryString["token"]);
                Console.WriteLine("WS open " + ID + " account=" + account);
                if (account == null)
                {
                    Sessions.CloseSession(ID, CloseStatusCode.PolicyViolation, "not logged in");
                    return;
                }
                string earlier;
                lock (Open)
                {
                    Open.TryGetValue(account, out earlier);
                    Open[account] = ID;
                }
                IWebSocketSession old;
                if (earlier != null && Sessions.TryGetSession(earlier, out old))
                {
                    Sessions.SendTo("{\"url\":\"user.kickout\",\"flag\":\"1\",\"body\":null,\"head\":null}", earlier);
                    Sessions.CloseSession(earlier);
                }
            }

            protected override void OnClose(CloseEventArgs e)
            {
                lock (Open)
                {
                    string id;
                    if (account != null && Open.TryGetValue(account, out id) && id == ID) Open.Remove(account);
                }
            }
        }
    }
}
