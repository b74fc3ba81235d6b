/*
 * Tests the program's browser bridge by acting as the page over a WebSocket on Constants.WsPort.
 * Page queues every incoming frame. Ask sends a cmd/data frame and waits for the answer whose url
 * names the command; Pushed waits for a ServerMessage event with a given url. The tests cover
 * clipboard, wallpaper, chat, calls from the program into the page, the netool request store and
 * sender, app downloads, and pushes caused by the tray or the central server. Some tests start
 * their own HttpListener on a FreePort to see exactly what the program sends.
 */
using DevHelper.Services;
using DevHelper.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Xunit;

namespace DevHelper.Tests
{
    /// <summary>
    /// The browser bridge, with a WebSocket client as the page on the running program (AppHost).
    /// </summary>
    public class WebSocketTests
    {
        public WebSocketTests()
        {
            AppHost.Start();
        }

        /// <summary>A browser page connected to the program's WebSocket server.</summary>
        private class Page : IDisposable
        {
            private readonly WebSocketSharp.WebSocket ws;
            /// <summary>
            /// Filled from WebSocketSharp's receive thread and drained by the test thread;
            /// BlockingCollection makes this hand-off thread-safe.
            /// </summary>
            private readonly BlockingCollection<JObject> inbox = new BlockingCollection<JObject>();

            public Page()
            {
                ws = new WebSocketSharp.WebSocket("ws://127.0.0.1:" + Constants.WsPort + "/");
                ws.OnMessage += (s, e) => inbox.Add(JObject.Parse(e.Data));
                ws.Connect();
                // one answered command, so the server has registered this page before anything is pushed to it
                Ask("netool.httpget", "none", "netool.httpget");
            }

            public void Send(JObject frame)
            {
                ws.Send(frame.ToString());
            }

            public JObject Next(Func<JObject, bool> match)
            {
                JObject m;
                // Non-matching frames are taken and dropped. The 20 s limit applies to each wait,
                // so the timeout fires only after 20 s with no frame at all.
                while (inbox.TryTake(out m, 20000))
                {
                    if (match(m)) return m;
                }
                throw new TimeoutException("no matching message");
            }

            /// <summary>Sends page command cmd and returns the answer whose url is answerUrl.</summary>
            public JObject Ask(string cmd, string data, string answerUrl)
            {
                Send(new JObject { { "cmd", cmd }, { "data", data } });
                // Answers are matched on url, which can differ from the command sent: sys.copy,
                // for example, is answered as sys.clipboard.
                return Next(m => (string)m["url"] == answerUrl);
            }

            public JObject Pushed(string url)
            {
                // Pushes arrive as an event named "ServerMessage" whose url sits inside data, not
                // at the top level.
                return Next(m => (string)m["event"] == "ServerMessage" && (string)m["data"]["url"] == url);
            }

            public void Dispose()
            {
                ws.Close();
            }
        }

        [Fact]
        public void SysCopyPutsTextOnClipboardAndAnswers()
        {
            using (Page page = new Page())
            {
                // The data is URL-decoded before copying, so "hello%20page" becomes "hello page"
                // on the clipboard.
                Assert.Equal("复制成功", (string)page.Ask("sys.copy", "hello%20page", "sys.clipboard")["flag"]);
                Assert.Equal("hello page", AppHost.OnUi(() => Clipboard.GetText()));
            }
        }

        [Fact]
        public void WallpaperUnderLibYxosChangesBackgroundAndIsSaved()
        {
            string dir = Path.Combine(Constants.WorkDir, "lib", "yxos");
            Directory.CreateDirectory(dir);
            using (Bitmap bmp = new Bitmap(37, 23)) bmp.Save(Path.Combine(dir, "wp.png"));
            using (Page page = new Page())
            {
                page.Send(new JObject { { "cmd", "sys.wallpager" }, { "data", "http://127.0.0.1:" + Constants.Port + "/lib/yxos/wp.png" } });
                Assert.True(AppHost.WaitFor(() => AppHost.OnUi(() => Program.Form.BackgroundImage != null && Program.Form.BackgroundImage.Width == 37)));
                JObject saved = JObject.Parse(File.ReadAllText(Path.Combine(Constants.AppDir, "userData", "config.json")));
                // The saved config keeps only the path under the server root, not the full URL
                // that was sent.
                Assert.Equal("/lib/yxos/wp.png", (string)saved["Wallpager"]);
            }
        }

        [Fact]
        public void PcChatAnswersWsChat()
        {
            using (Page page = new Page())
            {
                Assert.Contains("hi there", (string)page.Ask("pc.chat", "hi there", "ws.chat")["flag"]);
            }
        }

        [Fact]
        public void CallJsMethodHandsThePagesAnswerToTheCallback()
        {
            using (Page page = new Page())
            {
                string got = null;
                ManualResetEvent done = new ManualResetEvent(false);
                // The program sends the page a frame with call, arg and a generated id; the page's
                // reply must echo that id for the callback to get the result.
                WebSocketServer.Instance.CallJsMethod("test.open", "111", r => { got = r; done.Set(); });
                JObject call = page.Next(m => (string)m["call"] == "test.open");
                Assert.Equal("111", (string)call["arg"]);
                page.Send(new JObject { { "id", call["id"] }, { "result", "opened" } });
                Assert.True(done.WaitOne(10000));
                Assert.Equal("opened", got);
            }
        }

        private static string SaveData(string id, JObject req)
        {
            // Two levels of encoding: the request JSON becomes content, then the whole id/content
            // object is encoded again. A "{" becomes "%7b" first and "%257b" after the second
            // pass.
            string content = HttpUtility.UrlEncode(req.ToString());
            return HttpUtility.UrlEncode(new JObject { { "id", id }, { "content", content } }.ToString());
        }

        [Fact]
        public void NetoolKeepsListsReadsAndDeletesRequests()
        {
            using (Page page = new Page())
            {
                // httpsave before any httplist, on a fresh start
                JObject req = new JObject { { "method", "GET" }, { "url", "http://127.0.0.1:1/a" } };
                Assert.Equal("success", (string)page.Ask("netool.httpsave", SaveData("r1", req), "netool.httpsave")["flag"]);
                // The list comes back as a JSON array serialized into the flag string.
                JArray list = JArray.Parse((string)page.Ask("netool.httplist", "", "netool.httplist")["flag"]);
                Assert.Equal("http://127.0.0.1:1/a", (string)list.Single(i => (string)i["id"] == "r1")["url"]);
                string stored = (string)page.Ask("netool.httpget", "r1", "netool.httpget")["flag"];
                // httpget returns the stored content still URL-encoded, so it is decoded before
                // parsing.
                Assert.Equal("GET", (string)JObject.Parse(HttpUtility.UrlDecode(stored))["method"]);
                Assert.Equal("success", (string)page.Ask("netool.httpdel", "r1", "netool.httpdel")["flag"]);
                // After deletion httpget answers with an empty flag rather than an error.
                Assert.Equal("", (string)page.Ask("netool.httpget", "r1", "netool.httpget")["flag"]);
                Assert.DoesNotContain("r1", (string)page.Ask("netool.httplist", "", "netool.httplist")["flag"]);
            }
        }

        [Theory]
        [InlineData("GET", "none")]
        [InlineData("POST", "form")]
        [InlineData("POST", "data")]
        [InlineData("POST", "raw")]
        public void NetoolHttpreqSendsBodyHeadersAndCookies(string method, string bodyType)
        {
            HttpListener listener = new HttpListener();
            int port = StandIn.FreePort();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                // Echoes method|content type|cookie|X-Test|body.
                HttpListenerContext c = listener.GetContext();
                string body = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
                byte[] b = Encoding.UTF8.GetBytes(string.Join("|", c.Request.HttpMethod, c.Request.ContentType,
                    c.Request.Headers["Cookie"], c.Request.Headers["X-Test"], body));
                c.Response.OutputStream.Write(b, 0, b.Length);
                c.Response.Close();
            }) { IsBackground = true }.Start();
            try
            {
                JObject header = new JObject { { "X-Test", "t1" } };
                if (bodyType == "raw") header.Add("Content-Type", "application/json");
                // Both body and bodystr are stored, and bodyType decides which one is sent: form
                // and data use body, raw uses bodystr, none sends nothing.
                JObject req = new JObject { { "method", method }, { "url", "http://127.0.0.1:" + port + "/echo" }, { "bodyType", bodyType },
                    { "body", new JObject { { "a", "1" }, { "b", "2" } } }, { "bodystr", "{\"k\":\"v\"}" },
                    { "cookie", new JObject { { "c", "9" } } }, { "header", header } };
                using (Page page = new Page())
                {
                    Assert.Equal("success", (string)page.Ask("netool.httpsave", SaveData("q" + bodyType, req), "netool.httpsave")["flag"]);
                    // httpreq runs the stored request by its id; the answer gives the status text
                    // in rtnCode and the response body in html.
                    JObject answer = JObject.Parse((string)page.Ask("netool.httpreq", "q" + bodyType, "netool.httpreq")["flag"]);
                    Assert.Equal("OK", (string)answer["rtnCode"]);
                    // Splitting into at most 5 parts keeps any '|' inside the body in the last
                    // part.
                    string[] echo = ((string)answer["html"]).Split(new[] { '|' }, 5);
                    Assert.Equal(method, echo[0]);
                    // StartsWith allows other cookies to follow c=9.
                    Assert.StartsWith("c=9", echo[2]);
                    Assert.Equal("t1", echo[3]);
                    // Only the multipart "data" case has a boundary in its content type. For GET
                    // the content type is empty, which gives null here.
                    string boundary = echo[1].Contains("boundary=") ? echo[1].Substring(echo[1].IndexOf("boundary=") + 9) : null;
                    // The form body keeps a trailing "&" after the last pair. The multipart body
                    // ends with the closing "--" boundary and CRLF.
                    string expected = bodyType == "form" ? "a=1&b=2&" : bodyType == "raw" ? "{\"k\":\"v\"}" : bodyType == "none" ? ""
                        : "--" + boundary + "\r\nContent-Disposition: form-data; name=\"a\"\r\n\r\n1\r\n--" + boundary
                        + "\r\nContent-Disposition: form-data; name=\"b\"\r\n\r\n2\r\n--" + boundary + "--\r\n";
                    Assert.Equal(expected, echo[4]);
                    if (bodyType == "raw") Assert.Equal("application/json", echo[1]);
                }
            }
            finally
            {
                // Closing in finally frees the port even when an assertion fails before the
                // request arrives.
                listener.Close();
            }
        }

        [Fact]
        public void AppOpenDownloadsTheAppsFilesAndAnswersOkOrNo()
        {
            // Files under AppHost.Dir/files/7 are what the central server offers for app 7.
            Directory.CreateDirectory(Path.Combine(AppHost.Dir, "files", "7"));
            File.WriteAllText(Path.Combine(AppHost.Dir, "files", "7", "app7.html"), "app seven");
            using (Page page = new Page())
            {
                JObject answer = page.Ask("app.open", "7", "app.open");
                Assert.Equal("ok", (string)answer["flag"]);
                Assert.Equal(7, (long)answer["head"]["appId"]);
                // app.open copies the app's files into WorkDir and answers ok with the appId in
                // head.
                Assert.Equal("app seven", File.ReadAllText(Path.Combine(Constants.WorkDir, "app7.html")));
                // the file list is kept for a while: a file gone from the server since then fails to download
                File.Delete(Path.Combine(AppHost.Dir, "files", "7", "app7.html"));
                File.Delete(Path.Combine(Constants.WorkDir, "app7.html"));
                Assert.Equal("no", (string)page.Ask("app.open", "7", "app.open")["flag"]);
            }
        }

        [Fact]
        public void TrayUserItemOfVisitorPushesReqlogin()
        {
            // The tray item pushes reqlogin only while the logged-in user is a visitor, so the
            // test waits for that state.
            Assert.True(AppHost.WaitFor(() => DataCache.loginUser != null && DataCache.loginUser.visitor));
            // user_tool is a private field of MainForm, so it is fetched by reflection from
            // Program.Form.
            ToolStripMenuItem item = (ToolStripMenuItem)typeof(Forms.MainForm)
                .GetField("user_tool", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Program.Form);
            using (Page page = new Page())
            {
                // BeginInvoke rather than OnUi: the click opens a modal message box, and a
                // blocking call would not return until it closed.
                Program.Form.BeginInvoke(new MethodInvoker(item.PerformClick));
                Assert.Equal("reqlogin", (string)page.Pushed("sys.reqlogin")["data"]["flag"]);
            }
            // Closes the "log in in the browser" message box the click shows.
            Assert.True(AppHost.WaitFor(() => AppHost.OnUi(() =>
            {
                // Any modal form at this point is that message box; the wait succeeds once one has
                // been found and closed.
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (box != null) box.Close();
                return box != null;
            })));
        }

        [Fact]
        public void SecondLoginOfTheAccountKicksThePageOut()
        {
            Assert.True(AppHost.WaitFor(() => DataCache.token.access_token != null));
            // Counts central-server log lines that record a WebSocket opened by the visitor
            // account, read under the Output lock.
            Func<int> opened = () => { lock (AppHost.Server.Output) return AppHost.Server.Output.Count(l => l.StartsWith("WS open") && l.EndsWith("account=visitor")); };
            int before = opened();
            using (Page page = new Page())
            {
                // Opens the program's own socket to the central server; the count rising shows it
                // has connected.
                new DevHelper.WebSocket.InnerWsSocket().open();
                Assert.True(AppHost.WaitFor(() => opened() > before));
                string login;
                using (WebClient wc = new WebClient())
                {
                    wc.Headers["Content-Type"] = "application/json";
                    login = wc.UploadString(AppHost.Server.Url + "/api/login", "{\"account\":\"visitor\",\"password\":\"visitor\"}");
                }
                // rtn.token is itself a JSON string, so it is parsed a second time to reach
                // access_token.
                string token = (string)JObject.Parse((string)JObject.Parse(login)["rtn"]["token"])["access_token"];
                using (WebSocketSharp.WebSocket other = new WebSocketSharp.WebSocket(AppHost.Server.Url.Replace("http:", "ws:") + "/ws?token=" + token))
                {
                    other.Connect();
                    // A second socket for the same account makes the server push user.kickout with
                    // flag "1" to the page.
                    Assert.Equal("1", (string)page.Pushed("user.kickout")["data"]["flag"]);
                }
            }
        }
    }
}
