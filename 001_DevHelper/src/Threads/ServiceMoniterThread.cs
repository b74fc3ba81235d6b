/*
 * Starts the program's services: the local HTTP server on Constants.Port with the web root
 * Constants.WorkDir, the local WebSocket server and the watcher of the web root's files, makes sure
 * AppDir/userData exists, then logs in on a pool thread. reflesh reloads the logged-in user's clocks and e-mails.
 */
using DevHelper.Common;
using DevHelper.Services;
using GarlaVan;
using System.Threading;

namespace DevHelper.Threads
{
    public class ServiceMoniterThread
    {
        public static ServiceMoniterThread Instance = new ServiceMoniterThread();

        private DAHttpServer server;

        public void Start()
        {
            server = new DAHttpServer(Constants.WorkDir, "127.0.0.1", Constants.Port);
            server.Start();
            WebSocketServer.Instance.Start();
            WorkDirWatcher.Start();
            YSFile.CreateDir(Constants.AppDir + "/userData");
            ThreadPool.QueueUserWorkItem(a => UserInit.LoadLocalUserData());
        }

        public void reflesh()
        {
            ClockThread.Instance.reflesh();
            EmailBatchThread.Instance.reflesh();
        }
    }
}
