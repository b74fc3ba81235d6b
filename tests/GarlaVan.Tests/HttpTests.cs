/*
 * Runs the HTTP helpers against an in-process HttpListener on a free loopback port, served by a
 * background thread that handles one request at a time. The request path picks the reply: cookies,
 * a redirect, a 404, a PNG, fixed file bytes or JSON notices. Any other path is echoed, so a test
 * can assert exactly which method, headers and body a helper sent. The constructor starts the
 * listener before the serving thread calls GetContext, and Dispose closes it, which ends that
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Xunit;

namespace GarlaVan.Tests
{
    // HTTP helpers against an HttpListener on 127.0.0.1. The server echoes what it received:
    // "METHOD path?query|Content-Type|Cookie|Referer|X-Test|body".
    public class HttpTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string url;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "gv-http-" + Guid.NewGuid().ToString("N"));

        public HttpTests()
        {
            // Port 0 makes the OS choose a free port, which is read back and released so the
            // HttpListener can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(url);
            listener.Start();
            Directory.CreateDirectory(dir);
            // A background thread does not keep the test process alive while it blocks in
            // GetContext.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Also used by the download test, which derives the expected file name from these bytes.
        /// </summary>
        private static readonly byte[] FileBytes = Encoding.UTF8.GetBytes("file content");

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext c;
                // Closing the listener in Dispose makes GetContext throw, and returning ends the
                // loop.
                try { c = listener.GetContext(); } catch (Exception) { return; }
                HttpListenerRequest req = c.Request;
                HttpListenerResponse resp = c.Response;
                byte[] body = new byte[0];
                string path = req.Url.AbsolutePath;
                // Two cookies are set: sid for the whole site and sp limited to /login, so a later
                // request to /echo carries only sid.
                if (path == "/login") { resp.AppendHeader("Set-Cookie", "sid=s123; path=/"); resp.AppendHeader("Set-Cookie", "sp=p1; path=/login"); }
                // This check sits outside the else-if chain. The final branch excludes /moved, so
                // the redirect goes out with no body.
                if (path == "/moved") { resp.StatusCode = 302; resp.RedirectLocation = "/target"; }
                // /login is not in this chain, so it also reaches the echo branch. That is why its
                // response starts with "GET /login".
                if (path == "/missing") { resp.StatusCode = 404; body = Encoding.UTF8.GetBytes("no such page"); }
                else if (path == "/image")
                {
                    using (Bitmap bmp = new Bitmap(7, 3))
                    using (MemoryStream ms = new MemoryStream()) { bmp.Save(ms, ImageFormat.Png); body = ms.ToArray(); }
                }
                else if (path == "/file") body = FileBytes;
                else if (path == "/notices")
                {
                    // Only name=app1 gets a one-item JSON array, and any other name gets text that
                    // is not JSON.
                    body = Encoding.UTF8.GetBytes(req.QueryString["name"] == "app1"
                        ? "[{\"id\":1,\"title\":\"Hello\",\"url\":\"u\",\"color\":\"red\",\"type\":2}]" : "not json");
                }
                else if (path != "/moved")
                {
                    string text;
                    // The whole request body is read so that POST payloads appear in the echo. For
                    // a GET it is empty.
                    using (StreamReader r = new StreamReader(req.InputStream, Encoding.UTF8)) text = r.ReadToEnd();
                    body = Encoding.UTF8.GetBytes(req.HttpMethod + " " + req.Url.PathAndQuery + "|" + req.ContentType + "|"
                        + req.Headers["Cookie"] + "|" + req.Headers["Referer"] + "|" + req.Headers["X-Test"] + "|" + text);
                }
                resp.AppendHeader("X-Server", "stand-in");
                resp.OutputStream.Write(body, 0, body.Length);
                // Closing the response sends it. Without this the client would wait until its
                // timeout.
                resp.Close();
            }
        }

        [Fact]
        public void YSHttpHelperGetPostAndImage()
        {
            // The empty Content-Type and X-Test fields show the GET sends neither, while the
            // cookie and referer arguments arrive as headers.
            Assert.Equal("GET /echo?q=1||c=1|http://r/||", YSHttpHelper.Get(url + "echo?q=1", Encoding.UTF8, 5000, "ua",
                new CookieCollection { new Cookie("c", "1") }, "http://r/"));

            var form = new Dictionary<string, string> { { "a", "1 2" }, { "b", "x&y" } };
            // A space becomes + and & becomes %26, so values cannot break the
            // name=value&name=value form.
            Assert.Equal("a=1+2&b=x%26y", YSHttpHelper.CreateParameter(form));
            // Post sets the form content type with a charset and passes extra headers through the
            // optional headers argument.
            Assert.Equal("POST /echo|application/x-www-form-urlencoded; charset=utf-8|||h|a=1+2&b=x%26y",
                YSHttpHelper.Post(url + "echo", form, Encoding.UTF8, Encoding.UTF8, 5000,
                    headers: new Dictionary<string, string> { { "X-Test", "h" } }));
            // CreatePostJson returns the raw response, which the caller reads and disposes.
            using (HttpWebResponse r = YSHttpHelper.CreatePostJson(url + "echo", "{\"k\":1}", 5000, null, null, null, null))
            using (StreamReader sr = new StreamReader(r.GetResponseStream()))
            {
                Assert.Equal("POST /echo|application/json; charset=utf-8||||{\"k\":1}", sr.ReadToEnd());
            }
            // The size proves the PNG bytes the server built arrived and decoded intact.
            using (Image img = YSHttpHelper.getNetImage(url + "image", 5000))
            {
                Assert.Equal(new Size(7, 3), img.Size);
            }
        }

        [Fact]
        public void YSHttpHelperRulesAndErrorStatus()
        {
            // isFilterHttps refuses https URLs only.
            Assert.Null(YSHttpHelper.Get("https://127.0.0.1:1/", Encoding.UTF8, isFilterHttps: true));
            // A plain http URL passes the filter, even with a null encoding.
            Assert.StartsWith("GET /echo", YSHttpHelper.Get(url + "echo", null, 5000, isFilterHttps: true));
            Assert.Equal("", YSHttpHelper.CreateParameter(null));
            // A 404 comes back as a response carrying that status rather than as an exception.
            using (HttpWebResponse r = YSHttpHelper.CreateGetHttpResponse(url + "missing", 5000, null, null))
            {
                Assert.Equal(HttpStatusCode.NotFound, r.StatusCode);
            }
            // With the final argument false, the 302 itself is returned instead of the page at
            // /target.
            using (HttpWebResponse r = YSHttpHelper.CreateGetHttpResponse(url + "moved", 5000, null, null, "", false))
            {
                Assert.Equal(HttpStatusCode.Found, r.StatusCode);
            }
            // Nothing listens on port 1, so the connection fails and Get lets the WebException
            // through.
            Assert.Throws<WebException>(() => YSHttpHelper.Get("http://127.0.0.1:1/", null, 5000));
        }

        [Fact]
        public void HttpServiceCarriesCookiesFromGetToPost()
        {
            // HttpService keeps cookies between calls, so this GET must run before the POST that
            // expects sid.
            Assert.StartsWith("GET /login", Encoding.UTF8.GetString(HttpService.SendGetRequest(url + "login")));
            Assert.Equal("s123", HttpService.GetCookie("sid").Value);
            Assert.Equal("p1", HttpService.GetCookie("sp").Value);   // path below the root
            Assert.Null(HttpService.GetCookie("none"));
            // Only sid goes to /echo because sp's path is /login. The already URL-encoded body is
            // sent unchanged.
            Assert.Equal("POST /echo|application/x-www-form-urlencoded; charset=UTF-8|sid=s123|||a=%E5%80%BC",
                Encoding.UTF8.GetString(HttpService.SendPostRequest(url + "echo", "a=%E5%80%BC")));
            // A 404 still yields its body bytes rather than an exception.
            Assert.Equal("no such page", Encoding.UTF8.GetString(HttpService.SendGetRequest(url + "missing")));
        }

        [Fact]
        public void NoticesLoadWithAndWithoutUrl()
        {
            try
            {
                // noticeurl is static, so the finally block resets it for other tests. An empty
                // URL yields no notices.
                YSNotice.noticeurl = "";
                Assert.Empty(YSNotice.LoadNotice("app1"));
                YSNotice.noticeurl = url + "notices";
                List<Notice> notices = YSNotice.LoadNotice("app1");
                Assert.Equal("Hello", Assert.Single(notices).title);
                Assert.Equal(2, notices[0].type);
                Assert.Empty(YSNotice.LoadNotice("other"));   // not JSON
                YSNotice.noticeurl = url + "missing";
                // A 404 reply also yields an empty list.
                Assert.Empty(YSNotice.LoadNotice("app1"));
            }
            finally
            {
                YSNotice.noticeurl = "";
            }
        }

        [Fact]
        public void WebNetHostAndCheckedDownload()
        {
            // The port, path and query are stripped, leaving only the host.
            Assert.Equal("a.example.com", YSWebNet.GetHostUrlByURL("http://a.example.com:8080/x?y=1"));

            // A download is kept only when its name is MD5(upper-hex MD5 of its bytes).
            string name = Md5(Md5Bytes(FileBytes));
            // The name is lower-cased while Md5 returns upper hex, and the download is still
            // accepted, so the name check does not depend on case.
            string good = dir + "/" + name.ToLowerInvariant() + ".bin";
            Assert.Equal(good, YSWebNet.DownLoadWebFile(url + "file", good));
            Assert.Equal(good, YSWebNet.DownLoadWebFile(url + "other", good, false));   // already there and right

            string bad = dir + "/wrongname.bin";
            // The content does not match the name, so the result is null and no file is left at
            // bad.
            Assert.Null(YSWebNet.DownLoadWebFile(url + "file", bad));
            Assert.False(File.Exists(bad));
            // With false and no valid file present, the URL itself is returned instead of a local
            // path.
            Assert.Equal(url + "file", YSWebNet.DownLoadWebFile(url + "file", bad, false));
        }

        private static string Md5Bytes(byte[] data)
        {
            // BitConverter produces upper-case hex pairs joined by dashes, and the dashes are
            // removed here.
            using (MD5 md5 = MD5.Create()) return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "");
        }

        private static string Md5(string text)
        {
            return Md5Bytes(Encoding.UTF8.GetBytes(text));
        }
    }
}
