/*
 * Loads notices for an application name, using one URL field, one CsharpHttpHelper.HttpHelper and
 * one HttpItem that all callers share. LoadNotice GETs noticeurl with name=<appname> and reads the
 * answer as a JSON array of Notice; when the URL is unset or the request or its JSON fails, it
 * gives getDefaultNotice(). The static constructor sets the URL to empty and creates the shared
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Newtonsoft.Json;

namespace GarlaVan
{
    public class YSNotice
    {
        public static string noticeurl;

        public static CsharpHttpHelper.HttpHelper http;

        public static CsharpHttpHelper.HttpItem item;

        /// <summary>
        /// The notices of appname from noticeurl, or getDefaultNotice(); never null.
        /// </summary>
        public static List<Notice> LoadNotice(string appname)
        {
            if (string.IsNullOrEmpty(noticeurl))
            {
                return getDefaultNotice();
            }
            try
            {
                item.URL = noticeurl + (noticeurl.Contains("?") ? "&" : "?") + "name=" + HttpUtility.UrlEncode(appname);
                item.Method = "GET";
                CsharpHttpHelper.HttpResult result = http.GetHtml(item);
                if (result.StatusCode == HttpStatusCode.OK)
                {
                    List<Notice> notices = JsonConvert.DeserializeObject<List<Notice>>(result.Html);
                    if (notices != null) return notices;
                }
            }
            catch (Exception)
            {
                // Not JSON, or not a list of notices: the default list is used.
            }
            return getDefaultNotice();
        }

        /// <summary>
        /// The fallback when no notices can be loaded: an empty list.
        /// </summary>
        public static List<Notice> getDefaultNotice()
        {
            return new List<Notice>();
        }

        static YSNotice()
        {
            noticeurl = "";
            http = new CsharpHttpHelper.HttpHelper();
            item = new CsharpHttpHelper.HttpItem();
        }
    }
}
