/*
 * A small HTTP/1.1 server on a TcpListener. Each connection is read on a pool thread: the request
 * line, the headers and a Content-Length body become an HttpRequest, and the subclass's OnGet,
 * OnPost or OnDefault (any other method) answers through an HttpResponse. Every answer closes the
 * connection.
 */
using DevHelper;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace YxHttpServer
{
    /// <summary>
    /// Subclasses answer by filling the given HttpResponse and calling its Send before returning,
    /// because Process disposes the connection as soon as the handler returns; a handler that never
    /// calls Send leaves the client with no answer.
    /// </summary>
    public abstract class HttpServer
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger("LogFileAppender");

        private readonly IPAddress address;
        private readonly int port;
        private TcpListener listener;

        /// <summary>
        /// 网站根目录
        /// </summary>
        protected string ServerRoot { get; private set; }

        public HttpServer(string ipAddress, int port, string root)
        {
            // IPAddress.Parse throws FormatException for text that is not an address, so a bad
            // address fails here rather than in Start.
            this.address = IPAddress.Parse(ipAddress);
            this.port = port;
            this.ServerRoot = root;
        }

        public abstract void OnGet(HttpRequest request, HttpResponse response);

        public abstract void OnPost(HttpRequest request, HttpResponse response);

        public abstract void OnDefault(HttpRequest request, HttpResponse response);

        public void Start()
        {
            listener = new TcpListener(address, port);
            // Throws SocketException when the port is in use, before any thread starts; the accept
            // thread is a background thread, so it does not keep the process alive.
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            if (listener != null)
            {
                // Stopping the listener makes the AcceptTcpClient blocked in Listen throw, and the
                // null then ends its loop.
                listener.Stop();
                listener = null;
            }
        }

        private void Listen()
        {
            // The thread keeps the listener it started with and runs only while the field still
            // holds it, so Stop (null) or a later Start (a new listener) ends the loop.
            TcpListener l = listener;
            while (l == listener)
            {
                try
                {
                    // client is declared inside the loop, so each queued closure gets its own
                    // connection.
                    TcpClient client = l.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(a => Process(client));
                }
                catch (Exception ex)
                {
                    // The accept failure caused by Stop is the normal way out and goes unlogged;
                    // other failures are logged and accepting goes on.
                    if (l == listener) Logger.Error("accept failed", ex);
                }
            }
        }

        private void Process(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    HttpRequest request = ReadRequest(stream);
                    // Null when the connection closed or sent an empty first line; nothing is
                    // answered then.
                    if (request == null) return;
                    request.UserAddress = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
                    request.Logger = Logger;
                    HttpResponse response = new HttpResponse(stream);
                    // ReadRequest upper-cases the method, so "get" reaches OnGet; HEAD, PUT and
                    // the rest go to OnDefault.
                    if (request.Method == "GET") OnGet(request, response);
                    else if (request.Method == "POST") OnPost(request, response);
                    else OnDefault(request, response);
                }
                catch (Exception ex)
                {
                    Logger.Error("request failed: " + ex.Message, ex);
                }
            }
        }

        private static HttpRequest ReadRequest(Stream stream)
        {
            string line = ReadLine(stream);
            if (string.IsNullOrEmpty(line)) return null;
            // "GET /a%20b?x=%20 HTTP/1.1" splits into three parts; a line holding only the method
            // gets the URL "/".
            string[] parts = line.Split(' ');
            HttpRequest request = new HttpRequest();
            request.Method = parts[0].ToUpperInvariant();
            string url = parts.Length > 1 ? parts[1] : "/";
            // The path is percent-decoded (browsers send "%20" and UTF-8 bytes for spaces and
            // non-ASCII names); the query stays as sent.
            int query = url.IndexOf('?');
            // Example: "/a%20b?x=%20" becomes "/a b?x=%20"; the query keeps its escapes.
            request.URL = query < 0 ? Uri.UnescapeDataString(url) : Uri.UnescapeDataString(url.Substring(0, query)) + url.Substring(query);
            while (!string.IsNullOrEmpty(line = ReadLine(stream)))
            {
                int i = line.IndexOf(':');
                // Lines without a colon, or starting with one, are skipped; a repeated header
                // keeps its last value, and names match case-insensitively through HttpRequest's
                // comparer.
                if (i > 0) request.Headers[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
            }
            request.UserHost = request.Headers["Host"] ?? "";
            int length;
            // A missing, unparsable, zero or negative Content-Length leaves Body null.
            if (int.TryParse(request.Headers["Content-Length"], out length) && length > 0)
            {
                byte[] body = new byte[length];
                int read = 0, n;
                while (read < length && (n = stream.Read(body, read, length - read)) > 0) read += n;
                request.Body = Encoding.UTF8.GetString(body, 0, read);
            }
            return request;
        }

        private static string ReadLine(Stream stream)
        {
            MemoryStream line = new MemoryStream();
            int b;
            // Reading byte by byte takes nothing past the line, so the body stays in the stream
            // for the Content-Length read; every '\r' is dropped, not only one before '\n'.
            while ((b = stream.ReadByte()) != -1 && b != '\n')
            {
                if (b != '\r') line.WriteByte((byte)b);
            }
            // Null only when the stream ended before any byte; a last line without '\n' is still
            // returned, and a blank line gives "", which ends the header loop.
            if (b == -1 && line.Length == 0) return null;
            return Encoding.UTF8.GetString(line.ToArray());
        }
    }

    /// <summary>
    /// 自定义Servlet的基类
    /// </summary>
    public class HttpServlet
    {
    }

    public class ResponseHander
    {
        /// <summary>
        /// 返回文件内容及其类型，文件不存在时返回404页面
        /// </summary>
        public static HttpResponse FromFile(HttpResponse response, string path, string page404Html)
        {
            // Sets status, content and type but does not send; the caller still calls Send.
            if (File.Exists(path))
            {
                response.StatusCode = "200";
                response.SetContent(File.ReadAllBytes(path));
                response.ContentType = Common.MimeTypes.Of(path);
            }
            else
            {
                response.StatusCode = "404";
                // Send supplies "OK" only for status 200, so the 404 needs its own description.
                response.StatusDescription = "Not Found";
                response.SetContent(page404Html ?? "", Encoding.UTF8);
                response.ContentType = "text/html; charset=UTF-8";
            }
            return response;
        }
    }
}

namespace YxHttpServer.Common
{
    public class MimeTypes
    {
        public static string Of(string path)
        {
            // GetExtension gives null for a null path, so path must not be null; "Index.HTML"
            // gives ".html" and text/html, and a name without extension falls to
            // application/octet-stream.
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".html": case ".htm": return "text/html; charset=UTF-8";
                case ".js": return "application/javascript; charset=UTF-8";
                case ".css": return "text/css; charset=UTF-8";
                case ".json": return "application/json; charset=UTF-8";
                case ".txt": return "text/plain; charset=UTF-8";
                case ".xml": return "text/xml; charset=UTF-8";
                case ".png": return "image/png";
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".ico": return "image/x-icon";
                case ".svg": return "image/svg+xml";
                case ".woff": return "font/woff";
                case ".woff2": return "font/woff2";
                default: return "application/octet-stream";
            }
        }
    }
}
