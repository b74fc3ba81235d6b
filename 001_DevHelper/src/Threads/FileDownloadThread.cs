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

        private static int max = 0;
        private static int num = 0;

        private static readonly object locker = new object();

        private readonly int i;
        private readonly string url = "";
        private readonly string file = "";

        public FileDownloadThread(int index, string url, string savepath)
        {
            i = index;
            this.url = url;
            this.file = savepath;
        }

        public static void Create(int count)
        {
            max = count;
            num = 0;
        }

        public static void Ok()
        {
            lock (locker)
            {
                num++;
            }
        }

        public void Run(Object state)
        {
            int count = 1;
            if (DownLoadFile(url, file, count))
            {
                lock(locker)
                {
                    num++;
                }
            }
            else
            {
                num++;
            }
        }
        public static bool IsFinish()
        {
            return max <= num;
        }
        public static bool DownLoadFile(string URL, string Filename, int count)
        {
            try
            {
                try
                {
                    FileInfo dirInfo = new FileInfo(Filename);
                    if (dirInfo != null && dirInfo.Directory != null && !dirInfo.Directory.Exists)
                    {
                        YSFile.CreateDir(dirInfo.Directory.FullName);
                    }
                }catch{ }
                
                //开始下载..
                HttpWebResponse r=(HttpWebResponse)((HttpWebRequest)HttpWebRequest.Create(URL)).GetResponse();
        
                long totalLength = r.ContentLength;
                Stream str= r.GetResponseStream();
                Stream stw = new FileStream(Filename, FileMode.Create);
                long totalDownloadByte = 0;

                byte[] by= new byte[1024];
                int i= str.Read(by,0,by.Length);
                while (i > 0)
                {
                    totalDownloadByte = (long)i + totalDownloadByte;
                    Application.DoEvents();
                    stw.Write(by,0,i);
                    i = str.Read(by, 0, by.Length);
                }
                stw.Close();
                str.Close();
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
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
            FileDownloadThread.Create(1);
            ThreadPool.QueueUserWorkItem(new FileDownloadThread(1, url, savepath).Run);

            ThreadPool.QueueUserWorkItem(delegate(Object a)
            {
                int loop = timeout/5;
                while (loop > 0)
                {
                    loop--;
                    if (FileDownloadThread.IsFinish())
                    {
                        call(true);
                        return;
                    }
                    Thread.Sleep(5);
                }
                call(false);
            });
        }
    }
}
