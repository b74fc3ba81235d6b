/*
 * Marks a servlet class with its base route and each of its methods with the route under it;
 * DAHttpServer joins the two into the key of a POST route.
 */
using System;

namespace DevHelper.http
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class HttpUrlAttribute : Attribute
    {
        public string HttpUrl { get; private set; }

        public HttpUrlAttribute(string url)
        {
            HttpUrl = url;
        }
    }
}
