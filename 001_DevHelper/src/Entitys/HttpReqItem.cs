/*
 * The request tool's records (NetoolHandler): HttpReqItem is one entry of the saved list
 * (userData/http/reqs.dat), HttpReqData is one saved request as the page sends it.
 */
using Newtonsoft.Json.Linq;

namespace DevHelper.Entitys
{
    public class HttpReqItem
    {
        public string id { get; set; }
        public string time { get; set; }
        public string method { get; set; }
        public string url { get; set; }
    }

    public class HttpReqData
    {
        public string method { get; set; }
        public string url { get; set; }
        /// <summary>
        /// "data" (multipart fields from body), "form" (urlencoded body), "raw" (bodystr as it is)
        /// or "byte" (the file at path bodystr, sent as multipart field fileField).
        /// </summary>
        public string bodyType { get; set; }
        public JObject body { get; set; }
        public string bodystr { get; set; }
        public string fileField { get; set; }
        public JObject cookie { get; set; }
        public JObject header { get; set; }
        /// <summary>
        /// Offer to save the answer to a file.
        /// </summary>
        public bool isdown { get; set; }
    }
}
