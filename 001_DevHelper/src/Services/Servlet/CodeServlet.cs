/*
 * Handles /code/cvb by sending the request's JSON parameter to EEApi.CSharpVBPost and mapping the
 * JSON reply onto a Response. The parameter is URI-decoded as UTF-8, stripped of _APPID and sent
 * in compact form; the reply passes through CommonUtils.Unicode4ToText before it is parsed.
 */
using System.Collections.Generic;
using System.Text;
using DevHelper.http;
using YxHttpServer;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Web;
using DevHelper.Win32;
using DevHelper.Utils;

namespace DevHelper.Services.Servlet
{
    [HttpUrl("/code")]
    public class CodeServlet : BaseServlet
    {
        [HttpUrl("/cvb")]
        public Response ConvertCode(HttpRequest request, HttpResponse response)
        {
            Response rtn = new Response();

            JObject jsonParam = JsonConvert.DeserializeObject<JObject>(HttpUtils.DecodeURI(GetJsonValue(request), System.Text.Encoding.UTF8));
            //去除不需要的值
            jsonParam.Remove("_APPID");

            JObject result = JsonConvert.DeserializeObject<JObject>(CommonUtils.Unicode4ToText( EEApi.CSharpVBPost(jsonParam.ToString(Formatting.None))));
            // When conversionOk is true, convertedCode becomes the data; an errorMessage is also
            // returned as success data, and only a top-level Message yields an error response. If
            // none of these keys appears, rtn is returned without Ok or No being called.
            if(CommonUtils.ObjectToBool(result["conversionOk"])) {
                rtn.Ok("000000", "success").SetData( CommonUtils.ObjectToString(result["convertedCode"]));
            }
            else
            {
                if(result["errorMessage"]!=null)
                {
                    rtn.Ok("000000", "success").SetData(CommonUtils.ObjectToString(result["errorMessage"]));
                }else if(result["Message"] != null)
                {
                    rtn.No("999999", "error").message= CommonUtils.ObjectToString(result["Message"]);
                }
            }
            

            


            return rtn;
        }
    }
}
