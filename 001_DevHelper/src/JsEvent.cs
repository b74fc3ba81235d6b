/*
 * Base of the page-command handlers. A page command "name.method" runs the public
 * method(CefCmd client, string data) of the handler registered under name:
 *   sys    -> Handler.SystemHandler   (copy, close, min, flush, move, wallpager)
 *   pc     -> Handler.PcHandler       (open, chat)
 *   netool -> Handler.NetoolHandler   (httplist, httpsave, httpget, httpdel, httpreq)
 *   app    -> Handler.AppHandler      (open)
 */
using System.Collections.Generic;
using System.Reflection;

namespace DevHelper
{
    public class JsEvent
    {
        private static readonly Dictionary<string, JsEvent> Handlers = new Dictionary<string, JsEvent>
        {
            { "sys", new Handler.SystemHandler() },
            { "pc", new Handler.PcHandler() },
            { "netool", new Handler.NetoolHandler() },
            { "app", new Handler.AppHandler() }
        };

        /// <summary>
        /// Runs command ("name.method") for client with data; an unknown name or method does nothing.
        /// </summary>
        public static void Call(CefCmd client, string command, string data)
        {
            int dot = command.IndexOf('.');
            JsEvent handler;
            if (dot < 0 || !Handlers.TryGetValue(command.Substring(0, dot), out handler))
            {
                return;
            }
            MethodInfo method = handler.GetType().GetMethod(command.Substring(dot + 1),
                BindingFlags.Public | BindingFlags.Instance, null, new[] { typeof(CefCmd), typeof(string) }, null);
            if (method != null)
            {
                method.Invoke(handler, new object[] { client, data });
            }
        }
    }
}
