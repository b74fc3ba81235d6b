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
            Assert.False(AppHost.OnUi(() => AppHost.Form.Visible));
            Assert.Equal("办公神器 v1.4", AppHost.ItemText("办公神器vToolStripMenuItem"));
            Assert.Equal("立即登录", AppHost.ItemText("user_tool"));
            string time = AppHost.ItemText("服务器时间ToolStripMenuItem");
            DateTime shown = DateTime.ParseExact(DateTime.UtcNow.Year + "-" + time, "yyyy-MM-dd HH:mm:ss", null);
            Assert.True(Math.Abs((shown - DateTime.UtcNow).TotalSeconds) < 60, time);
            Assert.True(AppHost.WaitFor(() => AppHost.ItemText("服务器时间ToolStripMenuItem") != time, 5000));
        }

        [Fact]
        public void OpenHomeAddsTheAddressForASingleWindow()
        {
            UserConfigHelper.GetUserConfig().SingleWindow = true;
            AppHost.OnUi(() => { AppHost.Form.OpenHome(); return 0; });
            UserConfigHelper.GetUserConfig().SingleWindow = false;
            string home = "127.0.0.1:" + Constants.Port;
            Assert.True(AppHost.WaitFor(() => AppHost.Opened.Contains("http://" + home + "/?" + home)));
        }

        [Fact]
        public void SettingsWindowSavesTheChangeForTheNextStart()
        {
            AppHost.OnUi(() => { ((ToolStripMenuItem)typeof(MainForm).GetField("系统设置ToolStripMenuItem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppHost.Form)).PerformClick(); return 0; });
            SettingForm form = AppHost.OnUi(() => Application.OpenForms.OfType<SettingForm>().First(f => f.Visible));
            AppHost.OnUi(() =>
            {
                form.Controls.OfType<CheckBox>().First(c => c.Text.Contains("单窗口")).Checked = true;
                form.Controls.OfType<Button>().First(b => b.Text == "保存").PerformClick();
                return 0;
            });
            Assert.False(AppHost.OnUi(() => form.Visible));
            typeof(UserConfigHelper).GetField("config", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Assert.True(UserConfigHelper.GetUserConfig().SingleWindow);
            UserConfigHelper.GetUserConfig().SingleWindow = false;
            UserConfigHelper.SaveUserConfig();
        }
    }
}
