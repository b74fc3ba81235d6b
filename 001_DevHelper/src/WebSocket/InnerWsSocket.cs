/*
 * The program's connection to the central server's WebSocket, opened after each login:
 * ws://<host:port of DataCache.SER_URL>/ws?token=<DataCache.token.access_token> (wss for an https
 * SER_URL). Every message the server sends (e.g. {"url":"user.kickout",...} when the account logs in
 * elsewhere) is pushed to the pages as PushToClient("ServerMessage", message). Opening again closes the
 * previous connection first, so a second login of this program does not kick its own pages out.
 */
using DevHelper.Services;
using System;

namespace DevHelper.WebSocket
{
    public class InnerWsSocket
    {
        private static readonly object locker = new object();
        private static WebSocketSharp.WebSocket current;

        public void open()
        {
            Uri ser = new Uri(DataCache.SER_URL);
            string url = (ser.Scheme == "https" ? "wss://" : "ws://") + ser.Authority + "/ws?token="
                + Uri.EscapeDataString(DataCache.token.access_token ?? "");
            lock (locker)
            {
                if (current != null)
                {
                    current.Close();
                }
                current = new WebSocketSharp.WebSocket(url);
                current.OnMessage += (s, e) => WebSocketServer.Instance.PushToClient("ServerMessage", e.Data);
                current.ConnectAsync();
            }
        }
    }
}
