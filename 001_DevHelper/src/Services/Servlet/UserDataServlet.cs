/*
 * Exposes /ud/get and /ud/save, each passing its matching path to the inherited PostExcute and
 * returning the result.
 */
using YxHttpServer;
using DevHelper.http;

namespace DevHelper.Services.Servlet
{
    [HttpUrl("/ud")]
    public class UserDataServlet : BaseServlet
    {
        [HttpUrl("/get")]
        public Response Get(HttpRequest request, HttpResponse response)
        {
            return PostExcute("/ud/get", request, response);
        }
        [HttpUrl("/save")]
        public Response Save(HttpRequest request, HttpResponse response)
        {
            return PostExcute("/ud/save", request, response);
        }

    }
}
