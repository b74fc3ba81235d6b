/*
 * Base of the API servlets: PostExcute relays the JSON the page posted to the central server under
 * the given path and returns the server's Response.
 */
using System.Web;
using YxHttpServer;

namespace DevHelper.http
{
    public class BaseServlet : HttpServlet
    {
        public Response PostExcute(string path, HttpRequest req, HttpResponse resp)
        {
            string json = GetJsonValue(req);
            if (!json.TrimStart().StartsWith("{"))
            {
                json = HttpUtility.UrlDecode(json);
            }
            return HttpHelper.Send(path, string.IsNullOrWhiteSpace(json) ? "{}" : json, 15000, 15000);
        }

        /// <summary>
        /// 页面提交的JSON文本（可能经过URL编码）
        /// </summary>
        public string GetJsonValue(HttpRequest req)
        {
            return req.Body ?? "";
        }
    }

    public class HttpUtils
    {
        public static string DecodeURI(string text, System.Text.Encoding encoding)
        {
            return HttpUtility.UrlDecode(text, encoding);
        }
    }
}
