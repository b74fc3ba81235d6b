/*
 * Stands in for the program's central API server (the real one can't be had): answers the POST API
 * from data kept in memory — accounts and their sessions, per-user record stores and the QQ notices
 * it is sent. Every answer is {"code","message","rtn"}; "000000" = done, "100001" = wrong account or
 * password, "100002" = not logged in, "999999" = bad request or unknown path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CentralServer
{
    public class CentralApi
    {
        private static readonly string[] UserFields = { "account", "password", "name", "email", "company", "dept", "position",
            "mobile", "idcard", "trueName", "qq", "wx", "zfb", "remark" };

        //按用户保存记录的存储（路径的第一段）
        private static readonly string[] Stores = { "ud", "siten", "clock", "email", "sys", "userApp" };

        //需要登录的账户调用
        private static readonly string[] UserCalls = { "/api/session", "/api/heart", "/api/signin", "/api/sign", "/api/ex", "/user/upinfo", "/user/mp" };

        private class Session
        {
            public string Sid, Token, Account;
        }

        private readonly object sync = new object();
        private readonly Dictionary<string, JObject> users = new Dictionary<string, JObject>();
        private readonly List<Session> sessions = new List<Session>();
        //key: account + "/" + store
        private readonly Dictionary<string, List<JObject>> records = new Dictionary<string, List<JObject>>();
        private long nextId = 1;

        /// <summary>Folder whose &lt;appId&gt;/ sub folders /appFiles/get lists (option --files).</summary>
        public string FilesDir;

        public void AddUser(string account, string password, string name)
        {
            lock (sync)
            {
                NewUser(new JObject { { "account", account }, { "password", password }, { "name", name } });
            }
        }

        /// <summary>The account of a logged-in session's access token, or null.</summary>
        public string AccountOfToken(string token)
        {
            lock (sync)
            {
                Session s = sessions.Find(x => !string.IsNullOrEmpty(token) && x.Token == token);
                return s == null ? null : s.Account;
            }
        }

        /// <summary>
        /// Answers one POST. The session is found by the token header, else by the sid cookie;
        /// setCookie is a Set-Cookie value to send back (login only) or null.
        /// </summary>
        public JObject Handle(string path, JObject body, string token, string sid, string baseUrl, out string setCookie)
        {
            setCookie = null;
            lock (sync)
            {
                Session s = sessions.Find(x => !string.IsNullOrEmpty(token) && x.Token == token)
                    ?? sessions.Find(x => !string.IsNullOrEmpty(sid) && x.Sid == sid);
                switch (path)
                {
                    case "/api/time": return Ok(Now());
                    case "/api/reg": return Register(body);
                    case "/api/acccheck": return Ok(users.ContainsKey(Str(body, "account") ?? ""));
                    case "/api/login": return Login(body, out setCookie);
                    case "/api/logout":
                        sessions.Remove(s);
                        return Ok(s != null);
                    case "/user/vecode":
                        string code = new Random().Next(100000, 1000000).ToString();
                        Console.WriteLine("VECODE " + body.ToString(Formatting.None) + " " + code);
                        return Ok(null);
                    case "/qq/noticew":
                        Console.WriteLine("QQNOTICE " + body.ToString(Formatting.None));
                        return Ok(Store("(notice)", "qq", "save", body));
                    case "/appFiles/get": return AppFiles(Str(body, "appId"), baseUrl);
                }
                string[] parts = path.Trim('/').Split('/');
                if (!UserCalls.Contains(path) && !(parts.Length == 2 && Stores.Contains(parts[0])))
                {
                    return Unknown(path);
                }
                if (s == null)
                {
                    return Fail("100002", "not logged in");
                }
                JObject user = users[s.Account];
                switch (path)
                {
                    case "/api/session": return Ok(user);
                    case "/api/heart": return Ok(Now());
                    case "/api/signin":
                    case "/api/sign":
                        body["time"] = Now();
                        return Ok(Store(s.Account, "sign", "save", body));
                    case "/api/ex": return Ok(Store(s.Account, "ex", "save", body));
                    case "/user/upinfo":
                        foreach (string f in UserFields.Skip(2))
                        {
                            if (body[f] != null) user[f] = Str(body, f);
                        }
                        return Ok(user);
                    case "/user/mp": return ModifyPassword(user, body);
                }
                JToken data = Store(s.Account, parts[0], parts[1], body);
                return data is JValue && ((JValue)data).Value is string ? Fail("999999", (string)data) : Ok(data);
            }
        }

        private JObject Register(JObject body)
        {
            string account = Str(body, "account");
            if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(Str(body, "password")))
            {
                return Fail("999999", "account and password are required");
            }
            if (users.ContainsKey(account))
            {
                return Fail("100003", "account already exists: " + account);
            }
            return Ok(NewUser(body));
        }

        private JObject NewUser(JObject src)
        {
            JObject user = new JObject { { "rowId", nextId++ } };
            foreach (string f in UserFields)
            {
                user[f] = Str(src, f);
            }
            user["vip"] = 0;
            user["vipExpiryDate"] = 0L;
            users[Str(src, "account")] = user;
            return user;
        }

        private JObject Login(JObject body, out string setCookie)
        {
            setCookie = null;
            JObject user;
            string account = Str(body, "account");
            if (account == null || !users.TryGetValue(account, out user) || Str(user, "password") != Str(body, "password"))
            {
                return Fail("100001", "wrong account or password");
            }
            Session s = new Session { Sid = Hex(), Token = Hex(), Account = account };
            sessions.Add(s);
            setCookie = "sid=" + s.Sid + "; Path=/";
            JObject token = new JObject { { "access_token", s.Token }, { "refresh_token", Hex() }, { "expires_in", 7200 } };
            return Answer("000000", "success", new JObject { { "data", user.DeepClone() }, { "token", token.ToString(Formatting.None) } });
        }

        //body: oldPassword (checked when given) and newPassword (or password)
        private JObject ModifyPassword(JObject user, JObject body)
        {
            string old = Str(body, "oldPassword");
            string pwd = Str(body, "newPassword") ?? Str(body, "password");
            if (old != null && old != Str(user, "password"))
            {
                return Fail("100001", "wrong password");
            }
            if (string.IsNullOrEmpty(pwd))
            {
                return Fail("999999", "newPassword is required");
            }
            user["password"] = pwd;
            return Ok(user);
        }

        /// <summary>
        /// One record-store operation: save/edit/add/addApp store the object (rowId assigned when missing),
        /// del removes by rowId, get gives one object (by rowId; ud without rowId: the latest), get without
        /// rowId (other stores), all, appcenter and load* give the list. A string result is an error message.
        /// </summary>
        private JToken Store(string account, string store, string op, JObject body)
        {
            List<JObject> list;
            if (!records.TryGetValue(account + "/" + store, out list))
            {
                records[account + "/" + store] = list = new List<JObject>();
            }
            long rowId = Long(body["rowId"]);
            JObject found = rowId > 0 ? list.Find(r => Long(r["rowId"]) == rowId) : null;
            switch (op)
            {
                case "save":
                case "edit":
                case "add":
                case "addApp":
                    JObject rec = (JObject)body.DeepClone();
                    rec.Remove("_APPID");
                    rec["rowId"] = rowId > 0 ? rowId : nextId;
                    nextId = Math.Max(nextId, Long(rec["rowId"]) + 1);
                    if (found != null) list[list.IndexOf(found)] = rec; else list.Add(rec);
                    return rec;
                case "del":
                    return list.Remove(found);
                case "get":
                    if (rowId > 0) return found ?? (JToken)("no record with rowId " + rowId);
                    if (store == "ud") return list.LastOrDefault();
                    break;
                default:
                    if (op != "all" && op != "appcenter" && !op.StartsWith("load")) return "unknown path /" + store + "/" + op;
                    break;
            }
            return new JArray(list.Select(r => r.DeepClone()));
        }

        //appId 目录下的每个文件：url（GET /files/...）、dirpath（/相对路径）、md5（大写）
        private JObject AppFiles(string appId, string baseUrl)
        {
            if (string.IsNullOrEmpty(appId) || appId != Path.GetFileName(appId) || appId == "..")
            {
                return Fail("999999", "appId is required");
            }
            JArray data = new JArray();
            string dir = Path.Combine(FilesDir ?? "", appId);
            if (FilesDir != null && Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string rel = file.Substring(dir.Length + 1).Replace('\\', '/');
                    string url = baseUrl + "/files/" + Uri.EscapeDataString(appId) + "/"
                        + string.Join("/", rel.Split('/').Select(Uri.EscapeDataString));
                    data.Add(new JObject { { "url", url }, { "dirpath", "/" + rel }, { "md5", Md5(file) } });
                }
            }
            return Ok(data);
        }

        public static string Md5(string file)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream fs = File.OpenRead(file))
            {
                return BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "");
            }
        }

        private static string Hex()
        {
            byte[] b = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(b);
            }
            return BitConverter.ToString(b).Replace("-", "").ToLowerInvariant();
        }

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        private static string Str(JObject o, string key)
        {
            JToken t = o[key];
            return t == null || t.Type == JTokenType.Null ? null : t.ToString();
        }

        private static long Long(JToken t)
        {
            long v;
            return t != null && long.TryParse(t.ToString(), out v) ? v : 0;
        }

        private static JObject Ok(object data)
        {
            JToken t = data as JToken;
            return Answer("000000", "success", new JObject { { "data", t != null ? t.DeepClone() : data == null ? JValue.CreateNull() : JToken.FromObject(data) } });
        }

        private static JObject Fail(string code, string message)
        {
            return Answer(code, message, new JObject());
        }

        public static JObject Unknown(string path)
        {
            return Fail("999999", "unknown path " + path);
        }

        private static JObject Answer(string code, string message, JObject rtn)
        {
            return new JObject { { "code", code }, { "message", message }, { "rtn", rtn } };
        }
    }
}
