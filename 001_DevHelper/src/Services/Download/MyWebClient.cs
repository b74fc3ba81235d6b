/*
 * A WebClient subclass that sets up each HTTP request (30-second timeout, gzip and deflate
 * decompression, cache reload, fixed User-Agent and Referer) and retries a request through a chain
 * of proxies. GetWebResponse tries the custom proxy, then the system default proxy, then a plain
 * request, building a fresh request for each attempt; SubmitWebRequest decides whether a failure
 * moves on to the next step. TryCreateUrlFromPartialAddress is a standalone helper that turns a
 * typed address into an absolute http or https Uri.
 */
using System;
using System.Net;
using System.Net.Cache;

namespace DevHelper.Services.Download
{
    internal sealed class MyWebClient : WebClient
    {
        public int Timeout
        {
            get { return this._timeout; }
        }

        /// <summary>
        /// In milliseconds; copied to HttpWebRequest.Timeout in GetWebRequest.
        /// </summary>
        private int _timeout = 30000;

        public WebProxy CustomWebProxy { get; set; }

        private static string _userAgent;

        private static string _referer;

        /// <summary>
        /// Built on first access and cached in a static field, so every instance in the process
        /// sends the same value.
        /// </summary>
        internal static string Referer
        {
            get
            {
                if (string.IsNullOrEmpty(_referer))
                {
                    _referer = @"Test" + Environment.OSVersion.VersionString;

                }
                return _referer;
            }
        }

        internal static string UserAgent
        {
            get
            {
                if (string.IsNullOrEmpty(_userAgent))
                {
                    // Combines the assembly version with the OS version string; cached like
                    // Referer.
                    _userAgent = @"Test/" + typeof(MyWebClient).Assembly.GetName().Version + @"(" + Environment.OSVersion.VersionString + @")";
                }
                return _userAgent;
            }
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);

            HttpWebRequest httpRequest = request as HttpWebRequest;
            if (httpRequest != null)
            {
                httpRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                httpRequest.Timeout = Timeout;
                httpRequest.UserAgent = UserAgent;
                httpRequest.Referer = Referer;
                // Reload makes every request go to the server instead of being answered from a
                // cache.
                httpRequest.CachePolicy = new RequestCachePolicy(RequestCacheLevel.Reload);

            }

            return request;
        }

        protected override WebResponse GetWebResponse(WebRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            Uri requestUri = request.RequestUri;
            string method = request.Method;

            if (this.CustomWebProxy != null)
            {
                request.Proxy = CustomWebProxy;
                // A null response means a connection-level failure; an HTTP error status throws
                // out of SubmitWebRequest and skips the remaining fallbacks.
                WebResponse response = SubmitWebRequest(request);
                if (response != null)
                    return response;
                //已提交的请求不能再设置代理：以同一方法新建请求再试
                request = GetWebRequest(requestUri);
                request.Method = method;
            }

            if (WebRequest.DefaultWebProxy != null)
            {
                request.Proxy = WebRequest.DefaultWebProxy;
                // The credentials are set on the shared default proxy object, so they apply to
                // every request that uses it.
                request.Proxy.Credentials = CredentialCache.DefaultCredentials;
                WebResponse response = SubmitWebRequest(request);
                if (response != null)
                    return response;
                request = GetWebRequest(requestUri);
                request.Method = method;
            }
            // Final attempt; its exceptions propagate to the caller, such as WebClient.OpenRead.
            return request.GetResponse();
        }

        /// <summary>
        /// 根据不完整的地址创建URL
        /// </summary>
        /// <param name="address"></param>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool TryCreateUrlFromPartialAddress(string address, out Uri url)
        {
            // address must not be null; it is trimmed before the emptiness check, so
            // whitespace-only input returns false.
            address = address.Trim();

            if (string.IsNullOrEmpty(address))
            {
                url = null;
                return false;
            }

            try
            {
                if (address.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                    address.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    url = new Uri(address);
                }
                else if (address.StartsWith("//", StringComparison.Ordinal))
                {
                    url = new Uri("http:" + address);
                }
                else
                {
                    url = new Uri("http://" + address);
                }

                return true;
            }
            catch (UriFormatException)
            {
                // Malformed input returns false with url set to null instead of throwing.
                url = null;
            }
            return false;
        }

        internal static WebResponse SubmitWebRequest(WebRequest request)
        {
            try
            {
                return request.GetResponse();
            }
            catch (WebException webException)
            {
                // ProtocolError means the server answered with an error status, so it is rethrown;
                // other WebExceptions, such as timeouts or name resolution failures, return null
                // so the caller can try the next route.
                if (webException.Status == WebExceptionStatus.ProtocolError)
                {
                    //it means we connected to the server but there was a 404 or something.
                    throw;
                }
            }
            return null;
        }
    }
}
