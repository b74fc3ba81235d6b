/*
 * GET helper for HttpService: sends the request through YSHttpHelper's request builder with the
 * caller's CookieContainer, so cookies the answer sets stay in that container.
 */
using System.Net;

namespace GarlaVan
{
    public class HttpWebResponseUtility
    {
        /// <summary>
        /// Sends a GET and returns its response, also for an error status (4xx/5xx); no answer at
        /// all throws WebException. Null arguments leave the framework's defaults.
        /// </summary>
        public static HttpWebResponse CreateGetHttpResponse(string url, int? timeout, string userAgent,
            CookieCollection cookies, CookieContainer container, WebProxy proxy)
        {
            HttpWebRequest request = YSHttpHelper.CreateRequest(url, "GET", timeout, userAgent, cookies, container, null, proxy, false);
            return YSHttpHelper.GetResponse(request, null);
        }
    }
}
