/*
 * Watches Constants.WorkDir (the web root, created if missing) with a FileSystemWatcher, subfolders included.
 * A file that is changed, deleted or renamed is queued once in DataCache.FileChangQueue as a "/"-rooted path
 * with "/" separators, like the dirpath values of /appFiles/get (e.g. "/lib/a.js"); MainForm's file timer
 * takes the paths one by one and restores them through ExtendAppLoadThread.GetFuncFileDataByPath. Events are
 * raised on the UI thread of Program.Form, the thread that reads the queue, once the form exists.
 */
using DevHelper.Services;
using System.IO;

namespace DevHelper.Threads
{
    public class WorkDirWatcher
    {
        private static FileSystemWatcher watcher;

        /// <summary>
        /// 开始监控工作目录（再次调用时改为监控当前的 WorkDir）
        /// </summary>
        public static void Start()
        {
            if (watcher != null)
            {
                watcher.Dispose();
            }
            string root = Path.GetFullPath(Constants.WorkDir).TrimEnd('/', '\\');
            Directory.CreateDirectory(root);
            watcher = new FileSystemWatcher(root);
            watcher.IncludeSubdirectories = true;
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size;
            watcher.SynchronizingObject = Program.Form;
            watcher.Changed += (s, e) => Add(root, e.FullPath);
            watcher.Deleted += (s, e) => Add(root, e.FullPath);
            watcher.Renamed += (s, e) =>
            {
                Add(root, e.OldFullPath);
                Add(root, e.FullPath);
            };
            watcher.EnableRaisingEvents = true;
        }

        private static void Add(string root, string fullPath)
        {
            if (Directory.Exists(fullPath) || !fullPath.StartsWith(root))
            {
                return;
            }
            string path = fullPath.Substring(root.Length).Replace('\\', '/');
            if (!path.StartsWith("/"))
            {
                path = "/" + path;
            }
            lock (DataCache.FileChangQueue)
            {
                if (!DataCache.FileChangQueue.Contains(path))
                {
                    DataCache.FileChangQueue.Enqueue(path);
                }
            }
        }
    }
}
