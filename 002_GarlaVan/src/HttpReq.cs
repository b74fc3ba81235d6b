/*
 * One HTTP request with a body (IdcUpd's request class, used by HttpService.SendPostRequest): set
 * the method, content type and body, then GetResponse sends it with a CookieContainer and returns
 * the answer's body bytes.
 */
using System.Net;
using GarlaVan;

namespace IdcUpd
{
    public class HttpReq
    {
        private readonly string method;

        private byte[] body;

        public HttpReq(string method)
        {
            this.method = method;
        }

        /// <summary>
        /// Content-Type of the body; GetResponse adds the charset.
        /// </summary>
        public string ContentType { get; set; }

        public void SetBody(byte[] body)
        {
            this.body = body;
        }

        /// <summary>
        /// Sends the request to url with cookies from container (cookies the answer sets are stored
        /// there) and returns the body bytes, also for an error status. encoding names the body's
        /// charset in the Content-Type; allowAutoRedirect says whether redirects are followed. No
        /// answer at all throws WebException.
        /// </summary>
        public byte[] GetResponse(string url, string encoding, bool allowAutoRedirect, CookieContainer container)
        {
            HttpWebRequest request = YSHttpHelper.CreateRequest(url, method, null, null, null, container, null, null, false);
            request.AllowAutoRedirect = allowAutoRedirect;
            if (!string.IsNullOrEmpty(ContentType))
            {
                request.ContentType = string.IsNullOrEmpty(encoding) ? ContentType : ContentType + "; charset=" + encoding;
            }
            return YSHttpHelper.ReadBytes(YSHttpHelper.GetResponse(request, body));
        }
    }
}
