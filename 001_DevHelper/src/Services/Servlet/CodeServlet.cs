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
        public Response Vecode(HttpRequest request, HttpResponse response)
        {
            Response rtn = new Response();

            JObject jsonParam = JsonConvert.DeserializeObject<JObject>(HttpUtils.DecodeURI(GetJsonValue(request), System.Text.Encoding.UTF8));
            //去除不需要的值
            jsonParam.Remove("_APPID");

            JObject result = JsonConvert.DeserializeObject<JObject>(CommonUtils.Unicode4ToText( EEApi.CSharpVBPost(jsonParam.ToString(Formatting.None))));
            if(CommonUtils.ObjectToBool(result["conversionOk"])) {
                JToken temp = result["convertedCode"];
                rtn.Ok("000000", "success").SetData( CommonUtils.ObjectToString(temp));
            }
            else
            {
                if(result["errorMessage"]!=null)
                {
                    JToken temp = result["errorMessage"];
                    rtn.Ok("000000", "success").SetData(CommonUtils.ObjectToString(temp));
                }else if(result["Message"] != null)
                {
                    JToken temp = result["Message"];
                    rtn.No("999999", "error").message= CommonUtils.ObjectToString(temp);
                }
            }
            

            


            return rtn;
        }
    }
}
