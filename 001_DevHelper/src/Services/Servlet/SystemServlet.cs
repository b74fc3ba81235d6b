/*
 * Routes under /sys, each passing its matching path with the request and response to the inherited
 * PostExcute and returning that result. loadUserApps also refreshes DataCache.UserApps from the
 * returned list and gives the row id of the app named emailGroupSend to EmailBatchThread.Instance,
 * so that cache and that id change only when this route is called and returns the success code.
 */
using System;
using YxHttpServer;
using DevHelper.http;
using Newtonsoft.Json.Linq;
using DevHelper.Utils;
using DevHelper.Entitys;
using DevHelper.Threads;

namespace DevHelper.Services.Servlet
{
    [HttpUrl("/sys")]
    public class SystemServlet : BaseServlet
    {
        [HttpUrl("/loadUserApps")]
        public Response loadUserApps(HttpRequest request, HttpResponse response)
        {
            Response rst = PostExcute("/sys/loadUserApps", request, response);
            // "000000" is the success code; with any other code the caches are left as they were.
            if(rst.code== "000000") {
                // The explicit cast throws if data is present but is not a JSON array.
                JArray datas = (JArray)rst.rtn["data"];
                if(datas != null) {
                    // Cleared before refilling, so the cache holds only the latest list; an
                    // exception part-way leaves it partly filled.
                    DataCache.UserApps.Clear();
                    foreach (JObject item in datas)
                    {
                        //缓存应用ID
                        long id = CommonUtils.ObjectToLong(item["rowId"]);
                        // Keyed by rowId, with the app's levels stored alongside.
                        DataCache.UserApps.Add(id, new AppInfo { rowId=id,
                            levels=CommonUtils.ObjectToInt(item["levels"])
                             });

                        string appName = CommonUtils.ObjectToString(item["name"]);
                        if("emailGroupSend".Equals(appName)) {
                            // If several apps share that name, the last one in the list wins; if
                            // none does, appId keeps its earlier value.
                            EmailBatchThread.Instance.appId = id;
                        }
                    }
                }
            }
            return rst;
        }

        [HttpUrl("/appcenter")]
        public Response LoadAppcenter(HttpRequest request, HttpResponse response)
        {
            // The result is returned unchanged, whatever its code.
            Response rst = PostExcute("/sys/appcenter", request, response);
            if (rst.code == "000000")
            {
                JArray datas = (JArray)rst.rtn["data"];
                
            }
            return rst;
        }

        [HttpUrl("/loadClassifyApp")]
        public Response loadClassifyApp(HttpRequest request, HttpResponse response)
        {
            return PostExcute("/sys/loadClassifyApp", request, response);
        }

        [HttpUrl("/loadAppList")]
        public Response LoadAppList(HttpRequest request, HttpResponse response)
        {
            
            return PostExcute("/sys/loadAppList", request, response);
        }

        [HttpUrl("/loadClassify")]
        public Response LoadClassify(HttpRequest request, HttpResponse response)
        {
            return PostExcute("/sys/loadClassify", request, response);
        }

        [HttpUrl("/addApp")]
        public Response AddApp(HttpRequest request, HttpResponse response)
        {
            return PostExcute("/sys/addApp", request, response);
        }
        

    }
}
