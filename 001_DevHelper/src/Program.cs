/*
 * Entry point: configures log4net from log4net.config beside the exe, points the central server
 * URL at the SER_URL setting when one is given, then runs the splash/tray form as Program.Form.
 */
using DevHelper.Forms;
using DevHelper.Services;
using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

namespace DevHelper
{
    public static class Program
    {
        public static MainForm Form;

        [STAThread]
        public static void Main()
        {
            log4net.Config.XmlConfigurator.Configure(new FileInfo(Path.Combine(Application.StartupPath, "log4net.config")));
            DataCache.SER_URL = ConfigurationManager.AppSettings["SER_URL"] ?? DataCache.SER_URL;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Form = new MainForm();
            Application.Run(Form);
        }
    }
}
