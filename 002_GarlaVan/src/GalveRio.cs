/*
 * Process-wide update-check state: app name, current version, update URLs, new-version location,
 * local path, update text, an owner form and three flags for check finished, updating and new
 * version found. The static constructor sets defaults. The status queries always return true
 * whatever the flags hold, and the start, run and callback methods leave the state unchanged.
 */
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

        public static void SetParentForm(Form form)
        {
        }

        /// <summary>
        /// Returns true without reading isCheckEnd.
        /// </summary>
        public static bool CheckUpdateEnd()
        {
            return true;
        }

        /// <summary>
        /// Returns true without reading isUpdating.
        /// </summary>
        public static bool Updateing()
        {
            return true;
        }

        /// <summary>
        /// Returns true without reading hasNewVersion.
        /// </summary>
        public static bool IsHaveNewVersion()
        {
            return true;
        }

        public static void StartCheckUpdate(string xml, string name, double version, bool istest = false)
        {
        }

        private static void RunCheckUpdate()
        {
        }

        private static void CheckUpdateCallback(object state)
        {
        }

        public static void StartUpdater()
        {
        }

        static GalveRio()
        {
            log = log4net.LogManager.GetLogger("GalveRio");
            appName = "";
            currentVersion = 1;
            newFileSize = 0L;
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
