/*
 * Picks a user from an encrypted local file, or a visitor account when that fails, and posts its
 * credentials to the login endpoint. LoadLocalUserData is the entry point and always ends by
 * calling Login. On code "000000" Login stores the user and any token in DataCache. For
 * non-visitors it then rewrites the file with the same derived key, refreshes the monitor thread,
 * updates the main form and opens the socket connection.
 */
using DevHelper.Services;
using DevHelper.Threads;
using DevHelper.WebSocket;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using GarlaVan;

namespace DevHelper.Common
{
    public class UserInit
    {

        /// <summary>
        /// Feeds the key derivation for both reading and writing; changing it makes saved files
        /// unreadable, so the read falls back to a visitor.
        /// </summary>
        public static string udkey = "CHANGE_ME_UDKEY_";

        public static void LoadLocalUserData()
        {
            User user = GetVisitor();
            try
            {

                string fn = Constants.AppDir + "/userData/uld.jpeg";
                if (File.Exists(fn))
                {//如果存在本地文件

                    // Only the first 16 characters of this hex string serve as the key, matching
                    // the write in Login.
                    string skey = Win32.EEApi.TextEncryptToHex(Constants.u8841562, udkey, "");
                    user = JsonConvert.DeserializeObject<User>(YSFile.readFileToString(fn, true, skey.Substring(0, 16)));
                    // A saved user counts only with a password of exactly 32 characters; anything
                    // else becomes a visitor.
                    if(user == null || user.password == null || user.password.Length != 32)
                    {
                        user = GetVisitor();
                    }
                }
                
            }
            catch
            {
                // Any read, decrypt or parse failure ends here.
                user = GetVisitor();
            }
            
            Login(user);
        }

        private static void Login(User user)
        {
            JObject jobj = new JObject();
            jobj.Add("account", user.account);
            jobj.Add("password", user.password);
            jobj.Add("init", "true");
            jobj.Add("_APPID", "");

            var resp = http.HttpHelper.Post("/api/login", jobj, 15000, 15000);
            // On a failed request nothing is written to DataCache, so earlier values stay.
            if (!resp.response.success)
            {//无法连接中心服务器
                user = GetVisitor();
                return;
            }
            if (resp.response.code == "000000")
            {//登录成功

                DataCache.loginUser = user;
                try
                {
                    string token = Utils.CommonUtils.ObjectToString(resp.response.rtn["token"]);
                    // Only a string starting with "{" is parsed; otherwise, or on a parse error,
                    // the token stays unchanged and login continues.
                    if (token != null && token.Trim().StartsWith("{")) {
                        UserToken ut = JsonConvert.DeserializeObject<UserToken>(token);
                        if(ut != null)
                        {
                            DataCache.token = ut;
                        }
                    }
                }
                catch { }

                //写本地文件
                if (!DataCache.loginUser.visitor)
                {
                    // Visitors are never saved, so the file keeps the last registered user.
                    string fn = Constants.AppDir + "/userData/uld.jpeg";
                    string skey = Win32.EEApi.TextEncryptToHex(Constants.u8841562, udkey, "");
                    string data = JsonConvert.SerializeObject(DataCache.loginUser);
                    YSFile.writeFileByString(fn, data, true, skey.Substring(0, 16));
                    ServiceMoniterThread.Instance.reflesh();
                    Program.Form.SetLoginUser();

                    //连接webSocket服务器
                    InnerWsSocket inner = new InnerWsSocket();
                    inner.open();
                }
            }
        }

        /// <summary>
        /// Always marks the user as a visitor; a non-null string is read as account|password|name.
        /// </summary>
        private static User GetVisitor()
        {
            User user = new User();
            user.visitor = true;
            String s = Win32.EEApi.GetVisitor();
            if (s != null)
            {
                string[] arrs = s.Split('|');
                user.account = arrs[0];
                user.password = arrs[1];
                user.name = arrs[2];
            }
            return user;
        }
    }
}
