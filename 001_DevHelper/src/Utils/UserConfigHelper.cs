/*
 * The user's settings, loaded once from AppDir/userData/config.json and kept in one cached
 * instance; SaveUserConfig writes that instance back.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace DevHelper.Utils
{
    /// <summary>
    /// Read from and written to config.json by property name. Keys missing from the file keep their
    /// defaults, false or null.
    /// </summary>
    public class UserConfig
    {
        /// <summary>
        /// 壁纸（WorkDir下的路径）
        /// </summary>
        public string Wallpager { get; set; }

        /// <summary>
        /// 以单窗口方式打开主页
        /// </summary>
        public bool SingleWindow { get; set; }

        /// <summary>
        /// 使用系统默认浏览器
        /// </summary>
        public bool UseDefBrowser { get; set; }

        /// <summary>
        /// 浏览器程序路径
        /// </summary>
        public string BrowserPath { get; set; }
    }

    public class UserConfigHelper
    {
        /// <summary>
        /// The single instance shared by every caller, so a change to it is seen everywhere even
        /// before it is saved.
        /// </summary>
        private static UserConfig config;

        private static string FilePath
        {
            get { return Constants.AppDir + "/userData/config.json"; }
        }

        /// <summary>
        /// Loads lazily, once. A missing, unreadable or invalid file gives a fresh default config,
        /// and so does a file holding just null. Once the config is cached, later edits to the file
        /// on disk are not read.
        /// </summary>
        public static UserConfig GetUserConfig()
        {
            if (config == null)
            {
                try
                {
                    if (File.Exists(FilePath))
                    {
                        config = JsonConvert.DeserializeObject<UserConfig>(File.ReadAllText(FilePath));
                    }
                }
                catch (Exception) { }
                if (config == null)
                {
                    config = new UserConfig();
                }
            }
            return config;
        }

        /// <summary>
        /// Creates userData if needed and overwrites the file with the cached instance, loading it
        /// first if it is not loaded yet. Write errors reach the caller.
        /// </summary>
        public static void SaveUserConfig()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(GetUserConfig(), Formatting.Indented));
        }
    }
}
