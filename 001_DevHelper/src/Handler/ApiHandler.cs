/*
 * Handles commands from a CefCmd client: each JsEvent method takes the client and a string
 * payload. Most methods queue their work onto the main form's UI thread with BeginInvoke, because
 * clipboard and window changes must run on that thread. Replies go back through client.Send on a
 * named channel.
 */
using System;
using System.Diagnostics;
using GarlaVan;
using DevHelper.Utils;
using DevHelper;
using System.Windows.Forms;

namespace DevHelper.Handler
{
    public class SystemHandler : JsEvent
    {
        public void copy(CefCmd client, string data)
        {
            // BeginInvoke returns at once, so copy itself returns before the clipboard is set; the
            // outcome arrives later as a sys.clipboard message.
            Program.Form.BeginInvoke(new MethodInvoker(() =>
            {
                try
                {
                    // The payload arrives URL-encoded; for example a%20b becomes "a b" before it
                    // is placed on the clipboard.
                    data = System.Web.HttpUtility.UrlDecode(data);
                    Clipboard.SetDataObject(data);
                    client.Send("sys.clipboard", "复制成功");
                }
                catch (Exception e)
                {
                    // Any failure, including a decode or clipboard error, is reported on the same
                    // channel with the exception text appended.
                    client.Send("sys.clipboard", "复制失败：" + e.Message);
                }
            }));
        }

        public void move(CefCmd client, string data)
        {
            Program.Form.BeginInvoke(new MethodInvoker(() =>
            {

            }));
        }

        public void close(CefCmd client, string data)
        {
            // Kill ends the process at once, so form closing handlers and any work still queued by
            // BeginInvoke never run.
            Process.GetCurrentProcess().Kill();
        }

        public void min(CefCmd client, string data)
        {
            Program.Form.BeginInvoke(new MethodInvoker(() =>
            {
                Program.Form.WindowState = FormWindowState.Minimized;
            }));
        }

        public void flush(CefCmd client, string data)
        {
            Program.Form.BeginInvoke(new MethodInvoker(() =>
            {
                Program.Form.Reflush();
            }));
        }

        public void wallpager(CefCmd client, string data)
        {
            Program.Form.BeginInvoke(new MethodInvoker(() =>
            {
                Program.Form.SetWallpager(data);
            }));
        }
    }

    public class PcHandler : JsEvent
    {
        /// <summary>
        /// 使用应用打开文件
        /// </summary>
        /// <param name="data"></param>
        public void open(CefCmd client, string data)
        {
            Program.Form.BeginInvoke(new MethodInvoker(() =>
            {
                // An empty payload is skipped; otherwise Process.Start passes the path to the
                // shell, which opens it with its associated application.
                if (data != "")
                {
                    Process.Start(data);
                }
            }));
        }

        public void chat(CefCmd client, string data)
        {
            Program.Form.BeginInvoke(new MethodInvoker(() =>
            {
                client.Send("ws.chat", "我收到了你的消息：" + data + "，哦了。");
            }));
        }
    }
}
