/*
 * One request read by YxHttpServer.HttpServer: method, URL (decoded path, query as sent), headers, the
 * Host header, the client's address, the body text and the server's logger.
 */
using System;
using System.Collections.Specialized;

namespace DevHelper
{
    public class HttpRequest
    {
        public string Method { get; set; }

        public string URL { get; set; }

        public NameValueCollection Headers = new NameValueCollection(StringComparer.OrdinalIgnoreCase);

        public string UserHost { get; set; }

        public string UserAddress { get; set; }

        public string Body { get; set; }

        public log4net.ILog Logger { get; set; }
    }
}
