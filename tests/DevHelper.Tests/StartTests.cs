/*
 * Drives the running program's UI on its own thread through AppHost. Checks cover startup (home
 * page opened, splash hidden, tray texts, a ticking server clock), opening the home page, and the
 * settings window. Settings is the shared path for changing configuration: it clicks the tray's
 * settings item, edits the visible SettingForm and presses "保存". Tests that change the user config
 * put the old value back afterwards.
 */
using DevHelper.Forms;
using DevHelper.Utils;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DevHelper.Tests
{
    /// <summary>
    /// The started program: the splash hides once the home page opens, the tray menu, the home URL and the settings window.
    /// </summary>
    public class StartTests
    {
        public StartTests()
        {
            AppHost.Start();
        }

        [Fact]
        public void StartOpensTheHomePageHidesTheSplashAndFillsTheTrayMenu()
        {
            Assert.Contains("http://127.0.0.1:" + Constants.Port + "/", AppHost.Opened);
            // AppHost.Form is the splash; it must be hidden once the home page has opened.
            Assert.False(AppHost.OnUi(() => AppHost.Form.Visible));
            Assert.Equal("办公神器 v1.4", AppHost.ItemText("办公神器vToolStripMenuItem"));
            Assert.Equal("立即登录", AppHost.ItemText("user_tool"));
            // The clock counts from the epoch until the server's /api/time answers, which may come after the home page opens.
            string time = null;
            Assert.True(AppHost.WaitFor(() =>
            {
                time = AppHost.ItemText("服务器时间ToolStripMenuItem");
                // The tray shows the time without a year, so the current year is prefixed before
                // parsing with "yyyy-MM-dd HH:mm:ss".
                DateTime shown = DateTime.ParseExact(DateTime.Now.Year + "-" + time, "yyyy-MM-dd HH:mm:ss", null);
                return Math.Abs((shown - DateTime.Now).TotalSeconds) < 60;
            }), time);
            // Once synced, the text must change within 5000 ms, which shows that the clock keeps
            // ticking.
            Assert.True(AppHost.WaitFor(() => AppHost.ItemText("服务器时间ToolStripMenuItem") != time, 5000));
        }

        [Fact]
        public void OpenHomeAddsTheAddressForASingleWindow()
        {
            UserConfigHelper.GetUserConfig().SingleWindow = true;
            AppHost.OnUi(() => { AppHost.Form.OpenHome(); return 0; });
            // SingleWindow is reset before asserting, so a failing wait does not leave the setting
            // on for other tests.
            UserConfigHelper.GetUserConfig().SingleWindow = false;
            string home = "127.0.0.1:" + Constants.Port;
            Assert.True(AppHost.WaitFor(() => AppHost.Opened.Contains("http://" + home + "/?" + home)));
        }

        private static void Click(string field)
        {
            ToolStripItem item = AppHost.Item(field);
            // PerformClick must run on the UI thread, so it is marshalled through AppHost.OnUi.
            AppHost.OnUi(() => { item.PerformClick(); return 0; });
        }

        /// <summary>Opens 设置参数, lets change set its fields and saves.</summary>
        private static SettingForm Settings(Action<SettingForm> change)
        {
            Click("系统设置ToolStripMenuItem");
            // Takes the first visible SettingForm, the one that the click just opened.
            SettingForm form = AppHost.OnUi(() => Application.OpenForms.OfType<SettingForm>().First(f => f.Visible));
            AppHost.OnUi(() =>
            {
                change(form);
                form.Controls.OfType<Button>().First(b => b.Text == "保存").PerformClick();
                return 0;
            });
            return form;
        }

        [Fact]
        public void OpenHomeWithABrowserThatCantStartLeavesTheProgramInTheTray()
        {
            string browser = UserConfigHelper.GetUserConfig().BrowserPath;
            // The form has exactly one TextBox, which holds the browser path, so Single selects
            // it.
            Settings(f => f.Controls.OfType<TextBox>().Single().Text = Path.Combine(AppHost.Dir, "no-such-browser"));
            try
            {
                Click("打开主页ToolStripMenuItem");
            }
            finally
            {
                // In finally, so the real browser path is restored even if the click throws.
                Settings(f => f.Controls.OfType<TextBox>().Single().Text = browser);
            }
            // A browser that cannot start must not bring the hidden form up or stop the program.
            Assert.False(AppHost.OnUi(() => AppHost.Form.Visible));
        }

        [Fact]
        public void SettingsWindowSavesTheChangeForTheNextStart()
        {
            SettingForm form = Settings(f => f.Controls.OfType<CheckBox>().First(c => c.Text.Contains("单窗口")).Checked = true);
            // Saving closes the settings window.
            Assert.False(AppHost.OnUi(() => form.Visible));
            // Clearing UserConfigHelper's private static config field makes the next GetUserConfig
            // reload from disk, as a fresh start would.
            typeof(UserConfigHelper).GetField("config", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Assert.True(UserConfigHelper.GetUserConfig().SingleWindow);
            UserConfigHelper.GetUserConfig().SingleWindow = false;
            UserConfigHelper.SaveUserConfig();
        }
    }
}
