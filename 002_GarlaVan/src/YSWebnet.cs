/*
 * Static network helpers with no shared state: extracting a URL's host, downloading a file that is
 * kept only when its name matches a hash of its contents, checking connectivity by pinging a
 * resolved host, and opening a URL in Internet Explorer.
 */
using System;
using System.Net;
using System.Windows.Forms;
using System.IO;
using System.Net.NetworkInformation;
using System.Diagnostics;
namespace GarlaVan
{
    /// <summary>
    /// 网络工具
    /// </summary>
    public class YSWebNet
    {
        /// <summary>
        /// 通过URL获取域名根webhost
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static String GetHostUrlByURL(string url)
        {
            Uri u = new Uri(url);
            return u.Host;
        }

        /// <summary>
        /// 从Http下载文件[支持自定义是否下载]
        /// </summary>
        /// <param name="url">url</param>
        /// <param name="path">保存路径</param>
        /// <param name="isdown">是否下载</param>
        /// <returns></returns>
        public static string DownLoadWebFile(string url, string path, bool isdown = true)
        {
            try
            {
                // A file already at path that passes the check is returned without touching the
                // network, so earlier downloads act as a cache.
                if (File.Exists(path))
                {
                    //在此处检测文件是否正确：文件名（不含目录和扩展名）须为文件MD5再取MD5
                    string md5ms = YSTool.EncryptWithMD5(YSFile.FileMD5(path));
                    if (YSStr.EqualsIgnoreCase(md5ms, Path.GetFileNameWithoutExtension(path)))
                    {
                        return path;
                    }
                    else
                    {
                        // Deleting a mismatching file leaves the path free for a fresh download,
                        // or empty when isdown is false.
                        File.Delete(path);
                    }
                }
                // When downloading is disabled and no valid local copy exists, the caller receives
                // the remote url instead of a local path.
                if (!isdown)
                {
                    return url;
                }
                else
                {
                    using (WebClient Jywc = new WebClient())
                    {
                        // Writes straight to path; a missing directory or network failure throws
                        // and ends in the catch below.
                        Jywc.DownloadFile(url, path);
                    }

                    string md5m = YSTool.EncryptWithMD5(YSFile.FileMD5(path));
                    // A downloaded file whose name does not match its hash is removed and the
                    // method returns null.
                    if (YSStr.EqualsIgnoreCase(md5m, Path.GetFileNameWithoutExtension(path)))
                    {
                        return path;
                    }
                    else
                    {
                        File.Delete(path);
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Every failure, whether network, disk or hashing, returns null, the same as a
                // failed check, so callers cannot tell the causes apart.
                return null;
            }
        }
        /// <summary>
        /// 是否有网
        /// </summary>
        /// <returns></returns>
        public static bool hasNet()
        {
            try
            {
                Ping p = new Ping();
                // A failed name lookup throws and is reported as no network; only the first
                // resolved address is pinged.
                IPAddress[] HostIP = Dns.GetHostAddresses("www.baidu.com");
                // Waits at most 1000 ms for a reply.
                PingReply PR= p.Send(HostIP[0], 1000);
                if(PR.Status== IPStatus.Success)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 调整IE地址
        /// </summary>
        /// <param name="url"></param>
        public static void OpenHttpUrl(string url)
        {
            // Errors from starting the browser are not caught here.
            System.Diagnostics.Process.Start("IEXPLORE.EXE", url); //定义超级链接要执行的操作
        }
    }
}
