/*
 * Names two things, as its callers do. On the local server it is the answer being built for one
 * request: status, headers, content type and body, written to the connection by Send. As the
 * result of DevHelper.http.HttpHelper.Post it carries the central server's Response.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DevHelper
{
    public class HttpResponse
    {
        private readonly Stream stream;
        private byte[] content = new byte[0];

        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        public string StatusCode { get; set; }

        public string StatusDescription { get; set; }

        public string ContentType { get; set; }

        public string ContentEncoding { get; set; }

        /// <summary>
        /// The central server's answer, when this is the result of HttpHelper.Post.
        /// </summary>
        public http.Response response { get; set; }

        public HttpResponse(Stream stream)
        {
            this.stream = stream;
            StatusCode = "200";
        }

        public HttpResponse(http.Response response)
        {
            this.response = response;
        }

        public HttpResponse SetContent(string text, Encoding encoding = null)
        {
            content = (encoding ?? Encoding.UTF8).GetBytes(text ?? "");
            return this;
        }

        public HttpResponse SetContent(byte[] data)
        {
            content = data;
            return this;
        }

        public void SetHeader(string name, string value)
        {
            Headers[name] = value;
        }

        public void Send()
        {
            StringBuilder head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(StatusCode).Append(' ').Append(StatusDescription ?? (StatusCode == "200" ? "OK" : "")).Append("\r\n");
            if (ContentType != null) head.Append("Content-Type: ").Append(ContentType).Append("\r\n");
            foreach (KeyValuePair<string, string> h in Headers)
            {
                head.Append(h.Key).Append(": ").Append(h.Value).Append("\r\n");
            }
            head.Append("Content-Length: ").Append(content.Length).Append("\r\nConnection: close\r\n\r\n");
            byte[] bytes = Encoding.UTF8.GetBytes(head.ToString());
            stream.Write(bytes, 0, bytes.Length);
            stream.Write(content, 0, content.Length);
            stream.Flush();
        }
    }
}
