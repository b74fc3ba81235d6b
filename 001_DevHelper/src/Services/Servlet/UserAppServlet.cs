/*
 * Passes /userApp/loadUserAppList with the request to the inherited PostExcute and, when the
 * result carries code "000000", rebuilds DataCache.UserRight as a map from each row's deskIconId
 * to its rowId before returning the result unchanged.
 */
using System;
using YxHttpServer;
using DevHelper.http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DevHelper.Utils;
using YxHttpServer.Common;

namespace DevHelper.Services.Servlet
{
    [HttpUrl("/userApp")]
    public class UserAppServlet : BaseServlet
    {
        
        [HttpUrl("/loadUserAppList")]
        public Response LoadUserAppList(HttpRequest request, HttpResponse response)
        {
            

            Response rst= PostExcute("/userApp/loadUserAppList", request, response);
            if(rst.code!=null && "000000".Equals(rst.code))
            {
                // Errors while reading the list are swallowed so the result is still returned;
                // since the cache is cleared first, a failure part-way leaves it partly filled.
                try
                {
                    JArray datas = (JArray)rst.rtn["data"];
                    if (datas != null)
                    {
                        DataCache.UserRight.Clear();
                        foreach (JObject item in datas)
                        {
                            //缓存桌面ID与权限ID
                            long deskIconId = CommonUtils.ObjectToLong(item["deskIconId"]);
                           // When several rows share a deskIconId, the first row's rowId is kept.
                           if (!DataCache.UserRight.ContainsKey(deskIconId))
                            {
                                DataCache.UserRight.Add(deskIconId, CommonUtils.ObjectToLong(item["rowId"]));
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }

            }
            
            return rst;
        }
    }
}
