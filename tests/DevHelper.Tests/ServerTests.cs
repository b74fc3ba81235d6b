/*
 * Exercises the program's local HTTP server through real loopback requests. Plain GETs check
 * static files, folder index pages, directory listings, encoded names, 404 and 403 answers, and
 * the tk cookie. JSON POSTs check the API routes that the program answers by calling the central
 * server process. The helpers build URLs on Constants.Port. Get hands back error responses instead
 * of throwing, so a test can assert 403 and 404 status codes directly.
 */
using DevHelper.Common;
using DevHelper.Services;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Xunit;

namespace DevHelper.Tests
{
    /// <summary>
    /// The local web server of the running program: files, folders, 404, 403, the tk cookie, and the API routes it
    /// relays to the central-server stand-in.
    /// </summary>
    public class ServerTests
    {
        public ServerTests()
        {
            // xUnit creates a new instance for each test, so this runs before every test here.
            AppHost.Start();
        }

        private static string Local(string path)
        {
            return "http://127.0.0.1:" + Constants.Port + path;
        }

        private static HttpWebResponse Get(string path, string host = null, string method = "GET")
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Local(path));
            req.Method = method;
            // Overriding the Host header lets a test present a name other than the loopback
            // address while still connecting to 127.0.0.1.
            if (host != null) req.Host = host;
            // HttpWebRequest throws on 4xx and 5xx statuses, but the exception carries the
            // response, so callers get a status to assert instead of an exception.
            try { return (HttpWebResponse)req.GetResponse(); }
            catch (WebException ex) { return (HttpWebResponse)ex.Response; }
        }

        private static string Body(HttpWebResponse resp)
        {
            // Disposes the response once its body is read, so each response can be read only once.
            using (resp) using (StreamReader r = new StreamReader(resp.GetResponseStream())) return r.ReadToEnd();
        }

        public static JObject Post(string path, object param)
        {
            using (WebClient wc = new WebClient { Encoding = Encoding.UTF8 })
            {
                // The anonymous object is serialized to JSON and sent with WebClient's default
                // POST, and the reply must itself be a JSON object or parsing throws.
                return JObject.Parse(wc.UploadString(Local(path), JObject.FromObject(param).ToString()));
            }
        }

        private static string Md5(string s)
        {
            // Produces lowercase hex without dashes; for example, hash bytes AB 01 give "AB-01",
            // then "AB01", then "ab01".
            using (MD5 md5 = MD5.Create()) return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(s))).Replace("-", "").ToLower();
        }

        [Fact]
        public void GetServesFilesFoldersListings404And403AndTheTkCookieOnce()
        {
            Directory.CreateDirectory(Constants.WorkDir + "/site");
            Directory.CreateDirectory(Constants.WorkDir + "/list");
            File.WriteAllText(Constants.WorkDir + "/a.txt", "hello");
            File.WriteAllText(Constants.WorkDir + "/site/index.html", "<p>site</p>");
            File.WriteAllText(Constants.WorkDir + "/list/x.js", "x");
            File.WriteAllText(Constants.WorkDir + "/my file.txt", "spaced");
            File.WriteAllText(Constants.WorkDir + "/中文.txt", "zh");
            // outside.txt lies in AppHost.Dir rather than in WorkDir, so it must never be
            // reachable through the server.
            File.WriteAllText(AppHost.Dir + "/outside.txt", "not served");

            HttpWebResponse first = Get("/a.txt");
            Assert.Equal(HttpStatusCode.OK, first.StatusCode);
            Assert.StartsWith("text/plain", first.ContentType);
            Assert.Equal("tk=" + Constants.tocc233d, first.Headers["Set-Cookie"]);
            Assert.Equal("hello", Body(first));
            HttpWebResponse site = Get("/site/");
            Assert.Null(site.Headers["Set-Cookie"]);
            Assert.Equal("<p>site</p>", Body(site));
            // "/list" has no index.html, so the body is a generated listing that names x.js.
            Assert.Contains("x.js", Body(Get("/list")));
            Assert.Equal("spaced", Body(Get("/my%20file.txt")));
            // The percent-encoded UTF-8 path must be decoded before the file name is looked up.
            Assert.Equal("zh", Body(Get("/%E4%B8%AD%E6%96%87.txt")));
            HttpWebResponse missing = Get("/missing.html");
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            Assert.Contains("404", Body(missing));
            // Neither the doubled-dot form nor the encoded slash may reach outside.txt; both must
            // answer 404.
            Assert.Equal(HttpStatusCode.NotFound, Get("/....//outside.txt").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Get("/..%2foutside.txt").StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, Get("/a.txt", "other.example").StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, Get("/a.txt", "127.0.0.1.other.example").StatusCode);
            // The Host check also covers POSTs to the API, not only file GETs.
            Assert.Equal(HttpStatusCode.Forbidden, Get("/api/heart", "other.example", "POST").StatusCode);
        }

        [Fact]
        public void EveryRouteAnswersWithTheServersResponse()
        {
            // Each route is relayed to the central server, and the same loose contract is checked
            // for all of them: success true, a code, and an object in rtn.
            foreach (string route in new[] { "/api/session", "/api/heart", "/api/acccheck", "/api/signin", "/api/sign", "/api/ex",
                "/sys/loadUserApps", "/sys/appcenter", "/sys/loadClassifyApp", "/sys/loadAppList", "/sys/loadClassify", "/sys/addApp",
                "/userApp/loadUserAppList", "/ud/get", "/ud/save", "/siten/loadList", "/user/vecode", "/user/upinfo" })
            {
                JObject r = Post(route, new { account = "visitor", title = "t" });
                Assert.True((bool)r["success"], route);
                Assert.NotNull(r["code"]);
                Assert.Equal(JTokenType.Object, r["rtn"].Type);
            }
        }

        [Fact]
        public void RegisterLoginRestartWrongPasswordAndLogout()
        {
            // Eight hex characters from a new Guid keep the account unique between runs, so
            // registration does not collide with one made earlier.
            string account = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string pw = Md5("secret");
            // "000000" is the success code throughout these tests. The password is sent as its MD5
            // hex rather than in plain text.
            Assert.Equal("000000", (string)Post("/api/reg", new { account, password = pw, name = "Tester" })["code"]);
            Assert.NotEqual("000000", (string)Post("/api/login", new { account, password = Md5("wrong") })["code"]);
            Assert.Equal("000000", (string)Post("/api/login", new { account, password = pw })["code"]);
            Assert.True(File.Exists(Constants.AppDir + "/userData/uld.jpeg"), "saved");
            Assert.Equal("Tester", AppHost.ItemText("user_tool"));

            // Clearing the cached user and loading local data again mimics a restart, proving the
            // login was stored on disk.
            DataCache.loginUser = null;
            UserInit.LoadLocalUserData();
            Assert.Equal(account, DataCache.loginUser.account);
            Assert.False(DataCache.loginUser.visitor);

            Assert.Equal("000000", (string)Post("/api/logout", new { })["code"]);
            Assert.False(File.Exists(Constants.AppDir + "/userData/uld.jpeg"));
            Assert.True(DataCache.loginUser.visitor, "visitor after logout");
            // Polled, because the tray text may change only after the logout reply has come back.
            Assert.True(AppHost.WaitFor(() => AppHost.ItemText("user_tool") == "立即登录"));
        }

        [Fact]
        public void SiteNavigationRoundTrip()
        {
            JObject saved = Post("/siten/save", new { title = "nav", url = "http://127.0.0.1/" });
            // The save reply nests the new row's id at rtn.data.rowId, and the later get and del
            // calls use that id.
            long rowId = (long)saved["rtn"]["data"]["rowId"];
            Assert.Contains(rowId.ToString(), Post("/siten/loadList", new { }).ToString());
            Assert.Equal("nav", (string)Post("/siten/get", new { rowId })["rtn"]["data"]["title"]);
            Post("/siten/del", new { rowId });
            // The indented JSON of loadList writes each row as "rowId": N followed by a comma, so
            // this exact text is absent once the row is deleted.
            Assert.DoesNotContain("\"rowId\": " + rowId + ",", Post("/siten/loadList", new { }).ToString());
        }

        [Fact]
        public void GetHtmlReadsTitleDescriptionAndIconOfAPage()
        {
            int port = StandIn.FreePort();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // The listener answers a single request, which is the one that gethtml makes.
            ThreadPool.QueueUserWorkItem(a =>
            {
                HttpListenerContext ctx = listener.GetContext();
                byte[] page = Encoding.UTF8.GetBytes("<html><head><title>Page T</title><meta name=\"description\" content=\"Desc D\">" +
                    "<link rel=\"shortcut icon\" href=\"./fav.png\"></head><body></body></html>");
                ctx.Response.ContentType = "text/html; charset=utf-8";
                ctx.Response.OutputStream.Write(page, 0, page.Length);
                ctx.Response.Close();
            });
            JObject rtn = (JObject)Post("/siten/gethtml", new { url = "http://127.0.0.1:" + port + "/page" })["rtn"];
            listener.Stop();
            Assert.Equal("Page T", (string)rtn["title"]);
            Assert.Equal("Desc D", (string)rtn["desc"]);
            // The relative "./fav.png" is resolved against the page URL ".../page", which gives
            // ".../fav.png" on the same host and port.
            Assert.Equal("http://127.0.0.1:" + port + "/fav.png", (string)rtn["ico"]);
            // An empty or malformed URL is not an error: the code stays "000000" and rtn is an
            // empty object.
            foreach (string url in new[] { "", "not a url" })
            {
                JObject bad = Post("/siten/gethtml", new { url });
                Assert.Equal("000000", (string)bad["code"]);
                Assert.Empty((JObject)bad["rtn"]);
            }
        }

        [Fact]
        public void CodeConversionAnswersAndRefusesARequestWithoutCode()
        {
            JObject ok = Post("/code/cvb", new { code = "class A { }", requestedConversion = "cs2vbnet", _APPID = "1" });
            Assert.Equal("000000", (string)ok["code"]);
            // With code present the request succeeds, and the data text must contain the fixed
            // phrase quoted here.
            Assert.Contains("stand-in central server（代码转换不可用）", (string)ok["rtn"]["data"]);
            JObject bad = Post("/code/cvb", new { requestedConversion = "cs2vbnet" });
            // Leaving out the code field yields "999999" together with a non-empty message.
            Assert.Equal("999999", (string)bad["code"]);
            Assert.False(string.IsNullOrEmpty((string)bad["message"]));
        }
    }
}
