/*
 * Static HTTP helpers for GET and POST requests, form-encoded and JSON bodies, query parameter
 * building and image download, with all state held in static members. The Create* methods return
 * the HttpWebResponse, also for an error status (4xx/5xx); Post and Get return the body text and
 * getNetImage the image. A request that gets no answer throws WebException. isFilterHttps refuses
 * https URLs: the method returns null without sending anything. An https URL that is not refused
 * accepts any server certificate (CheckValidationResult). Timeouts are in milliseconds.
 * CreateRequest and GetResponse are shared with HttpWebResponseUtility and IdcUpd.HttpReq.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;

namespace GarlaVan
{
    /// <summary>
    ///     HTTP操作
    /// </summary>
    public class YSHttpHelper
    {
        /// <summary>
        /// Assigned "GET" once by the static constructor; readonly, so nothing else can change it.
        /// </summary>
        private static readonly string DefaultMethod;

        /// <summary>
        /// Sends a GET and returns its response; null when isFilterHttps refuses an https URL.
        /// </summary>
        public static HttpWebResponse CreateGetHttpResponse(string url, int? timeout, string userAgent,
            CookieCollection cookies, string Referer = "", bool AllowAutoRedirect = true, WebProxy proxy = null,
            bool isFilterHttps = false)
        {
            HttpWebRequest request = CreateRequest(url, DefaultMethod, timeout, userAgent, cookies, null, Referer, proxy, isFilterHttps);
            if (request == null) return null;
            request.AllowAutoRedirect = AllowAutoRedirect;
            return GetResponse(request, null);
        }

        /// <summary>
        /// Posts the parameters form-encoded (CreateParameter) in requestEncoding, with the extra
        /// headers; null when isFilterHttps refuses an https URL.
        /// </summary>
        public static HttpWebResponse CreatePostHttpResponse(string url, IDictionary<string, string> parameters,
            int? timeout, string userAgent, Encoding requestEncoding, CookieCollection cookies, string Referer,
            Dictionary<string, string> headers = null, WebProxy proxy = null, bool isFilterHttps = false)
        {
            return CreatePost(url, CreateParameter(parameters), timeout, userAgent, requestEncoding, cookies, Referer, headers, proxy, isFilterHttps);
        }

        /// <summary>
        /// Same as CreatePostHttpResponse, but it takes a prebuilt param string ("k=v&amp;...")
        /// instead of a dictionary.
        /// </summary>
        public static HttpWebResponse CreatePost(string url, string param, int? timeout, string userAgent,
            Encoding requestEncoding, CookieCollection cookies, string Referer, Dictionary<string, string> headers = null,
            WebProxy proxy = null, bool isFilterHttps = false)
        {
            return SendBody(url, "application/x-www-form-urlencoded", param, timeout, userAgent, requestEncoding, cookies, Referer, headers, proxy, isFilterHttps);
        }

        /// <summary>
        /// Like CreatePost, with param sent as a JSON body (application/json).
        /// </summary>
        public static HttpWebResponse CreatePostJson(string url, string param, int? timeout, string userAgent,
            Encoding requestEncoding, CookieCollection cookies, string Referer, Dictionary<string, string> headers = null,
            WebProxy proxy = null, bool isFilterHttps = false)
        {
            return SendBody(url, "application/json", param, timeout, userAgent, requestEncoding, cookies, Referer, headers, proxy, isFilterHttps);
        }

        /// <summary>
        /// Builds "k1=v1&amp;k2=v2" with URL-encoded keys and values; "" for a null or empty dictionary.
        /// </summary>
        public static string CreateParameter(IDictionary<string, string> parameters)
        {
            StringBuilder buffer = new StringBuilder();
            if (parameters != null)
            {
                foreach (KeyValuePair<string, string> p in parameters)
                {
                    if (buffer.Length > 0) buffer.Append('&');
                    buffer.Append(System.Web.HttpUtility.UrlEncode(p.Key)).Append('=').Append(System.Web.HttpUtility.UrlEncode(p.Value));
                }
            }
            return buffer.ToString();
        }

        /// <summary>
        /// Accepts every server certificate; used for the https URLs that are not refused.
        /// </summary>
        private static bool CheckValidationResult(object sender, object certificate, object chain, SslPolicyErrors errors)
        {
            return true;
        }

        /// <summary>
        /// Posts the parameters and returns the body read in responseEncoding (UTF-8 when null);
        /// null when isFilterHttps refuses an https URL.
        /// </summary>
        public static string Post(string url, IDictionary<string, string> parameters, Encoding requestEncoding,
            Encoding responseEncoding, int? timeout = 300, string userAgent = "", CookieCollection cookies = null,
            string Referer = "", Dictionary<string, string> headers = null, WebProxy proxy = null,
            bool isFilterHttps = false)
        {
            return ReadText(CreatePostHttpResponse(url, parameters, timeout, userAgent, requestEncoding, cookies, Referer, headers, proxy, isFilterHttps), responseEncoding);
        }

        /// <summary>
        /// GETs url and returns the body read in responseEncoding (UTF-8 when null); allow says
        /// whether redirects are followed. Null when isFilterHttps refuses an https URL.
        /// </summary>
        public static string Get(string url, Encoding responseEncoding, int? timeout = 300, string userAgent = "",
            CookieCollection cookies = null, string Referer = "", bool allow = true, WebProxy proxy = null,
            bool isFilterHttps = false)
        {
            return ReadText(CreateGetHttpResponse(url, timeout, userAgent, cookies, Referer, allow, proxy, isFilterHttps), responseEncoding);
        }

        /// <summary>
        /// Downloads the image at url; the caller disposes it. Null when isFilterHttps refuses an
        /// https URL; a body that is not an image throws ArgumentException.
        /// </summary>
        public static Image getNetImage(string url, int? timeout = 300, CookieCollection cookies = null,
            bool isFilterHttps = false)
        {
            HttpWebResponse response = CreateGetHttpResponse(url, timeout, null, cookies, "", true, null, isFilterHttps);
            if (response == null) return null;
            // Image.FromStream needs its stream for the image's lifetime, so the bytes stay in memory.
            return Image.FromStream(new MemoryStream(ReadBytes(response)));
        }

        /// <summary>
        /// A request with the given settings; null when isFilterHttps is set and url is https.
        /// Cookies go into container (a new one when null), so cookies the answer sets are kept there.
        /// </summary>
        internal static HttpWebRequest CreateRequest(string url, string method, int? timeout, string userAgent,
            CookieCollection cookies, CookieContainer container, string referer, WebProxy proxy, bool isFilterHttps)
        {
            bool https = url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
            if (https && isFilterHttps) return null;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            if (https) request.ServerCertificateValidationCallback = CheckValidationResult;
            request.Method = method;
            if (timeout.HasValue) request.Timeout = timeout.Value;
            if (!string.IsNullOrEmpty(userAgent)) request.UserAgent = userAgent;
            if (!string.IsNullOrEmpty(referer)) request.Referer = referer;
            if (proxy != null) request.Proxy = proxy;
            request.CookieContainer = container ?? new CookieContainer();
            if (cookies != null) request.CookieContainer.Add(request.RequestUri, cookies);
            return request;
        }

        /// <summary>
        /// Writes body (when not null) and returns the response; an error status gives its
        /// response too, and no answer at all throws the WebException.
        /// </summary>
        internal static HttpWebResponse GetResponse(HttpWebRequest request, byte[] body)
        {
            try
            {
                if (body != null)
                {
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                }
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                if (ex.Response == null) throw;
                return (HttpWebResponse)ex.Response;
            }
        }

        /// <summary>
        /// The whole body of response, which is then closed.
        /// </summary>
        internal static byte[] ReadBytes(HttpWebResponse response)
        {
            using (response)
            using (Stream stream = response.GetResponseStream())
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private static string ReadText(HttpWebResponse response, Encoding encoding)
        {
            if (response == null) return null;
            return (encoding ?? Encoding.UTF8).GetString(ReadBytes(response));
        }

        private static HttpWebResponse SendBody(string url, string contentType, string param, int? timeout, string userAgent,
            Encoding requestEncoding, CookieCollection cookies, string Referer, Dictionary<string, string> headers,
            WebProxy proxy, bool isFilterHttps)
        {
            HttpWebRequest request = CreateRequest(url, "POST", timeout, userAgent, cookies, null, Referer, proxy, isFilterHttps);
            if (request == null) return null;
            request.ContentType = contentType + "; charset=" + (requestEncoding ?? Encoding.UTF8).WebName;
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> h in headers)
                {
                    request.Headers[h.Key] = h.Value;
                }
            }
            return GetResponse(request, (requestEncoding ?? Encoding.UTF8).GetBytes(param ?? ""));
        }

        /// <summary>
        /// Runs once before first use of the class and sets DefaultMethod.
        /// </summary>
        static YSHttpHelper()
        {
            DefaultMethod = "GET";
        }
    }
}
