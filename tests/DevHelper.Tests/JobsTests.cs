using DevHelper.Services;
using DevHelper.Threads;
using DevHelper.Utils;
using GarlaVan;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

namespace DevHelper.Tests
{
    /// <summary>
    /// The background jobs of the started program (AppHost): cloud clocks and batch e-mails of an account, saved on the
    /// central server and loaded when the page logs that account in, sent to a small SMTP listener on 127.0.0.1, the web
    /// app's files (app 99999990) and the restore of a deleted or edited one.
    /// </summary>
    public class JobsTests : IDisposable
    {
        /// <summary>
        /// Answers SMTP on a free port; each mail is recorded as its envelope lines and DATA. RCPT to an
        /// address starting with "bad" is refused with 550.
        /// </summary>
        private class Smtp : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system choose a free port, which Port reads back from LocalEndpoint
            /// once the listener has started.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            public readonly List<string> Mails = new List<string>();
            public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

            public Smtp()
            {
                listener.Start();
                // Connections are served one at a time. Stop in Dispose makes AcceptTcpClient
                // throw, and the empty catch then ends the thread.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            using (TcpClient c = listener.AcceptTcpClient())
                            {
                                Talk(c.GetStream());
                            }
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }

            private void Talk(NetworkStream s)
            {
                StreamReader r = new StreamReader(s, Encoding.ASCII);
                StreamWriter w = new StreamWriter(s, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                w.WriteLine("220 test");
                // mail collects the envelope lines (MAIL FROM, accepted RCPT TO) and then the DATA
                // lines, so one recorded mail holds both the envelope addresses and the message
                // text.
                string line, mail = "";
                while ((line = r.ReadLine()) != null)
                {
                    // Commands are matched upper-cased, so "rcpt to:<bad" is refused whatever its
                    // case, while the recorded line keeps its own case.
                    string cmd = line.ToUpperInvariant();
                    if (cmd.StartsWith("QUIT"))
                    {
                        w.WriteLine("221 bye");
                        return;
                    }
                    if (cmd.StartsWith("DATA"))
                    {
                        w.WriteLine("354 go on");
                        // The lone "." that ends DATA is not stored. After DATA, mail is reset, so
                        // the next message on the same connection starts empty.
                        while ((line = r.ReadLine()) != null && line != ".")
                        {
                            mail += line + "\n";
                        }
                        lock (Mails) Mails.Add(mail);
                        mail = "";
                    }
                    else if (cmd.StartsWith("RCPT TO:<BAD"))
                    {
                        w.WriteLine("550 no such user");
                        // The refused recipient skips the "250 ok" below and is not added to mail.
                        continue;
                    }
                    else if (!cmd.StartsWith("EHLO") && !cmd.StartsWith("HELO"))
                    {
                        mail += line + "\n";
                    }
                    // Every other command gets 250, including EHLO, HELO and MAIL FROM.
                    w.WriteLine("250 ok");
                }
            }

            public void Dispose()
            {
                listener.Stop();
            }
        }

        private readonly Smtp smtp = new Smtp();
        private readonly string files;
        private readonly string account = "jobs" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private string token;

        public JobsTests()
        {
            AppHost.Start();
            // These are static settings, so they point the program's mail sending at this test's
            // listener. Tests don't run in parallel, as AppHost's assembly attribute disables
            // that.
            EmailUtils.SmtpHost = "127.0.0.1";
            EmailUtils.SmtpPort = smtp.Port;
            files = Path.Combine(AppHost.Dir, "files", "99999990");
        }

        public void Dispose()
        {
            // Logs out on the local server only when this test logged the account in.
            if (token != null) ServerTests.Post("/api/logout", new { });
            smtp.Dispose();
        }

        /// <summary>
        /// Posts to the central server in a session of a new account of its own (another device of the user), the first
        /// call registering and logging it in; the answer's data.
        /// </summary>
        private JToken Post(string path, JObject para)
        {
            if (token == null)
            {
                Central("/api/reg", new JObject { { "account", account }, { "password", "pw" } });
                // The login's rtn.token is itself a JSON string, parsed again for access_token.
                // The registration's answer is not checked.
                token = (string)JObject.Parse((string)Central("/api/login", new JObject { { "account", account }, { "password", "pw" } })["token"])["access_token"];
            }
            return Central(path, para)["data"];
        }

        private JToken Central(string path, JObject para)
        {
            using (WebClient wc = new WebClient { Encoding = Encoding.UTF8 })
            {
                if (token != null) wc.Headers["token"] = token;
                // Sends the JObject's text as the body, adds the token header once logged in, and
                // returns the answer's rtn.
                return JObject.Parse(wc.UploadString(AppHost.Server.Url + path, para.ToString()))["rtn"];
            }
        }

        /// <summary>The page logs the account in on the program's local server, which loads its clocks and e-mails.</summary>
        private void LoginFromThePage()
        {
            // Fails the test unless the local server answers with code "000000".
            Assert.Equal("000000", (string)ServerTests.Post("/api/login", new { account, password = "pw" })["code"]);
        }

        private string[] Mails()
        {
            lock (smtp.Mails) return smtp.Mails.ToArray();
        }

        private static int Notices(string qq)
        {
            // Counts output lines that start with QQNOTICE and contain the given number, under the
            // lock on Output.
            lock (AppHost.Server.Output) return AppHost.Server.Output.Count(l => l.StartsWith("QQNOTICE") && l.Contains(qq));
        }

        [Fact]
        public void OneTimeClockFiresOnceWithMailAndQqNotice()
        {
            // execTime is 2500 past the current value of RenroTia.ConvertDateTimeToLong, so the
            // clock comes due shortly after the login below loads it.
            Post("/clock/save", new JObject { { "title", "standup" }, { "content", "go" }, { "email", "to@example.com" }, { "users", "10001" },
                { "cycle", "time" }, { "status", 1 }, { "execTime", RenroTia.ConvertDateTimeToLong() + 2500 } });
            LoginFromThePage();
            Assert.True(AppHost.WaitFor(() => Mails().Length > 0 && Notices("10001") > 0));
            // The extra wait gives a repeat firing time to show up before the test asserts exactly
            // one mail and one notice.
            Thread.Sleep(2000);

            // A one-time clock that has fired is expected to be saved back with status 3.
            Assert.Equal(3, (int)Post("/clock/all", new JObject()).Single(c => (string)c["title"] == "standup")["status"]);
            string mail = Assert.Single(Mails());
            Assert.Contains("<notice@127.0.0.1>", mail);
            Assert.Contains("<to@example.com>", mail);
            Assert.Equal(1, Notices("10001"));
        }

        [Fact]
        public void DueBatchMailIsSentAndSavedAndAFailureReachesThePages()
        {
            List<JObject> pushed = new List<JObject>();
            // This connection plays a page on the program's WebSocket port and collects every
            // message pushed to it.
            using (WebSocketSharp.WebSocket page = new WebSocketSharp.WebSocket("ws://127.0.0.1:" + Constants.WsPort + "/"))
            {
                page.OnMessage += (s, e) => { lock (pushed) pushed.Add(JObject.Parse(e.Data)); };
                page.Connect();
                long at = RenroTia.ConvertDateTimeToLong() + 2500;
                // The sender holds two "address----password" entries joined by ';', and either
                // address is accepted as the one used.
                Post("/email/save", new JObject { { "sender", "a@example.com----pa;b@example.com----pb" }, { "receiver", "r@example.com" },
                    { "etype", "qq" }, { "title", "weekly" }, { "content", "<b>hi</b>" }, { "status", 1 }, { "cycle", 0 }, { "execTime", at } });
                // Its receiver starts with "bad", which Smtp refuses with 550, so this mail's
                // failure is expected to be pushed to the page as email.batch.
                Post("/email/save", new JObject { { "sender", "a@example.com----pa" }, { "receiver", "bad@example.com" },
                    { "etype", "qq" }, { "title", "broken" }, { "content", "x" }, { "status", 1 }, { "cycle", 0 }, { "execTime", at } });
                // a stopped mail with cycles left is re-armed (saved back as status 1) while the check goes on
                Post("/email/save", new JObject { { "sender", "a@example.com----pa" }, { "receiver", "c@example.com" }, { "title", "later" },
                    { "status", 2 }, { "cycle", 2 }, { "execTime", at + 3600000 } });
                LoginFromThePage();
                Func<JObject> failure = () => { lock (pushed) return pushed.FirstOrDefault(m => (string)m.SelectToken("data.url") == "email.batch"); };
                // Waits until the good mail has been recorded and the failure has been pushed.
                Assert.True(AppHost.WaitFor(() => Mails().Length > 0 && failure() != null));
                Thread.Sleep(1000);

                string mail = Assert.Single(Mails());
                Assert.Contains("<r@example.com>", mail);
                Assert.True(mail.Contains("<a@example.com>") || mail.Contains("<b@example.com>"));
                // Titles and statuses in their saved order: both due mails end at 3, and the
                // re-armed mail is at 1.
                Assert.Equal(new[] { "weekly:3", "broken:3", "later:1" }, Post("/email/get", new JObject()).Select(e => e["title"] + ":" + e["status"]));
                Assert.Equal("ServerMessage", (string)failure()["event"]);
                // The pushed failure text starts with the failing mail's title.
                Assert.StartsWith("broken", (string)failure()["data"]["body"]);
            }
        }

        [Fact]
        public void JobsLoadNothingWithoutASession()
        {
            // The shared session is swapped for an empty token and empty cookies, then restored in
            // finally so later tests keep it. The test passes when both reflesh calls return
            // without throwing.
            UserToken token = DataCache.token;
            CookieCollection cookies = DataCache.UserCookieCollection;
            DataCache.token = new UserToken();
            DataCache.UserCookieCollection = new CookieCollection();
            try
            {
                ClockThread.Instance.reflesh();
                EmailBatchThread.Instance.reflesh();
            }
            finally
            {
                DataCache.token = token;
                DataCache.UserCookieCollection = cookies;
            }
        }

        /// <summary>
        /// Serves two files as app 99999990 (one stale in the web root, one missing) and loads the app; true when the
        /// callback found every file matching the server's.
        /// </summary>
        private bool LoadApp()
        {
            Directory.CreateDirectory(files + "/jobs/lib");
            File.WriteAllText(files + "/jobs/home.html", "<html>home</html>");
            File.WriteAllText(files + "/jobs/lib/a.js", "var a = 1;");
            Directory.CreateDirectory(Constants.WorkDir + "/jobs");
            // The web root gets a stale home.html to be overwritten, while lib/a.js is missing
            // there to be fetched.
            File.WriteAllText(Constants.WorkDir + "/jobs/home.html", "stale");
            // drops the file list cached at the start (none then), as its hour does
            ((IDictionary)typeof(ExtendAppLoadThread).GetField("FuncData", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Remove(99999990L);
            bool same = false;
            ManualResetEvent loaded = new ManualResetEvent(false);
            new ExtendAppLoadThread(99999990, () =>
            {
                // SameFiles is checked inside the callback, so a true result shows the files were
                // in place before the callback ran.
                same = SameFiles();
                loaded.Set();
            }).Start();
            Assert.True(loaded.WaitOne(15000));
            return same;
        }

        private bool SameFiles()
        {
            // Every served file must match the file at the same relative path under WorkDir. Extra
            // files in WorkDir are not checked.
            return Directory.GetFiles(files, "*", SearchOption.AllDirectories).All(f =>
                CommonUtils.GetMD5WithFilePath(f) == CommonUtils.GetMD5WithFilePath(Constants.WorkDir + f.Substring(files.Length)));
        }

        [Fact]
        public void AppFilesLandWithTheServersMd5BeforeTheCallback()
        {
            Assert.True(LoadApp());
        }

        [Fact]
        public void DeletedOrEditedWebFileIsRestored()
        {
            // LoadApp's result is not asserted here; it only puts the files in place.
            LoadApp();
            File.Delete(Constants.WorkDir + "/jobs/lib/a.js");
            File.AppendAllText(Constants.WorkDir + "/jobs/home.html", "edited");
            Assert.False(SameFiles());
            // Nothing in the test restores the files, so the background job has up to 20 seconds
            // to put back both the deleted and the edited file.
            Assert.True(AppHost.WaitFor(SameFiles, 20000));
        }
    }
}
