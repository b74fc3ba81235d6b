/*
 * Runs the suite's startup window and tray icon, shown as a small always-on-top splash while the
 * suite loads. On load it sets the background image and asks the server for its time, then starts
 * three UI timers. The load timer fires once and starts the background services and the extension
 * loader. The loader's callback sets a shared flag, which the start timer polls; once the flag is
 * set it opens the home page in a browser and hides the splash. After that a one-second timer
 * advances the tray clock, and a half-second timer reloads changed files one at a time from
 * DataCache.FileChangQueue.
 */
using CCWin;
using DevHelper.Common;
using DevHelper.http;
using DevHelper.Properties;
using DevHelper.Services;
using DevHelper.Threads;
using DevHelper.Utils;
using DevHelper.Win32;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using GarlaVan;
using Timer = System.Windows.Forms.Timer;

namespace DevHelper.Forms
{
    public partial class MainForm : CCWin.Skin_DevExpress
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger("LogFileAppender");
        /// <summary>
        /// 配置文件根目录
        /// </summary>
        public readonly static string BaseDir = Application.StartupPath;
        /// <summary>
        /// One settings window is shared for the whole process, so wallpaper changes also update
        /// its background.
        /// </summary>
        private static SettingForm setForm = new SettingForm();
        /// <summary>
        /// Server time in whole seconds since the Unix epoch; stays 0 until the /api/time request
        /// succeeds, and Showls_timer_Tick adds one each second.
        /// </summary>
        private static long serverTime = 0;
        /// <summary>
        /// Handoff flag between the extension loader's callback thread and StartTimer_Tick; it is
        /// set to true once and cleared when the home page opens.
        /// </summary>
        private static bool loaded = false;
        /// <summary>
        /// Makes sure DACoreApi.StartCk runs only once, even if the loader callback fires more than
        /// once.
        /// </summary>
        private static bool startcked = false;
        /// <summary>
        /// True while one changed file is being reloaded, so FileckTimer_Tick does not start a
        /// second reload before the first callback clears it.
        /// </summary>
        private static bool reloadFile = false;
        /// <summary>
        /// OpenHome rebuilds this value every time it runs, so this initial value only lasts until
        /// the home page is first opened.
        /// </summary>
        public static string APP_URL = "http://bgsq/";
        public CDD dd = new CDD();

        /// <summary>
        /// Shown in the tray menu title and passed to the updater as the current version to compare
        /// against.
        /// </summary>
        private static double AppVersion = 1.4;
        private static string AppName = "DevHelper";
        private static string AppTitle = "办公神器";
        public static string updatexml = Application.StartupPath + "\\update.xml";
        public MainForm()
        {
            InitializeComponent();
        }
        private Timer loadTimer = new Timer();
        private Timer startTimer = new Timer();
        private Timer fileckTimer = new Timer();
        private void MainForm_Load(object sender, EventArgs e)
        {
            // With AppVersion 1.4 the disabled header item reads the title followed by " v1.4".
            办公神器vToolStripMenuItem.Text = AppTitle + " v" + AppVersion;
            DACoreApi.CheckApp(Process.GetCurrentProcess().MainModule.FileName, Constants.u8841562);
            try
            {
                // If no wallpaper is saved, the default image under Constants.WorkDir is used; a
                // missing or unreadable file leaves the designer colours, because the catch
                // ignores the error.
                string wp = UserConfigHelper.GetUserConfig().Wallpager;
                if (wp == null)
                {
                    wp = "/content/images/in_top_bj1.jpg";
                }
                Image img = Image.FromFile(Constants.WorkDir + wp);
                this.BackgroundImage = img;
                panel1.BackgroundImage = img;

                setForm.BackgroundImage = img;
            }
            catch { }
            // Starts the server-time request before any timer, so the clock can hold a real value
            // by the time InitApplication starts it.
            showLocalServerTime();

            startTimer.Tick += StartTimer_Tick;
            // Polls every 100 ms for the loader's completion flag and stops itself once the home
            // page has been opened.
            startTimer.Interval = 100;
            startTimer.Start();


            loadTimer.Tick += LoadTimer_Tick;
            // A one-shot timer that lets the form finish loading and appear before the heavier
            // startup in InitApplication runs.
            loadTimer.Interval = 100;
            loadTimer.Start();


            fileckTimer.Tick += FileckTimer_Tick;
            fileckTimer.Interval = 500;
            fileckTimer.Start();

            // Starts the update check against update.xml next to the executable, passing AppName
            // and AppVersion; a background thread then polls GalveRio.CheckUpdateEnd every
            // 200 ms and exits once it returns true.
            CheckUpdate();
        }

        private void CheckUpdate()
        {
            GalveRio.SetParentForm(this);
            GalveRio.StartCheckUpdate(updatexml, AppName, AppVersion, false);
            ThreadPool.QueueUserWorkItem(a =>
            {
                while (true)
                {
                    if (GalveRio.CheckUpdateEnd())
                    {
                        break;
                    }
                    Thread.Sleep(200);
                }

            });
        }
        /// <summary>
        /// Shows the logged-in user's name on the tray item; visitors and a missing user both get
        /// the "log in now" text, which user_tool_Click reacts to.
        /// </summary>
        public void SetLoginUser()
        {
            if (DataCache.loginUser != null)
            {
                if (!DataCache.loginUser.visitor)
                {
                    user_tool.Text = DataCache.loginUser.name;
                }
                else
                {
                    user_tool.Text = "立即登录";
                }
            }
            else
            {
                user_tool.Text = "立即登录";
            }
        }
        void StartTimer_Tick(object sender, EventArgs e)
        {
            if (loaded)
            {
                // Clears the flag before opening the home page so a later tick cannot open it a
                // second time before the timer stops.
                loaded = false;
                OpenHome();
                startTimer.Stop();
                startTimer.Dispose();
            }
        }
        void LoadTimer_Tick(object sender, EventArgs e)
        {

            // Stops and disposes the timer before doing any work, so InitApplication runs exactly
            // once.
            loadTimer.Stop();
            loadTimer.Dispose();
            InitApplication();



        }
        public void OpenHome()
        {
            if (UserConfigHelper.GetUserConfig().SingleWindow)
            {
                APP_URL =
                   string.Format("http://{0}{1}/?{0}{1}", Constants.Domain, Constants.Port == 80 ? "" : ":" + Constants.Port.ToString());
            }
            else
            {
                APP_URL =
                    string.Format("http://{0}{1}/", Constants.Domain,Constants.Port == 80 ? "" : ":" + Constants.Port.ToString());
            }
            if (!UserConfigHelper.GetUserConfig().UseDefBrowser && !string.IsNullOrWhiteSpace(UserConfigHelper.GetUserConfig().BrowserPath))
            {
                WinApi.ShellExecute(IntPtr.Zero, "open", UserConfigHelper.GetUserConfig().BrowserPath, APP_URL, null, WinApi.ShowWindowCommands.SW_SHOWNORMAL);
            }
            else
            {
                Process.Start(APP_URL);
            }
            skinLabel1.Visible = false;
            this.Hide();
        }
        public void InitApplication()
        {
            // When no browser path is saved, Chrome is looked for first under Program Files (x86),
            // then under local app data, then beside Google Update's registered path. The path
            // found is saved in the user config for OpenHome to use.
            if (string.IsNullOrWhiteSpace(UserConfigHelper.GetUserConfig().BrowserPath))
            {
                string chromepath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\Google\\Chrome\\Application\\chrome.exe";
                if (!File.Exists(chromepath))
                {
                    chromepath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Google\\Chrome\\Application\\chrome.exe";
                    if (!File.Exists(chromepath))
                    {
                        Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Google\Update");
                        if (rk != null)
                        {
                            chromepath = CommonUtils.ObjectToString(rk.GetValue("path"));
                            if (chromepath != null)
                            {
                                // Cuts the updater path at "\Update" and appends the Chrome
                                // executable. For example, "D:\G\Google\Update\GoogleUpdate.exe"
                                // becomes "D:\G\Google\Chrome\Application\chrome.exe". A result
                                // that does not exist becomes an empty string.
                                chromepath = chromepath.Substring(0, chromepath.IndexOf("\\Update")) + "\\Chrome\\Application\\chrome.exe";
                                if (!File.Exists(chromepath))
                                {
                                    chromepath = "";
                                }
                            }
                        }
                    }
                }
                UserConfigHelper.GetUserConfig().BrowserPath = chromepath;
            }
            ClockThread.Instance.Start();

            ServiceMoniterThread.Instance.Start();
            EmailBatchThread.Instance.Start();

            showls_timer.Tick += Showls_timer_Tick;
            // Starts the one-second clock only after the service threads, so the tray time starts
            // counting from here.
            showls_timer.Start();


            // The callback runs when the extension load finishes. It sets the flag that
            // StartTimer_Tick polls and starts DACoreApi.StartCk the first time only.
            ExtendAppLoadThread loadThread = new ExtendAppLoadThread(99999990, () =>
            {
                loaded = true;
                if (!startcked)
                {
                    startcked = true;
                    DACoreApi.StartCk();
                }
            });
            loadThread.Start();


            // Checks five times at 500 ms intervals, about 2.5 seconds in all, for a login user
            // and refreshes the tray label each time one is present.
            ThreadPool.QueueUserWorkItem(a =>
            {
                int max = 5;
                while (max > 0)
                {
                    if (DataCache.loginUser != null)
                    {
                        Program.Form.SetLoginUser();
                    }
                    max--;
                    Thread.Sleep(500);
                }
            });

            ThreadPool.QueueUserWorkItem(a =>
            {
                while (true)
                {
                    Thread.Sleep(500);
                }
            });





        }

        /// <summary>
        /// Sends a "user.kickout" ServerMessage with flag "1" and empty body and head to the
        /// connected browser clients over the local WebSocket server.
        /// </summary>
        public void ExitBrowser()
        {
            JObject json = new JObject();
            json.Add("url", "user.kickout");
            json.Add("flag", "1");
            json.Add("body", null);
            json.Add("head", null);
            WebSocketServer.Instance.PushToClient("ServerMessage", json.ToString(Formatting.None));






        }
        public void SetWallpager(string image)
        {


            image = image.Substring(image.IndexOf("/lib/yxos"));
            if (File.Exists(Constants.WorkDir + image))
            {
                Image img = Image.FromFile(Constants.WorkDir + image);
                Image old = this.BackgroundImage;
                this.BackgroundImage = img;
                setForm.BackgroundImage = img;
                panel1.BackgroundImage = img;
                //释放上一张壁纸及其文件
                if (old != null) old.Dispose();
                UserConfigHelper.GetUserConfig().Wallpager = image;
                UserConfigHelper.SaveUserConfig();
            }
        }
        void CallJsMethod()
        {
            WebSocketServer.Instance.CallJsMethod("test.open", "111", new JsCallResultDelegate(open));
            WebSocketServer.Instance.CallJsMethod("test.xxx", "333", new JsCallResultDelegate(xxx));

        }
        /// <summary>
        /// Gets the result of a JavaScript call on a socket thread and shows it through
        /// BeginInvoke, so the message box opens on the UI thread.
        /// </summary>
        public void open(string data)
        {
            Console.WriteLine("调用js方法【open】返回的值：" + data);
            this.BeginInvoke(new MethodInvoker(() =>
            {

                MessageBox.Show(this, data, "open");

            }));
        }
        public void xxx(string data)
        {
            Console.WriteLine("调用js方法【xxx】返回的值：" + data);
            this.BeginInvoke(new MethodInvoker(() =>
            {

                MessageBox.Show(this, data, "xxx");

            }));
        }

        public void Reflush()
        {



        }
        private void showLocalServerTime()
        {
            ThreadPool.QueueUserWorkItem(ax =>
            {
                // Runs on a pool thread with 15-second timeouts. On failure serverTime keeps its
                // current value.
                HttpResponse res= HttpHelper.Post("/api/time", null, 15000, 15000);
                if (res.response.success)
                {
                    serverTime = CommonUtils.ObjectToLong(res.response.rtn["data"]);
                    // The server returns milliseconds. Integer division turns 1700000000123 into
                    // 1700000000 seconds, which matches the one-second tick.
                    serverTime /= 1000;
                }
            });
        }
        void Showls_timer_Tick(object sender, EventArgs e)
        {
            serverTime += 1;
            // Counts locally instead of asking the server again, so the display can drift from the
            // server over long periods. RenroTia.FromUnixTime takes milliseconds and gives UTC,
            // shown in the user's local time.
            服务器时间ToolStripMenuItem.Text = RenroTia.FromUnixTime(serverTime * 1000).ToLocalTime().ToString("MM-dd HH:mm:ss");
        }

        private void 系统设置ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            setForm.ShowWindow(this);

        }

        private void 打开主页ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.OpenHome();

        }

        private void 结束神器ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Ends the whole process rather than just closing the form, as the FormClosing handler
            // also does.
            CommonUtils.KillSelf();
        }

        private void 打开内置窗口ToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            CommonUtils.KillSelf();
        }

        private void 官网ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://home.officesuite.example");
        }

        private void 简易引擎JSToolStripMenuItem_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://js.officesuite.example");
        }

        private void 简易引擎JavaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("http://java.officesuite.example");
        }

        private void user_tool_Click(object sender, EventArgs e)
        {
            // Only visitor users are asked to log in. The browser home page is sent "sys.reqlogin"
            // and the user is told to log in there; with no user at all the click does nothing.
            if (DataCache.loginUser != null && DataCache.loginUser.visitor)
            {
                JObject json = new JObject();
                json.Add("url", "sys.reqlogin");
                json.Add("flag", "reqlogin");
                json.Add("body", null);
                WebSocketServer.Instance.PushToClient("ServerMessage", json.ToString(Formatting.None));
                MessageBox.Show(this, "请在浏览器主页中进入登录");
            }
        }
        private void FileckTimer_Tick(object sender, EventArgs e)
        {
            if (DataCache.FileChangQueue.Count > 0)
            {
                // Waits until more than 3000 has passed on RenroTia's clock since
                // ExtendAppLoadThread.loadedtime, and until no reload is pending. Each tick takes
                // one queued path, so a burst of changes is handled one file at a time every 500
                // ms.
                if (RenroTia.ConvertDateTimeToLong() - ExtendAppLoadThread.loadedtime > 3000 && !reloadFile)
                {
                    reloadFile = true;
                    try
                    {
                        ExtendAppLoadThread.GetFuncFileDataByPath(DevHelper.Services.DataCache.FileChangQueue.Dequeue(), () =>
                        {

                            // Clearing the guard in the completion callback lets the next tick
                            // take the next queued file.
                            reloadFile = false;
                        });
                    }
                    catch (Exception ex)
                    {
                        // The callback never comes after an error: clear the guard here too.
                        Logger.Error("恢复文件失败：" + ex.Message, ex);
                        reloadFile = false;
                    }

                }
            }
        }

        #region Windows窗体设计器生成的代码

        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // Any exception thrown while disposing is swallowed, so closing the form always
            // finishes.
            try
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }
            catch
            {

            }
        }
        private Panel panel1;
     
        /// <summary>
        /// Its 1000 ms interval is what makes each tick count as one second of server time.
        /// </summary>
        private Timer showls_timer;
        /// <summary>
        /// The tray icon holds the context menu; after OpenHome hides the splash, that menu is the
        /// main way to reach these features.
        /// </summary>
        private NotifyIcon notifyIcon1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem 打开主页ToolStripMenuItem;
        private ToolStripMenuItem 系统设置ToolStripMenuItem;
        private ToolStripMenuItem 结束神器ToolStripMenuItem;
        private CCWin.SkinControl.SkinLabel skinLabel1;
        private ToolStripMenuItem 链接相关主页ToolStripMenuItem;
        private ToolStripMenuItem 官网ToolStripMenuItem;
        private ToolStripMenuItem 简易引擎JSToolStripMenuItem;
        private ToolStripMenuItem 简易引擎JavaToolStripMenuItem;
        private ToolStripMenuItem 办公神器vToolStripMenuItem;
        /// <summary>
        /// Its text changes at runtime through SetLoginUser, and its click starts the browser login
        /// for visitors.
        /// </summary>
        private ToolStripMenuItem user_tool;
        /// <summary>
        /// Its text is replaced every second with the server clock in "MM-dd HH:mm:ss" format.
        /// </summary>
        private ToolStripMenuItem 服务器时间ToolStripMenuItem;
        #region
        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.panel1 = new System.Windows.Forms.Panel();
            this.skinLabel1 = new CCWin.SkinControl.SkinLabel();
            this.showls_timer = new System.Windows.Forms.Timer(this.components);
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.办公神器vToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.服务器时间ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.user_tool = new System.Windows.Forms.ToolStripMenuItem();
            this.打开主页ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.系统设置ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.链接相关主页ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.官网ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.简易引擎JSToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.简易引擎JavaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.结束神器ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panel1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Gainsboro;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.skinLabel1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(4, 34);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(292, 72);
            this.panel1.TabIndex = 0;
            // 
            // skinLabel1
            // 
            this.skinLabel1.AutoSize = true;
            this.skinLabel1.BackColor = System.Drawing.Color.Transparent;
            this.skinLabel1.BorderColor = System.Drawing.Color.White;
            this.skinLabel1.Font = new System.Drawing.Font("微软雅黑", 10F);
            this.skinLabel1.Location = new System.Drawing.Point(6, 6);
            this.skinLabel1.Name = "skinLabel1";
            this.skinLabel1.Size = new System.Drawing.Size(289, 60);
            this.skinLabel1.TabIndex = 0;
            this.skinLabel1.Text = "正在启动中...\r\n如果是首次加载，则需要一定时间加载资源，\r\n请耐心等待...";
            // 
            // showls_timer
            // 
            this.showls_timer.Interval = 1000;
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.notifyIcon1.BalloonTipText = "欢迎使用办公神器";
            this.notifyIcon1.BalloonTipTitle = "办公神器";
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "办公神器";
            this.notifyIcon1.Visible = true;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.办公神器vToolStripMenuItem,
            this.服务器时间ToolStripMenuItem,
            this.user_tool,
            this.打开主页ToolStripMenuItem,
            this.系统设置ToolStripMenuItem,
            this.链接相关主页ToolStripMenuItem,
            this.结束神器ToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(181, 180);
            // 
            // 办公神器vToolStripMenuItem
            // 
            this.办公神器vToolStripMenuItem.Enabled = false;
            this.办公神器vToolStripMenuItem.Image = global::DevHelper.Properties.Resources.ddd221;
            this.办公神器vToolStripMenuItem.Name = "办公神器vToolStripMenuItem";
            this.办公神器vToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.办公神器vToolStripMenuItem.Text = "办公神器v";
            // 
            // 服务器时间ToolStripMenuItem
            // 
            this.服务器时间ToolStripMenuItem.Image = global::DevHelper.Properties.Resources.time_clock;
            this.服务器时间ToolStripMenuItem.Name = "服务器时间ToolStripMenuItem";
            this.服务器时间ToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.服务器时间ToolStripMenuItem.Text = "服务器时间";
            // 
            // user_tool
            // 
            this.user_tool.Image = global::DevHelper.Properties.Resources.user_friend;
            this.user_tool.Name = "user_tool";
            this.user_tool.Size = new System.Drawing.Size(180, 22);
            this.user_tool.Text = "立即登录";
            this.user_tool.Click += new System.EventHandler(this.user_tool_Click);
            // 
            // 打开主页ToolStripMenuItem
            // 
            this.打开主页ToolStripMenuItem.Image = global::DevHelper.Properties.Resources.home;
            this.打开主页ToolStripMenuItem.Name = "打开主页ToolStripMenuItem";
            this.打开主页ToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F3;
            this.打开主页ToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.打开主页ToolStripMenuItem.Text = "打开主页";
            this.打开主页ToolStripMenuItem.Click += new System.EventHandler(this.打开主页ToolStripMenuItem_Click);
            // 
            // 系统设置ToolStripMenuItem
            // 
            this.系统设置ToolStripMenuItem.Image = global::DevHelper.Properties.Resources.options_2;
            this.系统设置ToolStripMenuItem.Name = "系统设置ToolStripMenuItem";
            this.系统设置ToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.系统设置ToolStripMenuItem.Text = "设置参数";
            this.系统设置ToolStripMenuItem.Click += new System.EventHandler(this.系统设置ToolStripMenuItem_Click);
            // 
            // 链接相关主页ToolStripMenuItem
            // 
            this.链接相关主页ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.官网ToolStripMenuItem,
            this.简易引擎JSToolStripMenuItem,
            this.简易引擎JavaToolStripMenuItem});
            this.链接相关主页ToolStripMenuItem.Image = global::DevHelper.Properties.Resources.flag_mark_green;
            this.链接相关主页ToolStripMenuItem.Name = "链接相关主页ToolStripMenuItem";
            this.链接相关主页ToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.链接相关主页ToolStripMenuItem.Text = "相关官网";
            // 
            // 官网ToolStripMenuItem
            // 
            this.官网ToolStripMenuItem.Name = "官网ToolStripMenuItem";
            this.官网ToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.官网ToolStripMenuItem.Text = "办公神器官网";
            this.官网ToolStripMenuItem.Click += new System.EventHandler(this.官网ToolStripMenuItem_Click);
            // 
            // 简易引擎JSToolStripMenuItem
            // 
            this.简易引擎JSToolStripMenuItem.Name = "简易引擎JSToolStripMenuItem";
            this.简易引擎JSToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.简易引擎JSToolStripMenuItem.Text = "简易小程序(Js)";
            this.简易引擎JSToolStripMenuItem.Click += new System.EventHandler(this.简易引擎JSToolStripMenuItem_Click);
            // 
            // 简易引擎JavaToolStripMenuItem
            // 
            this.简易引擎JavaToolStripMenuItem.Name = "简易引擎JavaToolStripMenuItem";
            this.简易引擎JavaToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.简易引擎JavaToolStripMenuItem.Text = "简易小程序(Java)";
            this.简易引擎JavaToolStripMenuItem.Click += new System.EventHandler(this.简易引擎JavaToolStripMenuItem_Click);
            // 
            // 结束神器ToolStripMenuItem
            // 
            this.结束神器ToolStripMenuItem.Image = global::DevHelper.Properties.Resources.shield_protect_off;
            this.结束神器ToolStripMenuItem.Name = "结束神器ToolStripMenuItem";
            this.结束神器ToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.结束神器ToolStripMenuItem.Text = "结束应用";
            this.结束神器ToolStripMenuItem.Click += new System.EventHandler(this.结束神器ToolStripMenuItem_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(300, 110);
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.EffectBack = System.Drawing.Color.Black;
            this.ForeColor = System.Drawing.Color.Black;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(300, 110);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(300, 110);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "办公神器";
            this.TitleCenter = false;
            this.TitleColor = System.Drawing.Color.White;
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    

        #endregion
    }
}
