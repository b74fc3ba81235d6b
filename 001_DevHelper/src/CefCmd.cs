/*
 * One browser page connected to the local WebSocket server. Page-command handlers (JsEvent) and
 * FunctionUpdateThread answer the page that sent the command through Send.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace DevHelper
{
    public class CefCmd
    {
        private readonly WebSocketSharp.Server.WebSocketSessionManager sessions;
        private readonly string id;

        internal CefCmd(WebSocketSharp.Server.WebSocketSessionManager sessions, string id)
        {
            this.sessions = sessions;
            this.id = id;
        }

        /// <summary>
        /// Sends this page {"url":url,"flag":flag,"body":body,"head":head}, the same keys as the
        /// ServerMessage MainForm.ExitBrowser pushes. A page that has gone gets nothing.
        /// </summary>
        public void Send(string url, string flag, object body = null, JObject head = null)
        {
            JObject json = new JObject();
            json.Add("url", url);
            json.Add("flag", flag);
            json.Add("body", body == null ? null : JToken.FromObject(body));
            json.Add("head", head);
            try
            {
                sessions.SendTo(json.ToString(Formatting.None), id);
            }
            catch (InvalidOperationException)
            {
                // The page closed before its answer was ready.
            }
        }
    }
}
