/*
 * The settings window of the tray menu's 设置参数 item. One instance serves the whole process:
 * ShowWindow fills it from the user config and the autostart registry entry, 保存 writes them back
 * and hides it, and closing only hides it.
 */
using DevHelper.Utils;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevHelper.Forms
{
    public class SettingForm : Form
    {
        private CheckBox chkDefBrowser;
        private Label labelBrowser;
        private TextBox txtBrowserPath;
        private Button btnBrowse;
        private CheckBox chkSingleWindow;
        private CheckBox chkAutoStart;
        private Button btnSave;
        private Button btnCancel;

        public SettingForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reloads the controls from the cached config on every showing, so edits left by 取消 or by
        /// closing the window are dropped. The autostart box reflects the registry entry rather
        /// than the config. The window takes owner's icon, so owner must not be null.
        /// </summary>
        public void ShowWindow(Form owner)
        {
            UserConfig config = UserConfigHelper.GetUserConfig();
            chkDefBrowser.Checked = config.UseDefBrowser;
            txtBrowserPath.Text = config.BrowserPath ?? "";
            chkSingleWindow.Checked = config.SingleWindow;
            chkAutoStart.Checked = RedegitUtils.CheckExistRegisterApp();
            Icon = owner.Icon;
            Show();
            Activate();
        }

        /// <summary>
        /// Changes the same cached UserConfig instance that GetUserConfig returns, then
        /// SaveUserConfig writes that instance, so the assignments must come before the save.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            UserConfig config = UserConfigHelper.GetUserConfig();
            config.UseDefBrowser = chkDefBrowser.Checked;
            // A cleared box is stored as an empty string, not null.
            config.BrowserPath = txtBrowserPath.Text.Trim();
            config.SingleWindow = chkSingleWindow.Checked;
            UserConfigHelper.SaveUserConfig();
            // The registry is changed only when the box differs from the current entry.
            if (chkAutoStart.Checked != RedegitUtils.CheckExistRegisterApp())
            {
                if (chkAutoStart.Checked) RedegitUtils.SetRegistryApp();
                else RedegitUtils.DeleteRegisterApp();
            }
            Hide();
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Title = "选择浏览器";
                if (ofd.ShowDialog(this) == DialogResult.OK)
                {
                    txtBrowserPath.Text = ofd.FileName;
                }
            }
        }

        /// <summary>
        /// Only a close by the user is turned into a hide. Closes for other reasons, such as the
        /// application exiting, go through so the process can shut down.
        /// </summary>
        private void SettingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void InitializeComponent()
        {
            this.chkDefBrowser = new CheckBox();
            this.labelBrowser = new Label();
            this.txtBrowserPath = new TextBox();
            this.btnBrowse = new Button();
            this.chkSingleWindow = new CheckBox();
            this.chkAutoStart = new CheckBox();
            this.btnSave = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.chkDefBrowser.AutoSize = true;
            this.chkDefBrowser.BackColor = Color.Transparent;
            this.chkDefBrowser.Location = new Point(20, 20);
            this.chkDefBrowser.Text = "使用系统默认浏览器";
            this.labelBrowser.AutoSize = true;
            this.labelBrowser.BackColor = Color.Transparent;
            this.labelBrowser.Location = new Point(20, 55);
            this.labelBrowser.Text = "浏览器路径：";
            this.txtBrowserPath.Location = new Point(100, 52);
            this.txtBrowserPath.Size = new Size(200, 21);
            this.btnBrowse.Location = new Point(306, 50);
            this.btnBrowse.Size = new Size(60, 23);
            this.btnBrowse.Text = "浏览...";
            this.btnBrowse.Click += new EventHandler(this.btnBrowse_Click);
            this.chkSingleWindow.AutoSize = true;
            this.chkSingleWindow.BackColor = Color.Transparent;
            this.chkSingleWindow.Location = new Point(20, 90);
            this.chkSingleWindow.Text = "以单窗口方式打开主页";
            this.chkAutoStart.AutoSize = true;
            this.chkAutoStart.BackColor = Color.Transparent;
            this.chkAutoStart.Location = new Point(20, 125);
            this.chkAutoStart.Text = "开机自动启动";
            this.btnSave.Location = new Point(200, 165);
            this.btnSave.Size = new Size(75, 23);
            this.btnSave.Text = "保存";
            this.btnSave.Click += new EventHandler(this.btnSave_Click);
            this.btnCancel.Location = new Point(290, 165);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = "取消";
            this.btnCancel.Click += (s, e) => Hide();
            this.BackgroundImageLayout = ImageLayout.Stretch;
            this.ClientSize = new Size(385, 205);
            this.Controls.AddRange(new Control[] { chkDefBrowser, labelBrowser, txtBrowserPath, btnBrowse, chkSingleWindow, chkAutoStart, btnSave, btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "设置参数";
            this.TopMost = true;
            this.FormClosing += new FormClosingEventHandler(this.SettingForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
