/*
 * Posts JSON to the central server at DataCache.SER_URL + path and reads its Response. Every call
 * carries the session: the token header from DataCache.token and the cookies the server has set,
 * which are kept in DataCache.UserCookieCollection and DataCache.UserCookie. A failed request gives
 * a Response with success false and an empty rtn.
 */
using DevHelper.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace DevHelper.http
{
    public class HttpHelper
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger("LogFileAppender");

        public static HttpResponse Post(string path, JObject param, int timeout, int rwTimeout)
        {
            // A null param is sent as "{}"; Post never throws, since Send turns every failure into
            // a Response.
            return new HttpResponse(Send(path, param == null ? "{}" : param.ToString(Formatting.None), timeout, rwTimeout));
        }

        public static Response Send(string path, string json, int timeout, int rwTimeout)
        {
            try
            {
                // path is appended as is, so the two must join into an absolute URI; otherwise the
                // Uri constructor throws and the catch below answers.
                Uri uri = new Uri(DataCache.SER_URL + path);
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
                req.Method = "POST";
                req.ContentType = "application/json; charset=utf-8";
                req.Timeout = timeout;
                req.ReadWriteTimeout = rwTimeout;
                if (DataCache.token != null && DataCache.token.access_token != null)
                {
                    req.Headers["token"] = DataCache.token.access_token;
                }
                // A new container per call, filled under the lock from the shared collection; only
                // name and value are copied, so the stored domain, path and expiry are not carried
                // over.
                req.CookieContainer = new CookieContainer();
                lock (DataCache.UserCookieCollection)
                {
                    foreach (Cookie c in DataCache.UserCookieCollection)
                    {
                        req.CookieContainer.Add(uri, new Cookie(c.Name, c.Value));
                    }
                }
                byte[] body = Encoding.UTF8.GetBytes(json);
                using (Stream s = req.GetRequestStream())
                {
                    s.Write(body, 0, body.Length);
                }
                // GetResponse throws WebException for an error status too, so a 4xx or 5xx ends in
                // the catch with success false.
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                using (StreamReader reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
                {
                    lock (DataCache.UserCookieCollection)
                    {
                        // Setting the container above is what fills resp.Cookies; a cookie with
                        // the same name, domain and path replaces the stored one, and UserCookie
                        // keeps the latest value per name.
                        foreach (Cookie c in resp.Cookies)
                        {
                            DataCache.UserCookieCollection.Add(c);
                            DataCache.UserCookie[c.Name] = c.Value;
                        }
                    }
                    // An empty body deserializes to null, so the next line throws and the catch
                    // answers.
                    Response r = JsonConvert.DeserializeObject<Response>(reader.ReadToEnd());
                    // A body with "rtn": null overrides the field's initial JObject; this keeps
                    // rtn non-null.
                    if (r.rtn == null) r.rtn = new JObject();
                    r.success = true;
                    return r;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("request " + path + " failed: " + ex.Message, ex);
                // This Response keeps success false, code null and the empty rtn from its
                // initializers.
                Response r = new Response();
                r.message = ex.Message;
                return r;
            }
        }
    }
}
