/*
 * Makes sure an extension app's files under Constants.WorkDir match the server's file list before
 * the app's callback runs. Start reads the list from a static per-app cache or from /appFiles/get,
 * queues a thread-pool download for each entry whose MD5 differs, and lets a watcher poll the
 * Batch until it can call finish, which invokes the callback once. GetFuncFileDataByPath serves a
 * single path: it searches this cache and FunctionUpdateThread's cache for a matching entry and
 * downloads only that file before calling back.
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
    public class ExtendAppLoadThread
    {
        private long funcId;
        private LoadedCall loadedFunction;
        /// <summary>
        /// Guards finish so the LoadedCall runs at most once per instance.
        /// </summary>
        private bool called;
        public ExtendAppLoadThread(long appId, LoadedCall call)
        {
            this.funcId = appId;
            this.loadedFunction = call;
        }

        public void finish()
        {
            if (!called)
            {
                called = true;
                loadedFunction();
            }
            // The shared load timestamp is refreshed on every finish call, including repeated
            // ones.
            loadedtime = RenroTia.ConvertDateTimeToLong();
        }

        public void Start()
        {
            loadedtime = RenroTia.ConvertDateTimeToLong();
            FuncFileData ffd = GetFuncFileData(funcId);
            object data = null;
            JObject param = new JObject();
            param.Add("appId", funcId);
            if (ffd == null)
            {
                // The list is cached only when the server returns a non-null data value; the
                // request uses 3000 timeouts.
                data = HttpHelper.Post("/appFiles/get", param, 3000, 3000).response.rtn["data"];
                if (data != null)
                {
                    AddFuncFileData(funcId, data);
                }
            }
            else
            {
                data = ffd.Data;
            }

            // When the data is not a JArray, for example null, finish runs at once and no files
            // are checked.
            if (data is JArray)
            {
                JArray arr = (JArray)data;
                // The batch size equals the entry count. Every entry either queues one download or
                // counts itself done, so the batch finishes once each entry is settled.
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
                    // A dirpath that resolves outside WorkDir, such as "/../x", is counted as done
                    // and never downloaded.
                    if (!IsUnderWorkDir(path))
                    {
                        FileDownloadThread.Ok(batch);
                        continue;
                    }
                    // A missing file hashes to "", so it is downloaded unless the listed md5 is
                    // also empty.
                    if (!CommonUtils.FileCheckMd5(path, md5))
                    {
                        // dir always starts with "/", so LastIndexOf finds a separator and the
                        // parent directory is created first.
                        YSFile.CreateDir(path.Substring(0, path.LastIndexOf("/")));
                        ThreadPool.QueueUserWorkItem(new FileDownloadThread(batch, ++num, realurl, path).Run);
                    }
                    else
                    {
                        FileDownloadThread.Ok(batch);
                    }
                }

                if (loadedFunction != null)
                {
                    ThreadPool.QueueUserWorkItem(delegate(object a)
                    {
                        // Up to 65000 polls with a 5 ms sleep each, roughly 325 s. finish runs at
                        // the end whether or not the downloads finished or failed.
                        int loop = 65000;
                        while (loop > 0)
                        {
                            loop--;
                            if (FileDownloadThread.IsFinish(batch))
                            {
                                finish();
                                return;
                            }
                            Thread.Sleep(5);
                        }
                        finish();
                    });
                }
            }
            else {
                finish();
            }
        }

        //for extend app
        private static Dictionary<long, FuncFileData> FuncData = new Dictionary<long, FuncFileData>();
        public static long loadedtime = 0;//上次加载校验时间
        /// <summary>
        /// Returns null when the id is absent or when its entry is older than 3600000 by
        /// RenroTia.ConvertDateTimeToLong. A stale entry is also removed, so Start fetches the list
        /// again.
        /// </summary>
        private FuncFileData GetFuncFileData(long id)
        {
            FuncFileData ffd = null;
            if (FuncData.ContainsKey(id))
            {
                ffd = FuncData[id];
                if (RenroTia.ConvertDateTimeToLong() - ffd.Time > 3600000)
                {
                    FuncData.Remove(id);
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
        /// <summary>
        /// 获取command
        /// </summary>
        /// <param name="path"></param>
        /// <param name="call"></param>
        public static void GetFuncFileDataByPath(string path, LoadedCall call)
        {
            // Paths under /apps/extend_apps call back at once without any check.
            if (path.StartsWith("/apps/extend_apps"))
            {
                call();
                return;
            }
            // When this class's cache is empty, the callback runs at once, even if
            // FunctionUpdateThread's cache has entries.
            if (FuncData.Values.Count == 0)
            {
                call();
                return;
            }

            int count = 0;
            foreach (FuncFileData item in FuncData.Values)
            {
                JArray list = item.Data as JArray;
                if (list != null)
                {
                    count += checkss(path, list, call);
                }
            }

            // Searches FunctionUpdateThread's cache as well. Each list with a matching entry
            // triggers its own callback, so a path found in two lists calls back twice.
            foreach (FuncFileData item in FunctionUpdateThread.FuncData.Values)
            {
                JArray list = item.Data as JArray;
                if (list != null)
                {
                    count += checkss(path, list, call);
                }
            }
           
            // A path listed nowhere still gets exactly one callback.
            if (count == 0)
            {
                call();
                return;
            }

        }

        /// <summary>
        /// Returns 1 when the list has an entry whose dirpath, with a leading "/", equals path, and
        /// 0 otherwise. It stops at the first match and calls back either at once or after the
        /// single download ends, successful or not.
        /// </summary>
        private static int checkss(string path, JArray list, LoadedCall call)
        {
            int count = 0;
            foreach (JObject item in list)
            {
                string realurl = item["url"].ToString();
                string dir = item["dirpath"].ToString();
                if (!dir.StartsWith("/")) {
                    dir = "/" + dir;
                }
                if (path.Equals(dir))
                {
                    count++;
                    Console.WriteLine("=1==>" + path);
                    string md5 = item["md5"].ToString();
                    string localpath = Constants.WorkDir + dir;
                    if (!IsUnderWorkDir(localpath))
                    {
                        call();
                        break;
                    }
                    if (!CommonUtils.FileCheckMd5(localpath, md5))
                    {
                        Console.WriteLine("=2==>" + path);
                        YSFile.CreateDir(localpath.Substring(0, localpath.LastIndexOf("/")));
                        //下载文件
                        SingleFileDownload singl = new SingleFileDownload(realurl, Constants.WorkDir + path, 5000);
                        singl.Start(delegate(bool result) {
                                call();
                        });
                    }
                    else
                    {
                        Console.WriteLine(path + "==> 恢复");
                        call();
                    }
                    break;
                }
            }

            return count;
        }

        /// <summary>
        /// GetFullPath resolves ".." segments before the prefix test. The trailing separator on
        /// root keeps a sibling folder whose name starts with the same text from passing, and any
        /// path GetFullPath rejects counts as outside.
        /// </summary>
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

        public delegate void LoadedCall();

    }
}
