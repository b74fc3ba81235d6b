/*
 * Sends GET and POST requests that all share the static CookiesContainer, so cookies from one
 * response are available to later requests and to GetCookie. GET returns the whole response body
 * as bytes. POST sends a UTF-8 form body. GetCookie searches every cookie the container holds.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace GarlaVan
{
    /// <summary>
    /// 系统专用
    /// </summary>
    public class HttpService
    {
        /// <summary>
        /// 发送Get请求
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static byte[] SendGetRequest(string url)
        {
            HttpWebResponse resp;

            resp = HttpWebResponseUtility.CreateGetHttpResponse(url, null, null, null, CookiesContainer, null);
         
            using (Stream stream = resp.GetResponseStream())
            {
                byte[] result = new byte[] { };
                int read = -1;
                // Reads up to 102400 bytes at a time, copies each chunk into an array of its exact
                // length, and appends it by building a new result array. For example, a
                // 250000-byte body needs at least three reads.
                byte[] b = new byte[1024 * 100];
                try
                {
                    while ((read = stream.Read(b, 0, b.Length)) > 0)
                    {
                        byte[] k = new byte[read];

                        Array.Copy(b, k, read);

                        result = result.Concat(k).ToArray<byte>();
                    }
                }
                catch (Exception)
                {
                    // A read failure reaches the caller, so a broken body is not taken for an
                    // empty one.
                    throw;
                }

                return result;
            }
        }

        /// <summary>
        /// 发送Post请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="body"></param>
        /// <returns></returns>
        public static byte[] SendPostRequest(string url, string body)
        {
            var req = new IdcUpd.HttpReq("POST");

            req.ContentType = "application/x-www-form-urlencoded";

            // The string is sent as UTF-8 bytes, so the caller must supply form fields that are
            // already URL-encoded.
            req.SetBody(Encoding.UTF8.GetBytes(body));
            return req.GetResponse(url, "UTF-8", false, CookiesContainer);
        }


        public static Cookie GetCookie(string name)
        {
            foreach (var c in GetAllCookies(CookiesContainer))
            {
                // Exact, case-sensitive match: the first cookie found wins, and null is returned
                // when none matches.
                if (c.Name == name)
                {
                    return c;
                }
            }

            return null;
        }

        /// <summary>
        /// The cookie store of every GET and POST here, created once for the process.
        /// </summary>
        public static CookieContainer CookiesContainer = new CookieContainer();

        // Helper method to get all cookies from a cookie container
        private static List<Cookie> GetAllCookies(CookieContainer container)
        {
            var cookies = new List<Cookie>();
            // Reads CookieContainer's non-public m_domainTable by reflection to list its domains;
            // if that field is absent, InvokeMember throws.
            var table = (System.Collections.Hashtable)container
                .GetType()
                .InvokeMember("m_domainTable",
                    System.Reflection.BindingFlags.NonPublic |
                    System.Reflection.BindingFlags.GetField |
                    System.Reflection.BindingFlags.Instance,
                    null,
                    container,
                    new object[] { });

            foreach (var key in table.Keys)
            {
                // Domain keys may start with a dot, which is trimmed so the key can serve as a URI
                // host.
                var domain = (key as string).TrimStart('.');
                // Each domain's PathList keeps its cookies by path in the non-public m_list; every
                // path is queried, so cookies set for a path below the root are found too.
                var pathList = table[key];
                var paths = (System.Collections.SortedList)pathList.GetType().InvokeMember("m_list",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetField | System.Reflection.BindingFlags.Instance,
                    null, pathList, new object[] { });
                foreach (string path in paths.Keys)
                {
                    foreach (Cookie cookie in container.GetCookies(new Uri("http://" + domain + path)))
                    {
                        cookies.Add(cookie);
                    }

                    // The https query also returns Secure cookies, but non-secure cookies come back
                    // from both queries, and cookies of a parent path from every path below it, so
                    // a cookie may appear more than once.
                    foreach (Cookie cookie in container.GetCookies(new Uri("https://" + domain + path)))
                    {
                        cookies.Add(cookie);
                    }
                }
            }

            return cookies;
        }
    }
}
