/*
 * Runs a local HTTP server on YxHttpServer. GET requests map the URL onto files under ServerRoot:
 * folders without index.html are listed, and other paths go to ResponseHander.FromFile along with
 * the 404 page. POST requests are routed by reflection to servlet methods marked with
 * HttpUrlAttribute, which the constructor collects into the static HAND_DICT table that Route
 * reads. Both GET and POST first pass RefuseForeign, which answers 403 unless the host and client
 * address are local.
 */
using YxHttpServer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using GarlaVan;

namespace DevHelper.Services
{
    /// <summary>
    /// Http文件服务器
    /// </summary>
    public class DAHttpServer : HttpServer
    {
        // 数据处理函数词典
        private static Dictionary<string, HttpCallItem> HAND_DICT = new Dictionary<string, HttpCallItem>();

        // 404
        private static string page404 = null;

        // 是否设置tk cookie
        private static bool settk = false;

        /// <summary>
        /// GetHttpServlets adds to the static HAND_DICT with Dictionary.Add, so a second
        /// construction in the same process throws on the first repeated route.
        /// </summary>
        public DAHttpServer(string root, string ipAddress, int port)
            : base(ipAddress, port, root)
        {
            GetHttpServlets(HAND_DICT);//添加自定义方法

            // The 404 page is read once here and reused for every GET.
            page404 = YSFile.readFileToString(Constants.WorkDir + "/404.html", false, "1");
        }

        public override void OnPost(HttpRequest request, HttpResponse response)
        {
            // A refused request has already been answered, so OnPost returns without sending
            // again.
            if (RefuseForeign(request, response)) return;
            // Route's JSON text, or an empty string, is sent with status 200 even when no servlet
            // matched.
            string str = Route(request, response);
            response.Headers["Server"] = "DaHttpServer";
            response.SetContent(str);
            response.ContentEncoding = "utf-8";
            response.StatusCode = "200";
            response.ContentType = "text/html; charset=UTF-8";
            response.Send();
        }

        public override void OnGet(HttpRequest request, HttpResponse response)
        {
            response.SetHeader("Server", "DevHelper");

            String filename = request.URL;
            // Turns slashes into backslashes, strips every \.. sequence and the leading backslash.
            // For example, /docs/a.txt becomes docs\a.txt.
            filename = filename.Replace("/", "\\").Replace("\\..", "").TrimStart('\\');

            if (RefuseForeign(request, response)) return;

            // Query and fragment are cut after the slash conversion; for example, /a.html?x=1 ends
            // as a.html.
            if (filename.IndexOf("?") != -1)
            {
                filename = filename.Substring(0, filename.IndexOf("?"));
            }
            if (filename.IndexOf("#") != -1)
            {
                filename = filename.Substring(0, filename.IndexOf("#"));
            }

            string requestedFile = Path.Combine(ServerRoot, filename);
            //只提供网站根目录之内的文件（反斜杠在此也按目录分隔符解析）
            string root = Path.GetFullPath(ServerRoot + Path.DirectorySeparatorChar);
            // Both sides are made absolute and end with a separator. That way a sibling such as
            // root2 does not match the prefix of root, while the root itself (an empty filename)
            // does; anything outside the root becomes null.
            if (!Path.GetFullPath(requestedFile.Replace('\\', Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar).StartsWith(root))
            {
                requestedFile = null;
            }
            // Paths with an extension, and null from the check above, go to FromFile along with
            // the 404 page.
            if (requestedFile == null || Path.GetExtension(requestedFile) != "")//是文件（根目录之外的为 404）
            {
                response = ResponseHander.FromFile(response, requestedFile, page404);
            }
            else if (Directory.Exists(requestedFile) && !File.Exists(requestedFile + "/index.html"))//是文件夹
            {
                requestedFile = Path.Combine(ServerRoot, requestedFile);
                String files = ListDirectory(requestedFile, filename);
                response = response.SetContent(files, Encoding.UTF8);
                response.ContentType = "text/html; charset=UTF-8";
            }
            else
            {
                requestedFile = Path.Combine(requestedFile, "index.html");
                response = ResponseHander.FromFile(response, requestedFile, page404);
                response.ContentType = "text/html; charset=UTF-8";
            }

            // settk is static, so only the first GET response in the process carries the tk
            // cookie, whichever file it serves.
            if (!settk)
            {
                response.SetHeader("Set-Cookie", "tk=" + Constants.tocc233d);
                settk = true;
            }

            response.Send();
        }

        public override void OnDefault(HttpRequest request, HttpResponse response)
        { }

        /// <summary>
        /// 非本机请求答 403 并返回 true：本机请求的 Host 主机名恰为 Constants.Domain 或 127.0.0.1，且客户端地址为 127.0.0.1
        /// </summary>
        private static bool RefuseForeign(HttpRequest request, HttpResponse response)
        {
            // The port is dropped from Host, so localhost:8080 is compared as localhost. It must
            // equal Constants.Domain, ignoring case, or be exactly 127.0.0.1.
            string host = request.UserHost.Split(':')[0];
            if ((host.Equals(Constants.Domain, StringComparison.OrdinalIgnoreCase) || host == "127.0.0.1")
                && request.UserAddress.IndexOf("127.0.0.1") != -1)
            {
                return false;
            }
            response.StatusCode = "403";
            response.StatusDescription = "Please use this software locally.";
            response.SetContent("<!DOCTYPE html><html><head><meta charset=\"UTF-8\"></head><body>请在本机使用此软件.</body></html>", Encoding.UTF8);
            response.Send();
            return true;
        }

        #region 自定义Servlet处理 

        public static void GetHttpServlets(Dictionary<string, HttpCallItem> servletDict)
        {
            // Takes the public types of the assembly that defines HttpUrlAttribute and keeps those
            // carrying the attribute. Each public method that also has the attribute is registered
            // under the class URL plus the method URL; for example, /api and /login give
            // /api/login.
            Type[] types = Assembly.GetAssembly(typeof(DevHelper.http.HttpUrlAttribute)).GetExportedTypes();//获得此程序集中所有公开的类型
            Func<Attribute[], bool> IsMyAttribute = delegate(Attribute[] o)
           {
               foreach (Attribute a in o)
               {
                   if (a is DevHelper.http.HttpUrlAttribute)
                   {
                       return true;
                   }
               }
               return false;
           };
            types = types.Where<Type>(o => IsMyAttribute(Attribute.GetCustomAttributes(o, true))).ToArray<Type>();//Http的Attribute特性

            string mainUrl = "";
            string methodUrl = "";
            HttpServlet servletObj = null;
            foreach (Type clazz in types)
            {
                // This lookup ignores inherited attributes, so a class that only inherits the
                // attribute passes the filter above but registers nothing.
                object attrClazz = clazz.GetCustomAttributes(typeof(DevHelper.http.HttpUrlAttribute), false).FirstOrDefault();
                if (attrClazz != null)
                {
                    mainUrl = ((DevHelper.http.HttpUrlAttribute)attrClazz).HttpUrl;
                    MethodInfo[] methods = clazz.GetMethods();
                    foreach (MethodInfo method in methods)
                    {
                        object attrMethod = method.GetCustomAttributes(typeof(DevHelper.http.HttpUrlAttribute), false).FirstOrDefault();
                        if (attrMethod != null)
                        {
                            methodUrl = ((DevHelper.http.HttpUrlAttribute)attrMethod).HttpUrl;
                            // One instance is created per registered method, but Route uses it
                            // only for its type and creates a fresh instance on every call.
                            servletObj = (HttpServlet)Activator.CreateInstance(clazz);
                            servletDict.Add(mainUrl + methodUrl, new HttpCallItem
                            {
                                Servlet = servletObj,
                                Method = method
                            });
                        }
                    }
                }
            }
        }

        public static string Route(HttpRequest request, HttpResponse response)
        {
            String url = request.URL;
            url = url.Replace("/..", "");

            // The lookup key is the query text when the URL has a ?, otherwise the whole URL. For
            // example, /x?/api/login looks up /api/login.
            string key = url;
            if (url.IndexOf("?") != -1)
            {
                key = url.Substring(url.IndexOf("?") + 1);
                url = url.Substring(0, url.IndexOf("?"));
            }
            if (url.IndexOf("#") != -1)
            {
                url = url.Substring(0, url.IndexOf("#"));
            }
            if (HAND_DICT.ContainsKey(key))
            {
                HttpCallItem wsci = HAND_DICT[key];
                var method = wsci.Method;
                var obj = Activator.CreateInstance(wsci.Servlet.GetType());
                object[] parameters = new object[] { request, response };
                object rtn = null;
                try
                {
                    rtn = method.Invoke(obj, parameters);
                }
                catch (Exception ex)
                {
                    // A method that throws is logged and handled like a null result, so the caller
                    // gets an empty string.
                    request.Logger.Error("Call Servlet Method Error =>" + ex.Message, ex);
                }
                if (rtn == null)
                    return "";
                // A non-null result must be a DevHelper.http.Response, or this cast throws.
                return Newtonsoft.Json.JsonConvert.SerializeObject((DevHelper.http.Response)rtn);
            }
            else
            {
                // An unknown key is logged at debug level, and the caller gets an empty string.
                request.Logger.Debug("未初始化HTTP路由：" + key);
            }
            return "";
        }

        #endregion

        #region 目录浏览

        #region 转换实际物理路径成虚拟路径
        /// <summary>
        /// Makes links by cutting ServerRoot's length off each absolute path and trimming trailing
        /// backslashes; entries starting with .. pass unchanged. For example, root C:\site and
        /// C:\site\img give \img.
        /// </summary>
        private string ConvertPath(string[] urls)
        {
            string filenames = string.Empty;
            int basesize = this.ServerRoot.Length;
            foreach (string itemurl in urls)
            {
                string fname = itemurl.StartsWith("..") ? itemurl : itemurl.Substring(basesize).TrimEnd('\\');
                filenames += string.Format("<li><a href=\"{0}\">{0}</a></li>", fname);
            }
            return filenames;
        }

        #endregion


        #region 将目录列出来
        /// <summary>
        /// 将目录列出来
        /// </summary>
        /// <param name="requestDirectory">被请求目录物理路径(没有为FALSE)</param>
        /// <param name="requestURL">被请求的URL</param>
        /// <returns></returns>
        private string ListDirectory(string requestDirectory, string requestURL)
        {
            // The ../ link is added only when the request name is longer than one character, so
            // the root (an empty name) and any one-character name get none.
            string[] folders = requestURL.Length > 1 ? new string[] { "../" } : new string[] { };
            folders = folders.Concat<string>(Directory.GetDirectories(requestDirectory)).ToArray();//拿到所有文件夹
            string list_folders = ConvertPath(folders);

            string[] files = Directory.GetFiles(requestDirectory);//取到所有文件
            string list_files = ConvertPath(files);

            StringBuilder buffer = new StringBuilder();

            buffer.Append(String.Format("<html><head><title>{0}</title></head>", requestDirectory));
            // Files are listed before folders, and the page title shows the physical directory
            // path.
            buffer.Append(String.Format("<body><h1>{0}</h1><br/><ul>{1}{2}</ul></body></html>",
                    requestURL, list_files, list_folders));

            return buffer.ToString();
        }
        #endregion

        #endregion
    }

    public class HttpCallItem
    {
        public HttpServlet Servlet { get; set; }
        public MethodInfo Method { get; set; }
    }
}
