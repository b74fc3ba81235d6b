/*
 * Holds static state shared across the process: the API base address, the logged-in user and
 * token, a shared HttpHelper, cookie and rights dictionaries, app info and a queue of strings. It
 * also declares the User and UserToken shapes those fields hold.
 */
using GarlaVan;
using DevHelper;
using DevHelper.Common;
using DevHelper.Entitys;
using DevHelper.Utils;
using DevHelper.WebSocket;
using System;
using System.Collections.Generic;
using System.Net;

namespace DevHelper.Services
{
    public class DataCache
    {
        //请求api路径
        public static string SER_URL = "http://api.example:10201";

        /// <summary>
        /// Null until a login succeeds; ApiServlet.Login then replaces it with a new User filled
        /// from the server reply.
        /// </summary>
        public static User loginUser = null;

        /// <summary>
        /// Starts as an empty token, so it is never null before login. Login replaces it only when
        /// the reply's token is a JSON object that parses.
        /// </summary>
        public static UserToken token = new UserToken();

        public static String sid = "";

        public static CsharpHttpHelper.HttpHelper HTTP = new CsharpHttpHelper.HttpHelper();

        public static CookieCollection UserCookieCollection = new CookieCollection();

        public static Dictionary<string, string> UserCookie = new Dictionary<string, string>();

        public static Dictionary<long, long> UserRight = new Dictionary<long, long>();

        public static Dictionary<long, AppInfo> UserApps = new Dictionary<long, AppInfo>();

        public static Queue<string> FileChangQueue = new Queue<string>();
    }

    public class User
    {
        public long rowId { get; set; }
        public string account { get; set; }
        public string password { get; set; }
        public string name { get; set; }
        public string email { get; set; }
        public string company { get; set; }
        public string dept { get; set; }
        public string position { get; set; }
        public string mobile { get; set; }
        public string idcard { get; set; }
        public string trueName { get; set; }
        public string wx { get; set; }
        public string qq { get; set; }
        public string zfb { get; set; }
        public string remark { get; set; }

        public bool visitor { get; set; }

        public long vipExpiryDate { get; set; }
        public int vip { get; set; }

        public User()
        { }
    }

    public class UserToken
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public long expires_in { get; set; }
    }
}
