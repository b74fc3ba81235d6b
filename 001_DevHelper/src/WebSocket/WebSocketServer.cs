/*
 * The local WebSocket server the browser pages connect to (ws://127.0.0.1:Constants.WsPort/).
 * Every frame is a JSON text:
 *   page -> program  {"cmd":"netool.httpsave","data":"..."}   runs a page command (JsEvent.Call);
 *                    the handler answers that page through CefCmd.Send: {"url":..,"flag":..,"body":..,"head":..}
 *   program -> pages {"event":"ServerMessage","data":{...}}    PushToClient(name, json), to every page
 *   program -> pages {"call":"test.open","arg":"111","id":"1"} CallJsMethod; a page answers
 *   page -> program  {"id":"1","result":"..."}                 and the result goes to the call's callback
 * The class is in namespace DevHelper (MainForm and EmailBatchThread do not import DevHelper.WebSocket),
 * so the WebSocketSharp types are written with their full names.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DevHelper
{
    public class WebSocketServer
    {
        public static readonly WebSocketServer Instance = new WebSocketServer();

        private readonly object locker = new object();
        private WebSocketSharp.Server.WebSocketServer server;
        /// <summary>
        /// CallJsMethod's callbacks waiting for a page's answer, by call id; the first answer takes it.
        /// </summary>
        private readonly Dictionary<string, JsCallResultDelegate> calls = new Dictionary<string, JsCallResultDelegate>();
        private long callId = 0;

        /// <summary>
        /// Listens on 127.0.0.1:Constants.WsPort; a second call while it runs does nothing.
        /// </summary>
        public void Start()
        {
            lock (locker)
            {
                if (server != null)
                {
                    return;
                }
                WebSocketSharp.Server.WebSocketServer s = new WebSocketSharp.Server.WebSocketServer(IPAddress.Loopback, Constants.WsPort);
                s.AddWebSocketService<PageSession>("/");
                s.Start();
                server = s;
            }
        }

        public void Stop()
        {
            lock (locker)
            {
                if (server != null)
                {
                    server.Stop();
                    server = null;
                }
            }
        }

        /// <summary>
        /// Sends {"event":name,"data":json} to every connected page (json is embedded as JSON when it is JSON,
        /// else as a string). Nothing is sent while the server is stopped.
        /// </summary>
        public void PushToClient(string name, string json)
        {
            WebSocketSharp.Server.WebSocketServer s = server;
            if (s == null)
            {
                return;
            }
            JToken data;
            try
            {
                data = JToken.Parse(json);
            }
            catch (JsonException)
            {
                data = json;
            }
            JObject msg = new JObject();
            msg.Add("event", name);
            msg.Add("data", data);
            s.WebSocketServices["/"].Sessions.Broadcast(msg.ToString(Formatting.None));
        }

        /// <summary>
        /// Asks the connected pages to run method(arg); the first page's answer is passed to cb on the
        /// socket's thread. With no page connected nothing is sent and cb is never called.
        /// </summary>
        public void CallJsMethod(string method, string arg, JsCallResultDelegate cb)
        {
            WebSocketSharp.Server.WebSocketServer s = server;
            if (s == null || s.WebSocketServices["/"].Sessions.Count == 0)
            {
                return;
            }
            string id = Interlocked.Increment(ref callId).ToString();
            lock (calls)
            {
                calls[id] = cb;
            }
            JObject msg = new JObject();
            msg.Add("call", method);
            msg.Add("arg", arg);
            msg.Add("id", id);
            s.WebSocketServices["/"].Sessions.Broadcast(msg.ToString(Formatting.None));
        }

        private void Answer(string id, string result)
        {
            JsCallResultDelegate cb;
            lock (calls)
            {
                if (!calls.TryGetValue(id, out cb))
                {
                    return;
                }
                calls.Remove(id);
            }
            cb(result);
        }

        /// <summary>
        /// One connected page: a frame with "cmd" runs that page command, a frame with "id" answers a CallJsMethod.
        /// </summary>
        private class PageSession : WebSocketSharp.Server.WebSocketBehavior
        {
            private CefCmd client;

            protected override void OnOpen()
            {
                client = new CefCmd(Sessions, ID);
            }

            protected override void OnMessage(WebSocketSharp.MessageEventArgs e)
            {
                JObject msg = JObject.Parse(e.Data);
                if (msg["cmd"] != null)
                {
                    JsEvent.Call(client, (string)msg["cmd"], Text(msg["data"]));
                }
                else if (msg["id"] != null)
                {
                    Instance.Answer((string)msg["id"], Text(msg["result"]));
                }
            }

            /// <summary>
            /// A string value as it is, other JSON as its text, a missing value as "".
            /// </summary>
            private static string Text(JToken t)
            {
                if (t == null || t.Type == JTokenType.Null)
                {
                    return "";
                }
                return t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None);
            }
        }
    }
}
