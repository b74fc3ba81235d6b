/*
 * Loads notices for an application name, using one URL field, one YSHttpUtility and one HttpItem
 * that all callers share. The static constructor sets the URL to empty and creates the shared
 * objects.
 */
using System.Collections.Generic;

namespace GarlaVan
{
    public class YSNotice
    {
        public static string noticeurl;

        public static YSHttpUtility http;

        public static HttpItem item;

        /// <summary>
        /// Returns null for any appname, so callers must check for null before iterating.
        /// </summary>
        public static List<Notice> LoadNotice(string appname)
        {
            return null;
        }

        /// <summary>
        /// Also returns null, so it gives no fallback list.
        /// </summary>
        public static List<Notice> getDefaultNotice()
        {
            return null;
        }

        static YSNotice()
        {
            noticeurl = "";
            http = new YSHttpUtility();
            item = new HttpItem();
        }
    }
}
