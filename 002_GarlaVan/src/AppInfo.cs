/*
 * Holds one application's update details as plain settable properties: the lowercase ones describe
 * the available release, while Name and CurrentVersion describe the installed copy.
 */
using Newtonsoft.Json;
namespace GarlaVan
{
    /// <summary>
    ///  软件信息
    /// </summary>
    public class AppInfo
    {
        public double version
        {
            get;
            set;
        }
        public string downloadUrl
        {
            get;
            set;
        }
        public string softUrl
        {
            get;
            set;
        }
        public string updateTime
        {
            get;
            set;
        }
        public long fileSize
        {
            get;
            set;
        }
        public bool ismast
        {
            get;
            set;
        }
        public string updateContent
        {
            get;
            set;
        }
        /// <summary>
        /// 应用名和当前版本，不来自服务器：GalveRio 在显示 UpdateTip 前填写
        /// </summary>
        public string Name
        {
            get;
            set;
        }
        /// <summary>
        /// Same double type as version, so the installed and offered versions can be compared
        /// numerically without conversion.
        /// </summary>
        public double CurrentVersion
        {
            get;
            set;
        }
    }
}
