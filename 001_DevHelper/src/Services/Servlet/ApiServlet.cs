/*
 * Defines the /api routes of the local server. Each method's HttpUrl joins the class prefix, and
 * the method forwards the request through BaseServlet's PostExcute under the same path, returning
 * that Response. Login and Logout add local steps. After a successful login, the user is copied
 * into DataCache.loginUser and written to userData/uld.jpeg, the token and services are refreshed,
 * the form is updated and an InnerWsSocket is opened. Logout clears the stored user first and, on
 * success, reloads local data and updates the form on the UI thread.
 */
using YxHttpServer;
using System;
using System.IO;
using GarlaVan;
using Newtonsoft.Json;
using DevHelper.Utils;
using DevHelper.Common;
using DevHelper.Win32;
using System.Windows.Forms;
using DevHelper.http;

namespace DevHelper.Services.Servlet
{
    /// <summary>
    /// 用户管理
    /// </summary>
    [HttpUrl("/api")]
    public class ApiServlet : BaseServlet
    {
        [HttpUrl("/session")]
        public Response GetSession(HttpRequest request, HttpResponse response)
        {
            return PostExcute("/api/session", request, response);
        }

        [HttpUrl("/login")]
        public Response Login(HttpRequest request, HttpResponse response)
        {
            Response rtnObj = PostExcute("/api/login", request, response);
            // Only code 000000 counts as success. rtn["data"] must then be a JSON object, or this
            // cast throws outside the try below.
            if (rtnObj.code != null && "000000".Equals(rtnObj.code))
            {
                Newtonsoft.Json.Linq.JObject userObj = (Newtonsoft.Json.Linq.JObject)rtnObj.rtn["data"];
                try
                {
                    // A new User replaces any previous one, and visitor is set to false for a
                    // server login.
                    DataCache.loginUser = new User();
                    DataCache.loginUser.rowId = CommonUtils.ObjectToLong(userObj["rowId"]);
                    DataCache.loginUser.account = CommonUtils.ObjectToString(userObj["account"]);
                    DataCache.loginUser.name = CommonUtils.ObjectToString(userObj["name"]);
                    DataCache.loginUser.password = CommonUtils.ObjectToString(userObj["password"]);
                    DataCache.loginUser.company = CommonUtils.ObjectToString(userObj["company"]);
                    DataCache.loginUser.dept = CommonUtils.ObjectToString(userObj["dept"]);
                    DataCache.loginUser.position = CommonUtils.ObjectToString(userObj["position"]);
                    DataCache.loginUser.email = CommonUtils.ObjectToString(userObj["email"]);
                    DataCache.loginUser.mobile = CommonUtils.ObjectToString(userObj["mobile"]);
                    DataCache.loginUser.idcard = CommonUtils.ObjectToString(userObj["idcard"]);
                    DataCache.loginUser.trueName = CommonUtils.ObjectToString(userObj["trueName"]);
                    DataCache.loginUser.qq = CommonUtils.ObjectToString(userObj["qq"]);
                    DataCache.loginUser.wx = CommonUtils.ObjectToString(userObj["wx"]);
                    DataCache.loginUser.zfb = CommonUtils.ObjectToString(userObj["zfb"]);
                    DataCache.loginUser.remark = CommonUtils.ObjectToString(userObj["remark"]);
                    DataCache.loginUser.vip = CommonUtils.ObjectToInt(userObj["vip"]);
                    DataCache.loginUser.vipExpiryDate = CommonUtils.ObjectToLong(userObj["vipExpiryDate"]);
                    DataCache.loginUser.visitor = false;
                    // Logout sets this back to null.
                    Constants.u55624 = CommonUtils.AccToUserId(DataCache.loginUser.account);

                    //本地记录登录用户
                    string path = Constants.AppDir + "/userData/uld.jpeg";
                    // The file key is derived through EEApi.TextEncryptToHex from
                    // Constants.u8841562 and UserInit.udkey. Only its first 16 characters are
                    // passed to the write, so a shorter result throws and fails the login.
                    string key = EEApi.TextEncryptToHex(Constants.u8841562, UserInit.udkey, "");
                    string content = JsonConvert.SerializeObject(DataCache.loginUser);
                    YSFile.writeFileByString(path, content, true, key.Substring(0, 16));

                    // Token parsing has its own empty catch, so a missing or malformed token keeps
                    // the previous DataCache.token and does not fail the login.
                    try
                    {
                        string token = CommonUtils.ObjectToString(rtnObj.rtn["token"]);
                        if (token != null && token.Trim().StartsWith("{"))
                        {
                            UserToken ut = JsonConvert.DeserializeObject<UserToken>(token);
                            if (ut != null)
                            {
                                DataCache.token = ut;
                            }
                        }
                    }
                    catch { }

                    //刷新服务

                    Threads.ServiceMoniterThread.Instance.reflesh();
                    Program.Form.SetLoginUser();

                    WebSocket.InnerWsSocket iws = new WebSocket.InnerWsSocket();
                    iws.open();
                }
                catch (Exception ex)
                {
                    //本地保存、刷新服务、界面或连接出错：记录并告知页面
                    request.Logger.Error("登录后本地处理失败：" + ex.Message, ex);
                    // Turns the reply into a failure with code 999999, even though the remote
                    // login succeeded and DataCache.loginUser is already set.
                    rtnObj.No("999999", "登录失败：" + ex.Message);
                }
            }
            return rtnObj;
        }

        [HttpUrl("/acccheck")]
        public Response AccCheck(HttpRequest request, HttpResponse response)
        {
            return PostExcute("/api/acccheck", request, response);
        }

        [HttpUrl("/reg")]
        public Response Register(HttpRequest request, HttpResponse response)
        {
            return PostExcute("/api/reg", request, response);
        }

        [HttpUrl("/logout")]
        public Response Logout(HttpRequest request, HttpResponse response)
        {
            //登出，清空本地用户信息
            try
            {
                // Local state is cleared before the call is forwarded, so the stored user is gone
                // even if logout fails; a delete error is only written to the console.
                Constants.u55624 = null;
                File.Delete(Constants.AppDir + "/userData/uld.jpeg");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            Response r = PostExcute("/api/logout", request, response);
            // Local reload and form updates run only when the forwarded call succeeds; the form
            // work is queued with BeginInvoke to run on the UI thread.
            if (r.success)
            {
                UserInit.LoadLocalUserData();

                Program.Form.BeginInvoke(new MethodInvoker(() =>
                {
                    Program.Form.SetLoginUser();
                    Program.Form.ExitBrowser();
                }));
            }
            return r;
        }

        [HttpUrl("/heart")]
        public Response Heart(HttpRequest request, HttpResponse response)
        {
            return PostExcute("/api/heart", request, response);
        }

        [HttpUrl("/signin")]
        public Response Signin(HttpRequest request, HttpResponse response)
        {
            return PostExcute("/api/signin", request, response);
        }

        [HttpUrl("/sign")]
        public Response Sign(HttpRequest request, HttpResponse response)
        {
            return PostExcute("/api/sign", request, response);
        }

        [HttpUrl("/ex")]
        public Response Exchange(HttpRequest request, HttpResponse response)
        {
            return PostExcute("/api/ex", request, response);
        }
    }
}
