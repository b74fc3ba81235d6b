/*
 * Checks and refreshes an extension app's files under Constants.WorkDir and then tells a CefCmd
 * client whether the app can open. Start works like ExtendAppLoadThread.Start: it gets the file
 * list from the public static FuncData cache or from /appFiles/get, queues a download for each
 * entry whose MD5 differs, and then a watcher sends "app.open" with "ok", or with "no" on failure
 * or timeout. FuncData is also searched by ExtendAppLoadThread.GetFuncFileDataByPath.
 */
using DevHelper.http;
using DevHelper.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GarlaVan;

namespace DevHelper.Threads
{
    /// <summary>
    /// 扩展功能更新线程
    /// </summary>
    public class FunctionUpdateThread
    {
        private long funcId;
        /// <summary>
        /// Optional. Without a client the files are still synced, but nothing is reported.
        /// </summary>
        private CefCmd client;

        /// <summary>
        /// Public so ExtendAppLoadThread can search it; it is read and written without a lock.
        /// </summary>
        public static Dictionary<long, FuncFileData> FuncData = new Dictionary<long, FuncFileData>();

        public FunctionUpdateThread(long appId)
        {
            this.funcId = appId;
        }

        public void SetClient(CefCmd client)
        {
            this.client = client;
        }

        public void Start()
        {
            FuncFileData ffd = GetFuncFileData(funcId);
            object data = null;
            JObject para = new JObject();
            // The same object is used as the request body and as the payload of the "app.open"
            // message.
            para.Add("appId",funcId);
            
            if (ffd == null)
            {
                data = HttpHelper.Post("/appFiles/get", para, 3000, 3000).response.rtn["data"];
                if (data != null)
                {
                    AddFuncFileData(funcId, data);
                }
            }
            else
            {
                data = ffd.Data;
            }

            if (data is JArray)
            {
                JArray arr = (JArray)data;
                FileDownloadThread.Batch batch = FileDownloadThread.Create(arr.Count);
                int num = 0;
                foreach (JObject item in arr)
                {
                    string realurl = item["url"].ToString();
                    string dir = item["dirpath"].ToString();
                    if (!dir.StartsWith("/"))
                    {
                        dir = "/" + dir;
                    }
                    string md5 = item["md5"].ToString();

                    string path = Constants.WorkDir + dir;
                    // Entries that resolve outside WorkDir count as done without a download.
                    if (!IsUnderWorkDir(path))
                    {
                        FileDownloadThread.Ok(batch);
                        continue;
                    }
                    if (!CommonUtils.FileCheckMd5(path, md5))
                    {
                        YSFile.CreateDir(path.Substring(0, path.LastIndexOf("/")));
                        ThreadPool.QueueUserWorkItem(new FileDownloadThread(batch, ++num, realurl, path).Run);
                    }
                    else
                    {
                        FileDownloadThread.Ok(batch);
                    }
                }

                if (client != null)
                {
                    ThreadPool.QueueUserWorkItem(delegate(object a)
                    {
                        // 6500 polls with a 5 ms sleep each, roughly 32.5 s, before "no" is sent.
                        int loop = 6500;
                        while (loop > 0)
                        {
                            loop--;
                            if (FileDownloadThread.IsFinish(batch))
                            {
                                // "no" whenever at least one file in the batch failed both
                                // attempts.
                                client.Send("app.open", FileDownloadThread.IsFailed(batch) ? "no" : "ok", null, para);
                                return;
                            }
                            Thread.Sleep(5);
                        }
                        client.Send("app.open", "no", null, para);
                    });
                }
            }
        }

        private static bool IsUnderWorkDir(string path)
        {
            try
            {
                string root = Path.GetFullPath(Constants.WorkDir + "/");
                string full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private FuncFileData GetFuncFileData(long id)
        {
            FuncFileData ffd = null;
            if (FuncData.ContainsKey(id))
            {
                ffd = FuncData[id];
                // An entry older than 1800000 returns null but stays in the dictionary. If the
                // refetch then returns no data, the stale entry remains visible to
                // GetFuncFileDataByPath.
                if (RenroTia.ConvertDateTimeToLong() - ffd.Time > 1800000)
                {
                    ffd = null;
                }
            }
            return ffd;
        }

        private void AddFuncFileData(long id, object data)
        {

            if (FuncData.ContainsKey(id))
            {
                FuncData.Remove(id);
            }
            FuncFileData ffd = new FuncFileData()
            {
                Id = id,
                Data = data,
                Time = RenroTia.ConvertDateTimeToLong()
            };
            FuncData.Add(id, ffd);
        }
    }

    /// <summary>
    /// One cached server file list: Id is the app id, Data holds the raw "data" value (a JArray
    /// when it is a list), and Time is when it was stored.
    /// </summary>
    public class FuncFileData
    {
        public long Id
        {
            get;
            set;
        }

        public Object Data
        {
            get;
            set;
        }

        public long Time
        {
            get;
            set;
        }
    }
}
