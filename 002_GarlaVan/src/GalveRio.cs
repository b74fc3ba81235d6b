/*
 * Process-wide update check. StartCheckUpdate records the app name, current version and the
 * update.xml path, then asks the update server on a pool thread for the newest AppInfo of the app
 * (GET <url>?name=<app>). update.xml may carry a row with updateUrl/testUpdateUrl attributes that
 * replace the default URLs, and IGNORE_VERSION rows (appid, version) for versions the user chose
 * to skip. A newer version that is not ignored is offered in an UpdateTip over the parent form;
 * OK runs StartUpdater, which downloads downloadUrl and starts the downloaded file. The three
 * flags answer CheckUpdateEnd, Updateing and IsHaveNewVersion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace GarlaVan
{
    /// <summary> 
    /// 自动更新
    /// </summary>
    public class GalveRio
    {
        private static log4net.ILog log;

        private static string appName;

        private static double currentVersion;

        private static long newFileSize;

        public static string updateUrl;

        public static string testUpdateUrl;

        private static string newVersionUrl;

        private static string localFilePath;

        private static string updateInfo;

        private static bool isCheckEnd;

        private static bool isUpdating;

        private static bool hasNewVersion;

        private static Form parentForm;

        /// <summary>
        /// update.xml given to StartCheckUpdate; InformationDialog writes ignored versions there.
        /// </summary>
        internal static string xmlPath;

        internal const string xmlRoot = "update";

        /// <summary>
        /// The update tip is shown over this form, on its UI thread once it has a handle.
        /// </summary>
        public static void SetParentForm(Form form)
        {
            parentForm = form;
        }

        /// <summary>
        /// True once the last check has finished, including the user's answer to the tip.
        /// </summary>
        public static bool CheckUpdateEnd()
        {
            return isCheckEnd;
        }

        /// <summary>
        /// True from the start of StartUpdater on, unless the download or start failed.
        /// </summary>
        public static bool Updateing()
        {
            return isUpdating;
        }

        /// <summary>
        /// True when the last check found a newer version that is not ignored.
        /// </summary>
        public static bool IsHaveNewVersion()
        {
            return hasNewVersion;
        }

        public static void StartCheckUpdate(string xml, string name, double version, bool istest = false)
        {
            xmlPath = xml;
            appName = name;
            currentVersion = version;
            isCheckEnd = false;
            hasNewVersion = false;
            ThreadPool.QueueUserWorkItem(state => RunCheckUpdate(istest));
        }

        /// <summary>
        /// Runs on a pool thread: reads update.xml, asks the server and offers a newer version.
        /// </summary>
        private static void RunCheckUpdate(bool istest)
        {
            try
            {
                List<Hashtable> rows = File.Exists(xmlPath) ? SytaDor.readXml(xmlPath, xmlRoot) : new List<Hashtable>();
                foreach (Hashtable row in rows)
                {
                    if (row.ContainsKey("updateUrl")) updateUrl = (string)row["updateUrl"];
                    if (row.ContainsKey("testUpdateUrl")) testUpdateUrl = (string)row["testUpdateUrl"];
                }
                string url = istest ? testUpdateUrl : updateUrl;
                url += (url.Contains("?") ? "&" : "?") + "name=" + Uri.EscapeDataString(appName);
                string json;
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    json = client.DownloadString(url);
                }
                AppInfo app = Newtonsoft.Json.JsonConvert.DeserializeObject<AppInfo>(json);
                if (app == null || app.version <= currentVersion)
                {
                    return;
                }
                foreach (Hashtable row in rows)
                {
                    if (appName.Equals(row["appid"]) && app.version.ToString().Equals(row["version"]))
                    {
                        return;
                    }
                }
                hasNewVersion = true;
                newVersionUrl = new Uri(new Uri(url), app.downloadUrl).ToString();
                newFileSize = app.fileSize;
                updateInfo = app.updateContent;
                app.Name = appName;
                app.CurrentVersion = currentVersion;
                CheckUpdateCallback(app);
            }
            catch (Exception ex)
            {
                log.Error("检查更新失败", ex);
            }
            finally
            {
                isCheckEnd = true;
            }
        }

        /// <summary>
        /// Shows the UpdateTip for the AppInfo in state (on the parent form's thread when it has a
        /// handle) and starts the updater when the user chooses to upgrade.
        /// </summary>
        private static void CheckUpdateCallback(object state)
        {
            Func<DialogResult> show = () =>
            {
                using (UpdateTip tip = new UpdateTip((AppInfo)state))
                {
                    return tip.ShowDialog(parentForm);
                }
            };
            Form owner = parentForm;
            DialogResult result = owner != null && owner.IsHandleCreated ? (DialogResult)owner.Invoke(show) : show();
            if (result == DialogResult.OK)
            {
                StartUpdater();
            }
        }

        /// <summary>
        /// Downloads the new version to the temp folder and starts the downloaded file.
        /// </summary>
        public static void StartUpdater()
        {
            isUpdating = true;
            try
            {
                localFilePath = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(newVersionUrl).LocalPath));
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(newVersionUrl, localFilePath);
                }
                Process.Start(localFilePath);
            }
            catch (Exception ex)
            {
                isUpdating = false;
                log.Error("启动更新程序失败: " + newVersionUrl, ex);
            }
        }

        static GalveRio()
        {
            log = log4net.LogManager.GetLogger("GalveRio");
            appName = "";
            currentVersion = 1;
            newFileSize = 0L;
            // Defaults; a row of update.xml with updateUrl/testUpdateUrl attributes replaces them.
            updateUrl = "http://updates.example/getnewest2_7_18.do";
            // The same endpoint as updateUrl with a test=1 query appended.
            testUpdateUrl = "http://updates.example/getnewest2_7_18.do?test=1";
            newVersionUrl = "";
            localFilePath = "";
            updateInfo = "";
            isCheckEnd = false;
            isUpdating = false;
            hasNewVersion = false;
            parentForm = null;
        }
    }
}
