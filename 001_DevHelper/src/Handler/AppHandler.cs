/*
 * Page command "app.open" (data: the extension app's id): brings the app's files up to date with
 * FunctionUpdateThread, which answers the page "app.open" ok or no with head {"appId":id}.
 */
using DevHelper.Threads;

namespace DevHelper.Handler
{
    public class AppHandler : JsEvent
    {
        public void open(CefCmd client, string data)
        {
            FunctionUpdateThread t = new FunctionUpdateThread(long.Parse(data));
            t.SetClient(client);
            t.Start();
        }
    }
}
