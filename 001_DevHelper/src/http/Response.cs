/*
 * The JSON the page gets from every API route, and what the central server answers: success tells
 * that the server answered, code "000000" that it did what was asked, message its text and rtn its
 * named results. rtn is never null, so callers can index it unchecked.
 */
using Newtonsoft.Json.Linq;

namespace DevHelper.http
{
    public class Response
    {
        public string code;

        public bool success;

        public string message;

        public JObject rtn = new JObject();

        public Response Ok(string code, string msg)
        {
            this.code = code;
            this.message = msg;
            this.success = true;
            return this;
        }

        public Response No(string code, string msg)
        {
            return Ok(code, msg);
        }

        public Response SetData(string data)
        {
            return SetRtn("data", data);
        }

        public Response SetRtn(string key, string value)
        {
            rtn[key] = value;
            return this;
        }
    }
}
