/*
 * Stand-in for the third-party CsharpHttpHelper library (HttpHelper.GetHtml(HttpItem) -> HttpResult),
 * which no package registry serves. It sends one request through the framework's HttpWebRequest
 * and keeps only the members the callers use. Redirects are not followed, so a 3xx answer comes
 * back with its target in RedirectUrl. Non-2xx answers still give a HttpResult with their status,
 * headers and body. A request that gets no answer at all, or whose URL is not one it can send to,
 * gives StatusCode 0 with the error in Html.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace CsharpHttpHelper
{
    public class HttpHelper
    {
        /// <summary>
        /// Sends item and returns the answer. Method defaults to GET. Postdata is sent for methods
        /// other than GET and HEAD, encoded with item.Encoding (UTF-8 when unset). Html is the body
        /// decoded with item.Encoding, else the charset of the answer's Content-Type, else UTF-8.
        /// </summary>
        public HttpResult GetHtml(HttpItem item)
        {
            HttpResult result = new HttpResult();
            HttpWebRequest request;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(item.URL);
            }
            catch (Exception ex)
            {
                result.Html = ex.Message;
                return result;
            }
            request.Method = string.IsNullOrEmpty(item.Method) ? "GET" : item.Method.ToUpperInvariant();
            request.AllowAutoRedirect = false;
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            if (item.Header != null)
            {
                foreach (string key in item.Header.AllKeys)
                {
                    // Headers the framework keeps as properties can't be set in Headers.
                    if (key.Equals("Accept", StringComparison.OrdinalIgnoreCase)) request.Accept = item.Header[key];
                    else if (key.Equals("User-Agent", StringComparison.OrdinalIgnoreCase)) request.UserAgent = item.Header[key];
                    else if (key.Equals("Host", StringComparison.OrdinalIgnoreCase)) request.Host = item.Header[key];
                    else request.Headers[key] = item.Header[key];
                }
            }
            if (!string.IsNullOrEmpty(item.Cookie)) request.Headers[HttpRequestHeader.Cookie] = item.Cookie;
            if (!string.IsNullOrEmpty(item.Referer)) request.Referer = item.Referer;
            if (!string.IsNullOrEmpty(item.ContentType)) request.ContentType = item.ContentType;
            Encoding encoding = item.Encoding ?? Encoding.UTF8;

            HttpWebResponse response;
            try
            {
                if (item.Postdata != null && request.Method != "GET" && request.Method != "HEAD")
                {
                    byte[] body = item.PostDataType == Enum.PostDataType.FilePath
                        ? FileBody(item.Postdata, item.ContentType, encoding) : encoding.GetBytes(item.Postdata);
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                response = ex.Response as HttpWebResponse;
                if (response == null)
                {
                    result.StatusDescription = ex.Status.ToString();
                    result.Html = ex.Message;
                    return result;
                }
            }

            using (response)
            {
                result.StatusCode = response.StatusCode;
                result.StatusDescription = response.StatusDescription;
                result.Header = response.Headers;
                string location = response.Headers[HttpResponseHeader.Location];
                if (!string.IsNullOrEmpty(location))
                {
                    result.RedirectUrl = new Uri(response.ResponseUri, location).ToString();
                }
                using (Stream stream = response.GetResponseStream())
                using (MemoryStream ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    result.ResultByte = ms.ToArray();
                }
                result.Html = (item.Encoding ?? CharsetOf(response.ContentType)).GetString(result.ResultByte);
            }
            return result;
        }

        /// <summary>
        /// The charset named in a Content-Type; UTF-8 when none is named or it is unknown.
        /// </summary>
        private static Encoding CharsetOf(string contentType)
        {
            int at = contentType == null ? -1 : contentType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
            if (at < 0) return Encoding.UTF8;
            try
            {
                return Encoding.GetEncoding(contentType.Substring(at + "charset=".Length).Split(';')[0].Trim('"', ' '));
            }
            catch (ArgumentException)
            {
                return Encoding.UTF8;
            }
        }

        /// <summary>
        /// Body for PostDataType.FilePath. In a multipart body (boundary in contentType), a part
        /// whose value names an existing file is sent with that file's bytes and its file name;
        /// otherwise postdata itself is the path of the file to send.
        /// </summary>
        private static byte[] FileBody(string postdata, string contentType, Encoding encoding)
        {
            int at = contentType == null ? -1 : contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (at < 0)
            {
                return File.ReadAllBytes(postdata);
            }
            string boundary = contentType.Substring(at + "boundary=".Length).Trim('"', ' ');
            using (MemoryStream ms = new MemoryStream())
            {
                string[] parts = postdata.Split(new[] { boundary }, StringSplitOptions.None);
                for (int i = 0; i < parts.Length; i++)
                {
                    string part = (i > 0 ? boundary : "") + parts[i];
                    int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    string value = split < 0 ? "" : part.Substring(split + 4);
                    // A standard part ends with "\r\n--" before the next boundary.
                    string path = value.TrimEnd('-', '\r', '\n');
                    if (split < 0 || path.Length == 0 || !File.Exists(path))
                    {
                        byte[] plain = encoding.GetBytes(part);
                        ms.Write(plain, 0, plain.Length);
                        continue;
                    }
                    byte[] head = encoding.GetBytes(part.Substring(0, split) + "; filename=\"" + Path.GetFileName(path)
                        + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                    byte[] file = File.ReadAllBytes(path);
                    byte[] tail = encoding.GetBytes(value.Substring(path.Length));
                    ms.Write(head, 0, head.Length);
                    ms.Write(file, 0, file.Length);
                    ms.Write(tail, 0, tail.Length);
                }
                return ms.ToArray();
            }
        }
    }

    /// <summary>
    /// One request: URL, method, body and its type, cookies, headers and referer.
    /// </summary>
    public class HttpItem
    {
        public string URL { get; set; }
        public string Method { get; set; } = "GET";
        public Encoding Encoding { get; set; }
        public string ContentType { get; set; }
        public string Postdata { get; set; }
        public Enum.PostDataType PostDataType { get; set; } = Enum.PostDataType.String;
        /// <summary>The Cookie header as "k=v; k2=v2".</summary>
        public string Cookie { get; set; }
        public WebHeaderCollection Header { get; set; }
        public string Referer { get; set; }
    }

    /// <summary>
    /// One answer: status, headers, body bytes and text, and the Location target of a redirect.
    /// </summary>
    public class HttpResult
    {
        public HttpStatusCode StatusCode { get; set; }
        public string StatusDescription { get; set; }
        public string Html { get; set; }
        public string RedirectUrl { get; set; }
        public byte[] ResultByte { get; set; }
        public WebHeaderCollection Header { get; set; }
    }
}

namespace CsharpHttpHelper.Enum
{
    /// <summary>
    /// What HttpItem.Postdata holds: the body text, or a file (see HttpHelper.FileBody).
    /// </summary>
    public enum PostDataType
    {
        String,
        FilePath
    }
}
