/*
 * Process-wide settings. The paths and the local server's address come from the exe's appSettings
 * (relative paths are taken from the exe's folder), with defaults beside the exe. The obfuscated
 * values are keys of the original build that are not known here: they hold placeholders.
 */
using System.Configuration;
using System.IO;
using System.Windows.Forms;

namespace DevHelper
{
    public class Constants
    {
        /// <summary>
        /// 网站根目录：本地服务的网页及应用文件
        /// </summary>
        public static string WorkDir = Dir("WorkDir", "www");

        /// <summary>
        /// 程序数据目录，包含 userData/
        /// </summary>
        public static string AppDir = Dir("AppDir", ".");

        /// <summary>
        /// 本地服务的域名及端口
        /// </summary>
        public static string Domain = Setting("Domain", "127.0.0.1");

        public static int Port = int.Parse(Setting("Port", "10280"));

        /// <summary>
        /// 本地WebSocket服务端口
        /// </summary>
        public static int WsPort = int.Parse(Setting("WsPort", "10281"));

        public static string tocc233d = "CHANGE_ME_TK";

        public static string u8841562 = "CHANGE_ME_APPKEY";

        public static string u55624;

        private static string Setting(string name, string def)
        {
            return ConfigurationManager.AppSettings[name] ?? def;
        }

        private static string Dir(string name, string def)
        {
            return Path.GetFullPath(Path.Combine(Application.StartupPath, Setting(name, def)));
        }
    }
}
