using DevHelper.Forms;
using DevHelper.Services;
using DevHelper.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DevHelper.Tests
{
    /// <summary>
    /// Starts the program once for all tests, as `mono DevHelper.exe` does: the central-server stand-in (visitor account
    /// seeded, app files from Dir/files), the settings pointed at it and at temporary folders and free ports, a browser
    /// script that records the URLs it is opened with, then MainForm shown on its own UI thread, which starts every
    /// service. Start returns once the home page has been opened.
    /// </summary>
    public static class AppHost
    {
        public static StandIn Server;
        public static string Dir;
        private static readonly object locker = new object();

        public static MainForm Form
        {
            get { Start(); return Program.Form; }
        }

        public static string Opened
        {
            get { string f = Path.Combine(Dir, "opened.txt"); return File.Exists(f) ? File.ReadAllText(f) : ""; }
        }

        public static void Start()
        {
            lock (locker)
            {
                if (Program.Form != null) return;
                Dir = Path.Combine(Path.GetTempPath(), "devhelper-tests-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Path.Combine(Dir, "www"));
                Directory.CreateDirectory(Path.Combine(Dir, "files", "99999990"));
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "www", "404.html"), Path.Combine(Dir, "www", "404.html"));
                Server = new StandIn("--user", "visitor:visitor:访客", "--files", Path.Combine(Dir, "files"));
                AppDomain.CurrentDomain.ProcessExit += (s, e) => Server.Dispose();
                DataCache.SER_URL = Server.Url;
                Win32.EEApi.ConverterUrl = Server.Url + "/converter";
                Constants.WorkDir = Path.Combine(Dir, "www");
                Constants.AppDir = Dir;
                Constants.Port = StandIn.FreePort();
                Constants.WsPort = StandIn.FreePort();
                string browser = Path.Combine(Dir, "browser.sh");
                File.WriteAllText(browser, "#!/bin/sh\necho \"$@\" >> '" + Path.Combine(Dir, "opened.txt") + "'\n");
                Process.Start("chmod", "+x " + browser).WaitForExit();
                UserConfigHelper.GetUserConfig().BrowserPath = browser;

                ManualResetEvent shown = new ManualResetEvent(false);
                Exception error = null;
                Thread ui = new Thread(() =>
                {
                    try
                    {
                        MainForm form = new MainForm();
                        form.Shown += (s, e) => shown.Set();
                        Program.Form = form;
                        Application.Run(form);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                        shown.Set();
                    }
                });
                ui.IsBackground = true;
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                shown.WaitOne(30000);
                if (error != null) throw error;
                for (int i = 0; i < 300 && OnUi(() => Program.Form.Visible); i++) Thread.Sleep(100);
            }
        }

        public static T OnUi<T>(Func<T> f)
        {
            return (T)Program.Form.Invoke(f);
        }

        /// <summary>One of MainForm's tray menu items, by field name.</summary>
        public static ToolStripItem Item(string field)
        {
            return (ToolStripItem)typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        /// <summary>The text of one of MainForm's tray menu items, by field name.</summary>
        public static string ItemText(string field)
        {
            ToolStripItem item = Item(field);
            return OnUi(() => item.Text);
        }

        /// <summary>Waits up to the given time for a condition.</summary>
        public static bool WaitFor(Func<bool> condition, int ms = 10000)
        {
            for (int i = 0; i < ms / 50; i++)
            {
                if (condition()) return true;
                Thread.Sleep(50);
            }
            return condition();
        }
    }
}
