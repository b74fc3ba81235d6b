/*
 * Extracts the last path segment of a URL, dropping the query and fragment, for use as a file
 * name.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace DevHelper.Utils
{
    /// <summary>
    /// 公共类
    /// </summary>
    public class UtilClass
    {
        public static string UrlToFileName(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return "";
            }
            if (url.Contains("?"))
            {
                url = url.Substring(0, url.IndexOf("?"));
            }
            if (url.Contains("#"))
            {
                url = url.Substring(0, url.IndexOf("#"));
            }
            if (url.Contains("/"))
            {
                return url.Substring(url.LastIndexOf("/") + 1);
            }
            return "";
        }
    }
}
