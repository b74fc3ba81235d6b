/*
 * Static HTTP helpers for GET and POST requests, form-encoded and JSON bodies, query parameter
 * building and image download, with all state held in static members. Every request method returns
 * null for any input, so callers must handle a null response, string or image. The isFilterHttps
 * check comes first in each request method and also returns null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Drawing;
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
        /// Both branches return null, so callers get no HttpWebResponse for any URL, timeout,
        /// cookies or proxy.
        /// </summary>
        public static HttpWebResponse CreateGetHttpResponse(string url, int? timeout, string userAgent,
            CookieCollection cookies, string Referer = "", bool AllowAutoRedirect = true, WebProxy proxy = null,
            bool isFilterHttps = false)
        {
            // When isFilterHttps is true, this returns before any other argument is looked at; the
            // result is null either way.
            if (isFilterHttps) return null;
            return null;
        }

        /// <summary>
        /// Returns null whatever parameters, encoding or headers are passed, including a null or
        /// empty dictionary.
        /// </summary>
        public static HttpWebResponse CreatePostHttpResponse(string url, IDictionary<string, string> parameters,
            int? timeout, string userAgent, Encoding requestEncoding, CookieCollection cookies, string Referer,
            Dictionary<string, string> headers = null, WebProxy proxy = null, bool isFilterHttps = false)
        {
            if (isFilterHttps) return null;
            return null;
        }

        /// <summary>
        /// Same contract as CreatePostHttpResponse, but it takes a prebuilt param string instead of
        /// a dictionary; the result is always null.
        /// </summary>
        public static HttpWebResponse CreatePost(string url, string param, int? timeout, string userAgent,
            Encoding requestEncoding, CookieCollection cookies, string Referer, Dictionary<string, string> headers = null,
            WebProxy proxy = null, bool isFilterHttps = false)
        {
            if (isFilterHttps) return null;
            return null;
        }

        /// <summary>
        /// Takes the body as a string like CreatePost and likewise always returns null.
        /// </summary>
        public static HttpWebResponse CreatePostJson(string url, string param, int? timeout, string userAgent,
            Encoding requestEncoding, CookieCollection cookies, string Referer, Dictionary<string, string> headers = null,
            WebProxy proxy = null, bool isFilterHttps = false)
        {
            if (isFilterHttps) return null;
            return null;
        }

        /// <summary>
        /// Returns null for any dictionary, whether empty, null or filled.
        /// </summary>
        public static string CreateParameter(IDictionary<string, string> parameters)
        {
            return null;
        }

        private static bool CheckValidationResult(object sender, object certificate, object chain, SslPolicyErrors errors)
        {
            return true;
        }

        /// <summary>
        /// Defaults to a 300 timeout and empty user agent and referer; the returned string is
        /// always null, so callers should check for null before parsing.
        /// </summary>
        public static string Post(string url, IDictionary<string, string> parameters, Encoding requestEncoding,
            Encoding responseEncoding, int? timeout = 300, string userAgent = "", CookieCollection cookies = null,
            string Referer = "", Dictionary<string, string> headers = null, WebProxy proxy = null,
            bool isFilterHttps = false)
        {
            if (isFilterHttps) return null;
            return null;
        }

        /// <summary>
        /// The allow flag sits where CreateGetHttpResponse has AllowAutoRedirect; the result is
        /// always null.
        /// </summary>
        public static string Get(string url, Encoding responseEncoding, int? timeout = 300, string userAgent = "",
            CookieCollection cookies = null, string Referer = "", bool allow = true, WebProxy proxy = null,
            bool isFilterHttps = false)
        {
            if (isFilterHttps) return null;
            return null;
        }

        /// <summary>
        /// Always returns null, so there is never an Image for the caller to dispose.
        /// </summary>
        public static Image getNetImage(string url, int? timeout = 300, CookieCollection cookies = null,
            bool isFilterHttps = false)
        {
            if (isFilterHttps) return null;
            return null;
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
