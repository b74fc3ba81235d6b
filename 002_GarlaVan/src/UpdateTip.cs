/*
 * Shows a fixed-size dialog filled from an AppInfo and reports the user's choice through
 * DialogResult. The constructor builds the controls, formats them from the app, and then wires the
 * buttons. Upgrade closes with OK. Cancel and ignore both close with Cancel, and ignore first
 * sends an IGNORE_VERSION command for that app and version.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GarlaVan
{
    public class UpdateTip : Form
    {
        /// <summary>
        /// 需要更新的应用信息
        /// </summary>
        private AppInfo app;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Label labelTitle;
        private Label labelCurrent;
        private Label labelNew;
        private Label labelUpdateLog;
        private Button btnUpgrade;
        private Button btnCancel;
        private TextBox txtLog;
        private Button btnIgnore;

        public UpdateTip(AppInfo app)
        {
            // Must run before LoadApp, which reads each label's designer text as a format template
            // and fills its {0}.
            InitializeComponent();

            LoadApp(app);

            btnIgnore.Click += btnIgnore_Click;
            btnCancel.Click += btnCancel_Click;
            btnUpgrade.Click += btnUpgrade_Click;
        }


        void btnIgnore_Click(object sender, EventArgs e)
        {
            // The payload has the form appid=<Name>&version=<version> and is built by
            // concatenation.
            InformationDialog.Inst.SendCommandLocal("IGNORE_VERSION", "appid=" + app.Name + "&version=" + app.version);

            // Closes with Cancel, like the cancel button, so the caller sees the same result as
            // for no upgrade.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }



        private void LoadApp(AppInfo app)
        {
            this.app = app;

            // Formatting replaces the template in place, so the {0} is gone after the first call.
            labelTitle.Text = string.Format(labelTitle.Text, app.Name);
            labelCurrent.Text = string.Format(labelCurrent.Text, app.CurrentVersion);
            labelNew.Text = string.Format(labelNew.Text, app.version);

            txtLog.Text = app.updateContent;
            // Puts the caret at the start with nothing selected, so the log opens at its top.
            txtLog.Select(0, 0);
        }

        void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }


        void btnUpgrade_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The designer code never assigns components, so the child controls are released by
            // base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelCurrent = new System.Windows.Forms.Label();
            this.labelNew = new System.Windows.Forms.Label();
            this.labelUpdateLog = new System.Windows.Forms.Label();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.btnUpgrade = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnIgnore = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Location = new System.Drawing.Point(26, 30);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(101, 12);
            this.labelTitle.TabIndex = 0;
            this.labelTitle.Text = "新的 {0} 已经发布。";
            // 
            // labelCurrent
            // 
            this.labelCurrent.AutoSize = true;
            this.labelCurrent.Location = new System.Drawing.Point(27, 68);
            this.labelCurrent.Name = "labelCurrent";
            this.labelCurrent.Size = new System.Drawing.Size(101, 12);
            this.labelCurrent.TabIndex = 1;
            this.labelCurrent.Text = "您的当前版本： {0} ";
            // 
            // labelNew
            // 
            this.labelNew.AutoSize = true;
            this.labelNew.Location = new System.Drawing.Point(27, 95);
            this.labelNew.Name = "labelNew";
            this.labelNew.Size = new System.Drawing.Size(89, 12);
            this.labelNew.TabIndex = 2;
            this.labelNew.Text = "最新的版本：{0}";
            // 
            // labelUpdateLog
            // 
            this.labelUpdateLog.AutoSize = true;
            this.labelUpdateLog.Location = new System.Drawing.Point(29, 158);
            this.labelUpdateLog.Name = "labelUpdateLog";
            this.labelUpdateLog.Size = new System.Drawing.Size(65, 12);
            this.labelUpdateLog.TabIndex = 4;
            this.labelUpdateLog.Text = "更新记录：";
            // 
            // txtLog
            // 
            this.txtLog.Location = new System.Drawing.Point(29, 180);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtLog.Size = new System.Drawing.Size(344, 172);
            this.txtLog.TabIndex = 5;
            // 
            // btnUpgrade
            // 
            this.btnUpgrade.Location = new System.Drawing.Point(73, 129);
            this.btnUpgrade.Name = "btnUpgrade";
            this.btnUpgrade.Size = new System.Drawing.Size(102, 23);
            this.btnUpgrade.TabIndex = 6;
            this.btnUpgrade.Text = "启动更新程序";
            this.btnUpgrade.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(293, 369);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 23);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "取消";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnIgnore
            // 
            this.btnIgnore.Location = new System.Drawing.Point(200, 369);
            this.btnIgnore.Name = "btnIgnore";
            this.btnIgnore.Size = new System.Drawing.Size(87, 23);
            this.btnIgnore.TabIndex = 8;
            this.btnIgnore.Text = "忽略版本";
            this.btnIgnore.UseVisualStyleBackColor = true;
            // 
            // UpdateTip
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(405, 413);
            this.Controls.Add(this.btnIgnore);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnUpgrade);
            this.Controls.Add(this.txtLog);
            this.Controls.Add(this.labelUpdateLog);
            this.Controls.Add(this.labelNew);
            this.Controls.Add(this.labelCurrent);
            this.Controls.Add(this.labelTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "UpdateTip";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "发现新版本";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
