/*
 * Exposes /user/vecode, /user/upinfo and /user/mp, each passing its matching path with the request
 * and response to the inherited PostExcute and returning that result unchanged.
 */
using DevHelper.http;
using YxHttpServer;

namespace DevHelper.Services.Servlet
{
    [HttpUrl("/user")]
    public class UserServlet : BaseServlet
    {
        [HttpUrl("/vecode")]
        public Response Vecode(HttpRequest request, HttpResponse response)
        {
            return PostExcute("/user/vecode", request, response);
        }

        //修改用户基础信息
        [HttpUrl("/upinfo")]
        public Response Upinfo(HttpRequest request, HttpResponse response)
        {
            return PostExcute("/user/upinfo", request, response);
        }
        //修改密码
        [HttpUrl("/mp")]
        public Response ModifyPwd(HttpRequest request, HttpResponse response)
        {
            // No local checks are made on the request before it is passed on.
            return PostExcute("/user/mp", request, response);
        }
        
    }
}
