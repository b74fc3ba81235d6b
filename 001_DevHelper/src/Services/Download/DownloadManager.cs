/*
 * Streams a URL into a temporary file in 32 KB chunks, reports progress to a BackgroundWorker, and
 * moves the temporary file onto the target path only when the download ends without cancellation
 * or error. DownloadFile wraps WebClientDownloadInstallerFile and turns any failure or exception
 * into false. Cancel sets a flag that the read loop checks after each chunk. The speed Stopwatch
 * and the cancel flag are instance fields shared by every call, so concurrent downloads on one
 * manager would mix their timings and cancellation. DownloadInfo carries percent, message and
 * speed to the worker's ProgressChanged handler.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Net;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using DevHelper.Utils;

namespace DevHelper.Services.Download
{
    class DownloadManager
    {
        /// <summary>
        /// Size of the reusable byte buffer and of each read from the response stream.
        /// </summary>
        private static readonly int BufferSize = 32768; //32K
        Stopwatch _downloadStopWatch;
        int _currentDownloadTotalBytes;
        int _currentDownloadBytesSinceStopWatch;
        /// <summary>
        /// Set by Cancel and reset to false when each download starts, so a Cancel issued before a
        /// download begins has no effect on it.
        /// </summary>
        bool _cancelDownload;

        private BackgroundWorker _bgWorker;

        /// <summary>
        /// The proxy is used only when UserProxyAddress is non-empty; because the name and password
        /// fields are non-null strings, credentials are then always attached together with
        /// DomainName.
        /// </summary>
        private static String UserProxyAddress = "";   //代理地址

        private static String ProxyUserName = "";   //代理用户名

        private static String ProxyUserPasswd = "";  //代理密码

        private static String DomainName = "";   //域名
        #region Constructor

        /// <summary>
        /// Every progress report goes to this worker; if it is null, DownloadingStatusChanged drops
        /// reports silently.
        /// </summary>
        public DownloadManager(BackgroundWorker bgWorker)
        {
            _bgWorker = bgWorker;
            _downloadStopWatch = new Stopwatch();
        }

        #endregion

        /// <summary>
        /// 下载文件
        /// </summary>
        public bool DownloadFile(string url, string fileName)
        {
            bool result = false;

            string failureReason = string.Empty;
            try
            {
                Stopwatch downloadStopwatch = Stopwatch.StartNew();
                // The failure reason filled in by the download is not passed on, so callers only
                // see a bool.
                if (!WebClientDownloadInstallerFile(url, fileName, out failureReason))
                {
                    return false;
                }
                downloadStopwatch.Stop();
                var downloadedFile = new FileInfo(fileName);
                double bytesPerMillisecond = downloadedFile.Length / downloadStopwatch.Elapsed.TotalMilliseconds;
                result = true;
            }
            catch   
            {
                // Exceptions such as ArgumentNullException for a null url, or an error from
                // File.Move after the download, end up here and yield false.
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 取消下载
        /// </summary>
        public void Cancel()
        {
            _cancelDownload = true;
        }

        #region Actual download methods

        bool WebClientDownloadInstallerFile(string url, string fileName, out string failureReason)
        {
            failureReason = String.Empty;
            if (url == null)
                throw new ArgumentNullException("url");
            bool success = false;

            FileStream fs = null;
            System.IO.Stream inStream = null;

            // GetTempFileName creates an empty file in the temp folder; bytes go there first so
            // the target file is never left half-written.
            string downloadingFileName = Path.GetTempFileName();

            _downloadStopWatch.Start();
            try
            {
                Uri uri = new Uri(url);

                _currentDownloadTotalBytes = 0;
                _currentDownloadBytesSinceStopWatch = 0;
                _cancelDownload = false;

                using (MyWebClient webClient = new MyWebClient())
                {
                    /**
                     * 判断代理是否存在
                     * 若存在载代理模式下载
                     * 否则使用默认代理模式下载
                     */
                    if (!string.IsNullOrEmpty(UserProxyAddress))
                    {
                        webClient.CustomWebProxy = new WebProxy(UserProxyAddress);

                        if (ProxyUserName != null && ProxyUserPasswd != null)
                        {
                            webClient.CustomWebProxy.Credentials = new NetworkCredential(ProxyUserName, ProxyUserPasswd, DomainName);
                        }
                    }

                    // FileMode.Create truncates the empty temporary file and opens it for writing.
                    fs = new FileStream(downloadingFileName, FileMode.Create);
                    // OpenRead goes through MyWebClient.GetWebResponse, so its proxy fallback
                    // chain applies to this request.
                    inStream = webClient.OpenRead(uri);

                    // Read after OpenRead so the response headers are available; 0 when no usable
                    // Content-Length arrived, in which case percent stays 0 until the final
                    // report.
                    double contentLength = GetContentLength(webClient);

                    byte[] bytes = new byte[BufferSize];
                    long bytesReceivedSinceStopWatch = 0;
                    long totalBytesReceived = 0;
                    int bytesSize;
                    // Read returns 0 at end of stream; the cancel flag is tested after each read,
                    // so a cancellation takes effect at the next chunk boundary.
                    while ((bytesSize = inStream.Read(bytes, 0, BufferSize)) > 0 && !_cancelDownload)
                    {
                        fs.Write(bytes, 0, bytesSize);
                        totalBytesReceived += bytesSize;
                        bytesReceivedSinceStopWatch += bytesSize;
                        int kps = 0;
                      // Speed is computed only once more than 800 ms have passed since the
                      // stopwatch last restarted; e.g. 40960 bytes over 1000 ms gives 40960 / 1024
                      // / 1.0 = 40 KB/s, after which the interval and its byte count start again
                      // from zero.
                      if (_downloadStopWatch.ElapsedMilliseconds > 800)
                        {
                            //kb/s
                            double time = _downloadStopWatch.ElapsedMilliseconds / 1000.0;
                            var temp= bytesReceivedSinceStopWatch / 1024.0 /time;
                            kps =(int) Math.Round(temp,0);

                            _downloadStopWatch.Reset();
                            _downloadStopWatch.Start();
                            bytesReceivedSinceStopWatch = 0;
                        }

                        double persent = 0;

                        if (contentLength > 0)
                        {
                            persent = totalBytesReceived / contentLength;
                        }
                        // Caps the percent at 100 when more bytes arrive than the header
                        // announced, e.g. 210000 of 200000 gives 1.05, stored as 1.
                        if(persent>1)
                        {
                            persent = 1;
                        }
                        // Truncates, so 0.257 becomes 25.
                        int imgPer = (int)(persent * 100);

                        //这里传递值
                        if (kps != 0)
                        {
                            // Reports go out only on iterations where a new speed was computed and
                            // rounded to at least 1 KB/s, which limits them to about one per 800
                            // ms interval.
                            var downloadInfo = new DownloadInfo { Message = "xxx", Persent = imgPer, Speed = kps };
                            DownloadingStatusChanged(downloadInfo);
                        }

                    }

                    if (_cancelDownload)
                    {
                        // A cancelled download reports 100 percent and zero speed; success stays
                        // false so the temporary file is deleted below.
                        var downloadInfo = new DownloadInfo { Message = "已取消下载", Persent = 100, Speed = 0 };
                        DownloadingStatusChanged(downloadInfo);

                    }
                    else if (bytesSize >= 0)
                    {
                        success = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message is kept only in failureReason, and success remains false.
                failureReason = ex.Message;
            }
            finally
            {
                // Runs whether the download finished, was cancelled or threw; the file stream must
                // be closed before the temporary file can be moved or deleted below.
                _downloadStopWatch.Stop();
                if (fs != null)
                {
                    fs.Close();
                }
                if (inStream != null)
                {
                    inStream.Close();
                }
            }

            if (success)
            {
                if (File.Exists(fileName))
                {
                    // File.Move fails when the destination exists, so any existing target is
                    // removed first.
                    CommonUtils.DeleteFileIfExists(fileName);
                }

                //这里传递值
                var downloadInfo = new DownloadInfo { Message = "xxx", Persent = 100, Speed = 0 };
                DownloadingStatusChanged(downloadInfo);


                // Runs outside the try block, so an error here propagates to DownloadFile, which
                // returns false.
                File.Move(downloadingFileName, fileName);
            }
            else
            {
                //失败或取消：删除临时文件
                CommonUtils.DeleteFileIfExists(downloadingFileName);
            }

            return success;
        }

        /// <summary>
        /// Parses the Content-Length response header as a double; a missing or non-numeric header
        /// yields 0.
        /// </summary>
        static double GetContentLength(MyWebClient webClient)
        {
            double contentLength = 0;
            if (webClient.ResponseHeaders["Content-Length"] != null)
            {
                if (!Double.TryParse(webClient.ResponseHeaders["Content-Length"], out contentLength))
                {
                    contentLength = 0;
                }
            }
            return contentLength;
        }



        #endregion



        void DownloadingStatusChanged(DownloadInfo info)
        {
            if (_bgWorker != null && info != null)
            {
                // The percentProgress argument is always 0; the real percent travels in
                // info.Persent. ReportProgress throws InvalidOperationException when
                // WorkerReportsProgress is false, which inside the read loop ends the download as
                // a failure.
                _bgWorker.ReportProgress(0, info);
            }
        }


    }




    /// <summary>
    /// Persent runs from 0 to 100; Speed is in KB/s and is 0 in the completion and cancel reports.
    /// </summary>
    class DownloadInfo
    {
        /// <summary>
        /// 下载进度
        /// </summary>
        public int Persent { get; set; }

        /// <summary>
        /// 消息提示
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 下载速度
        /// </summary>
        public int Speed { get; set; }
    }
}
