/*
 * Downloads files over HTTP into local paths and counts completions per Batch, so that callers can
 * poll IsFinish and IsFailed. Each FileDownloadThread is queued as a thread-pool work item and
 * raises its batch's done count exactly once, and the failed count too if both attempts fail.
 * SingleFileDownload wraps one such download with a watcher that polls every 5 ms until the batch
 * finishes or the timeout runs out, then reports the result through a callback.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using GarlaVan;

namespace DevHelper.Threads
{
    public class FileDownloadThread
    {
        /// <summary>
        /// 一批下载的文件数、已完成数（成功或失败）及失败数；每批各自计数，同时进行的几批互不影响
        /// </summary>
        public class Batch
        {
            public int max = 0;
            public int num = 0;
            public int failed = 0;
        }

        /// <summary>
        /// One static lock serializes counter updates for all batches. IsFinish and IsFailed read
        /// the counters without it.
        /// </summary>
        private static readonly object locker = new object();

        private readonly Batch batch;
        private readonly int i;
        private readonly string url = "";
        private readonly string file = "";

        public FileDownloadThread(Batch batch, int index, string url, string savepath)
        {
            this.batch = batch;
            i = index;
            this.url = url;
            this.file = savepath;
        }

        public static Batch Create(int count)
        {
            // A batch created with count 0 is finished immediately.
            return new Batch { max = count };
        }

        public static void Ok(Batch batch)
        {
            lock (locker)
            {
                batch.num++;
            }
        }

        /// <summary>
        /// Matches the WaitCallback signature so ThreadPool.QueueUserWorkItem can take it. count
        /// starts at 1, which allows one retry.
        /// </summary>
        public void Run(Object state)
        {
            int count = 1;
            if (DownLoadFile(url, file, count))
            {
                lock(locker)
                {
                    batch.num++;
                }
            }
            else
            {
                lock (locker)
                {
                    batch.num++;
                    batch.failed++;
                }
            }
        }
        public static bool IsFinish(Batch batch)
        {
            return batch.max <= batch.num;
        }
        /// <summary>
        /// 批中是否有文件下载失败
        /// </summary>
        public static bool IsFailed(Batch batch)
        {
            return batch.failed > 0;
        }
        public static bool DownLoadFile(string URL, string Filename, int count)
        {
            try
            {
                try
                {
                    FileInfo dirInfo = new FileInfo(Filename);
                    // Errors while creating the directory are swallowed; if the folder is still
                    // missing, the FileStream open below fails and the retry path handles it.
                    if (dirInfo != null && dirInfo.Directory != null && !dirInfo.Directory.Exists)
                    {
                        YSFile.CreateDir(dirInfo.Directory.FullName);
                    }
                }catch{ }
                
                //开始下载..（出错时也关闭响应与文件，重试才能再打开同一文件）
                using (HttpWebResponse r=(HttpWebResponse)((HttpWebRequest)HttpWebRequest.Create(URL)).GetResponse())
                using (Stream str= r.GetResponseStream())
                using (Stream stw = new FileStream(Filename, FileMode.Create))
                {
                    byte[] by= new byte[1024];
                    int i= str.Read(by,0,by.Length);
                    while (i > 0)
                    {
                        Application.DoEvents();
                        stw.Write(by,0,i);
                        i = str.Read(by, 0, by.Length);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // Example: the first failure (count 1) retries with count 2, and a second failure
                // returns false, so there are at most two attempts.
                if (count < 2)
                {
                    count++;
                    return DownLoadFile(URL, Filename, count);
                }
                return false;
            }
        }
    }

    //下载文件方法
    public class SingleFileDownload
    {
        public delegate void SingleFileDownloadCall(bool result);
        private string url;
        private string savepath;
        private int timeout;

        public SingleFileDownload(string url, string savepath, int timeout = 10000)
        {
            this.url = url;
            this.savepath = savepath;
            this.timeout = timeout;
        }
        public void Start(SingleFileDownloadCall call)
        {
            FileDownloadThread.Batch batch = FileDownloadThread.Create(1);
            ThreadPool.QueueUserWorkItem(new FileDownloadThread(batch, 1, url, savepath).Run);

            ThreadPool.QueueUserWorkItem(delegate(Object a)
            {
                // Example: the default 10000 gives 2000 polls of 5 ms. On timeout the callback
                // receives false while the download itself may still be running.
                int loop = timeout/5;
                while (loop > 0)
                {
                    loop--;
                    if (FileDownloadThread.IsFinish(batch))
                    {
                        // true only when the batch recorded no failed download.
                        call(!FileDownloadThread.IsFailed(batch));
                        return;
                    }
                    Thread.Sleep(5);
                }
                call(false);
            });
        }
    }
}
