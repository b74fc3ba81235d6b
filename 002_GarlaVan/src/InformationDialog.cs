/*
 * Takes commands the update tip sends. IGNORE_VERSION ("appid=<app>&version=<version>") adds a row
 * with those two attributes to the update.xml recorded by GalveRio.StartCheckUpdate, so later
 * checks skip that version of the app.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Web;

namespace GarlaVan
{
    public class InformationDialog
    {
        public static readonly InformationDialog Inst = new InformationDialog();

        /// <summary>
        /// 处理本地命令，参数为 URL 查询串格式
        /// </summary>
        public void SendCommandLocal(string command, string args)
        {
            if (command == "IGNORE_VERSION")
            {
                NameValueCollection query = HttpUtility.ParseQueryString(args);
                List<Hashtable> rows = File.Exists(GalveRio.xmlPath) ? SytaDor.readXml(GalveRio.xmlPath, GalveRio.xmlRoot) : new List<Hashtable>();
                Hashtable row = new Hashtable();
                row["appid"] = query["appid"];
                row["version"] = query["version"];
                rows.Add(row);
                SytaDor.WriteXml(GalveRio.xmlPath, rows, GalveRio.xmlRoot);
            }
        }
    }
}
