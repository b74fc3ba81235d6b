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
    }
}
