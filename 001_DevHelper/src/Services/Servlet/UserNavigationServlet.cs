/*
 * Routes under /siten: list, get, save and delete pass their matching path to the inherited
 * PostExcute, while gethtml fetches a web page itself and extracts its title, description and
 * icon. The page is downloaded with CsharpHttpHelper and parsed with HtmlAgilityPack; found values
 * are added to the response through SetRtn under the keys title, desc and ico.
 */
using System;
using System.Linq;
using DevHelper.http;
using HtmlAgilityPack;
using YxHttpServer;
using System.Net;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Web;
using DevHelper.Utils;

namespace DevHelper.Services.Servlet
{
    [HttpUrl("/siten")]
    public class UserNavigationServlet : BaseServlet
    {
        [HttpUrl("/loadList")]
        public Response LoadList(HttpRequest request, HttpResponse response)
        {
            return PostExcute("/siten/loadList", request, response);
        }

        //获取单个信息
        [HttpUrl("/get")]
        public Response getSiteNavigation(HttpRequest request, HttpResponse response)
        {
            return PostExcute("/siten/get", request, response);
        }

        [HttpUrl("/gethtml")]
        public Response GetSiteHtml(HttpRequest request, HttpResponse response)
        {
            Response rtn = new Response();

            //根据信息获取
            JObject jsonParam=JsonConvert.DeserializeObject<JObject>(HttpUtility.UrlDecode(GetJsonValue(request)));
            // The request JSON is URL-decoded and must contain url; it serves both for the fetch
            // and for resolving relative icon paths.
            string url=CommonUtils.ObjectToString(jsonParam["url"]);

            CsharpHttpHelper.HttpHelper http = new CsharpHttpHelper.HttpHelper();
            CsharpHttpHelper.HttpItem item = new CsharpHttpHelper.HttpItem();
            item.URL = url;//URL     必需项
            item.Method = "get";

            CsharpHttpHelper.HttpResult result = http.GetHtml(item);
            // Any status other than 200 skips parsing, and the response is still marked success
            // with no title, desc or ico.
            if(result.StatusCode==HttpStatusCode.OK) {
               //请求成功 HttpResult
                
                  HtmlDocument dom = new HtmlDocument();
                  dom.LoadHtml(result.Html);
                  //HTML文档节点
                  HtmlNode root = dom.DocumentNode;
                //获取标题
                HtmlNode titleNode= root.SelectSingleNode("/html/head/title");
                // The XPath only finds a title directly under html/head in the parsed tree.
                if(titleNode!=null)
                {
                    rtn.SetRtn("title", titleNode.InnerText);
                }
                HtmlNodeCollection metaNodes=root.SelectNodes("/html/head/meta");
                if (metaNodes != null)
                {
                    foreach (HtmlNode item1 in metaNodes)
                    {
                        // The default "a" means a meta tag without a name attribute never matches;
                        // only the first description meta is used.
                        string temp=item1.GetAttributeValue("name", "a");
                        if("description".Equals(temp))
                        {
                            rtn.SetRtn("desc", item1.GetAttributeValue("content", ""));
                            break;
                        }
                    }
                }

                HtmlNodeCollection links = root.SelectNodes("/html/head/link");
                if (links != null)
                {
                    foreach (HtmlNode item1 in links)
                    {
                        // Contains matches any rel holding "icon", such as "shortcut icon"; the
                        // first match in document order is taken.
                        string temp = item1.GetAttributeValue("rel", "a");
                        //图标
                        if (temp.Contains("icon"))
                        {
                            string icon=item1.GetAttributeValue("href", "");
                            
                            //相对路径处理
                            if(icon.Equals("favicon.ico"))
                            {
                                icon = url.Substring(0, url.IndexOf("/", 9)+1) + icon;
                            }else if(icon.StartsWith("./"))
                            {
                                // The leading "./" is dropped and the rest appended to the same
                                // prefix; other relative forms, such as a path starting with "/",
                                // are returned as written.
                                icon = url.Substring(0, url.IndexOf("/", 9) + 1) + icon.Substring(2);
                            }
                            rtn.SetRtn("ico", icon);
                            break;
                        }
                    }
                }

            }
            return rtn.Ok("000000", "success"); 
        }

        [HttpUrl("/save")]
        public Response saveSiteNavigation(HttpRequest request, HttpResponse response)
        {
            return PostExcute("/siten/save", request, response);
        }
        [HttpUrl("/del")]
        public Response delSiteNavigation(HttpRequest request, HttpResponse response)
        {

            return PostExcute("/siten/del", request, response);
        }
    }
}
