/*
 * Saves, lists, deletes and sends stored HTTP requests for the page. Each request's content goes
 * into its own id.dat file under userData/http, and a summary list of id, time, method and url
 * goes into reqs.dat. The static reqList caches that summary: httplist reloads it from disk, while
 * httpsave and httpdel load it on demand through ReqList, change it and write it back with save.
 * httpreq reads one request file, builds a CsharpHttpHelper HttpItem from its body, cookies and
 * headers, sends it, and returns status, headers, text and base64 bytes as JSON, optionally
 * offering a save dialog. Replies go out on netool.* channels, with failures sent as text.
 */
using DevHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using GarlaVan;

namespace DevHelper.Handler
{
    public class NetoolHandler : JsEvent
    {
        /// <summary>
        /// Every YSFile read and write of reqs.dat and the id.dat files passes this value, so those
        /// files must be read with the same value they were written with.
        /// </summary>
        private static string http_file_pwd = "CHANGE_ME_FILEPW";

        /// <summary>
        /// Null until first loaded; it is static, so all NetoolHandler instances share it between
        /// calls.
        /// </summary>
        private static List<Entitys.HttpReqItem> reqList = null;

        /// <summary>
        /// Serializes the whole cached list and writes it to reqs.dat, so the list must already be
        /// loaded through ReqList or httplist.
        /// </summary>
        private void save()
        {
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(reqList);
            YSFile.writeFileByString(Constants.AppDir + "/userData/http/reqs.dat", json, true, http_file_pwd);
        }

        /// <summary>
        /// The saved list's text from reqs.dat, "" before anything is saved.
        /// </summary>
        private static string ReadReqs()
        {
            string f = Constants.AppDir + "/userData/http/reqs.dat";
            return File.Exists(f) ? YSFile.readFileToString(f, true, http_file_pwd) : "";
        }

        /// <summary>
        /// The saved list, read from reqs.dat on first use (httpsave or httpdel may come before httplist).
        /// </summary>
        private static List<Entitys.HttpReqItem> ReqList()
        {
            if (reqList == null)
            {
                // DeserializeObject returns null for the empty string that ReadReqs gives when
                // reqs.dat is missing, and ?? turns that into an empty list.
                reqList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Entitys.HttpReqItem>>(ReadReqs()) ?? new List<Entitys.HttpReqItem>();
            }
            return reqList;
        }

        public void httplist(CefCmd client, string data)
        {
            try
            {
                string content = ReadReqs();
                // A missing or blank file resets the cache to an empty list and replies with an
                // empty string rather than "[]".
                if (string.IsNullOrWhiteSpace(content))
                {
                    reqList = new List<Entitys.HttpReqItem>();
                    client.Send("netool.httplist", "");
                    return;
                }
                List<Entitys.HttpReqItem> tmp = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Entitys.HttpReqItem>>(content);
                // If the file holds the JSON literal null, the existing cache is kept (or created
                // empty) while the raw file text is still sent to the page.
                if (tmp != null) reqList = tmp;
                else if (reqList == null) reqList = new List<Entitys.HttpReqItem>();
                client.Send("netool.httplist", content);
            }
            catch (Exception e)
            {
                client.Send("netool.httplist", "failed：" + e.Message);
            }
        }

        public void httpsave(CefCmd client, string data)
        {
            try
            {
                // The payload is decoded once to read the JSON envelope with id and content. The
                // content value is still URL-encoded and is stored in id.dat in that form.
                data = System.Web.HttpUtility.UrlDecode(data);
                Newtonsoft.Json.Linq.JObject obj = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(data);
                // A missing id or content key makes the indexer return null and ToString throw,
                // which ends in the failed reply.
                string id = obj["id"].ToString();
                string content = obj["content"].ToString();

                // The folder is created before the first write into it.
                YSFile.CreateHiddenDir(Constants.AppDir + "/userData/http/");
                string fileName = id + ".dat";
                YSFile.writeFileByString(Constants.AppDir + "/userData/http/" + fileName, content, true, http_file_pwd);
                Entitys.HttpReqItem req = null;
                // Looks up the summary entry by id. A new entry is appended only when none
                // matches, so each id appears at most once in the list.
                foreach (Entitys.HttpReqItem hr in ReqList())
                {
                    if (hr.id == id)
                    {
                        req = hr;
                        break;
                    }
                }

                if (req == null)
                {
                    req = new Entitys.HttpReqItem();
                    // reqList is not null here because ReqList() in the loop above has loaded it.
                    reqList.Add(req);
                }
                // content is decoded a second time only to read method and url for the summary;
                // httpreq repeats this decode when it reads the file back.
                content = System.Web.HttpUtility.UrlDecode(content);
                Entitys.HttpReqData hd = Newtonsoft.Json.JsonConvert.DeserializeObject<Entitys.HttpReqData>(content);
                req.id = id;
                // time is refreshed on every save, so it records the last save rather than the
                // first.
                req.time = RenroTia.FormatDateTime(DateTime.Now, "yyyy-MM-dd HH:mm:ss");
                req.method = hd.method;
                req.url = hd.url;

                // reqs.dat is written only after id.dat and the entry update succeed; an exception
                // earlier skips it and sends the failed reply.
                save();
                client.Send("netool.httpsave", "success");
            }
            catch (Exception e)
            {
                client.Send("netool.httpsave", "failed：" + e.Message);
            }
        }

        public void httpget(CefCmd client, string data)
        {
            try
            {
                // data is the request id. The reply is the stored content, still URL-encoded, or
                // an empty string when the file is missing or reading fails.
                string f = Constants.AppDir + "/userData/http/" + data + ".dat";
                if (File.Exists(f))
                {
                    string content = YSFile.readFileToString(f, true, http_file_pwd);
                    client.Send("netool.httpget", content);
                }
                else client.Send("netool.httpget", "");
            }
            catch (Exception)
            {
                client.Send("netool.httpget", "");
            }
        }

        public void httpdel(CefCmd client, string id)
        {
            try
            {
                string f = Constants.AppDir + "/userData/http/" + id + ".dat";
                // Only an existing id.dat counts; a missing file answers failed and leaves
                // reqs.dat unchanged.
                if (File.Exists(f))
                {
                    File.Delete(f);
                    foreach (Entitys.HttpReqItem hr in ReqList())
                    {
                        if (hr.id == id)
                        {
                            reqList.Remove(hr);
                            // The break right after Remove is required: continuing a foreach over
                            // a List after removing from it would throw.
                            break;
                        }
                    }
                    save();
                    client.Send("netool.httpdel", "success");
                }
                else client.Send("netool.httpdel", "failed");
            }
            catch (Exception e)
            {
                client.Send("netool.httpdel", "failed:" + e.Message);
            }
        }

        public void httpreq(CefCmd client, string id)
        {
            try
            {
                // The stored content is URL-decoded before being parsed into HttpReqData, as in
                // httpsave.
                string f = Constants.AppDir + "/userData/http/" + id + ".dat";
                if (File.Exists(f))
                {
                    string content = YSFile.readFileToString(f, true, http_file_pwd);
                    content = System.Web.HttpUtility.UrlDecode(content);
                    Entitys.HttpReqData data = Newtonsoft.Json.JsonConvert.DeserializeObject<Entitys.HttpReqData>(content);
                    CsharpHttpHelper.HttpHelper http = new CsharpHttpHelper.HttpHelper();
                    CsharpHttpHelper.HttpItem item = new CsharpHttpHelper.HttpItem();
                    //设置Url地址
                    item.URL = data.url;
                    //请求方式Get或者Post
                    item.Method = data.method;
                    // The request body is encoded as UTF-8.
                    item.Encoding = Encoding.UTF8;
                    //设置请求的bady值
                    if (item.Method != "get" && item.Method != "head")
                    {
                        if (data.bodyType == "data")
                        {
                            // Each request gets a fresh boundary: the fixed prefix plus
                            // YSString.getRandomStr(15).
                            string key = "----WebKitFormBoundary" + YSString.getRandomStr(15);

                            item.ContentType = "multipart/form-data; boundary=" + key;
                            item.Postdata = AssembleDataParam(data.body, key);
                        }
                        else if (data.bodyType == "form")
                        {
                            item.ContentType = "application/x-www-form-urlencoded";
                            item.Postdata = AssembleFormParam(data.body);
                        }
                        else if (data.bodyType == "raw")
                        {
                            // raw sends bodystr unchanged but still labels it as form data, unless
                            // a Content-Type header replaces that label in AssembleHeader.
                            item.ContentType = "application/x-www-form-urlencoded";
                            item.Postdata = data.bodystr;
                        }
                        else if (data.bodyType == "byte")
                        {
                            string key = "----WebKitFormBoundary" + YSString.getRandomStr(15);

                            item.ContentType = "multipart/form-data; boundary=" + key;
                            // byte mode builds a one-field object, fileField mapped to bodystr,
                            // and marks the item with PostDataType.FilePath before assembling the
                            // multipart text.
                            Newtonsoft.Json.Linq.JObject body = new Newtonsoft.Json.Linq.JObject();
                            body.Add(data.fileField, data.bodystr);
                            item.PostDataType = CsharpHttpHelper.Enum.PostDataType.FilePath;
                            item.Postdata = AssembleDataParam(body, key);
                        }
                    }
                    // Cookies and headers are assembled after the body, so a Content-Type header
                    // in data.header replaces the ContentType chosen above.
                    item.Cookie = AssembleCookies(data.cookie);
                    //初始化Header对象
                    item.Header = AssembleHeader(item, data.header);

                    //HttpResult类型
                    CsharpHttpHelper.HttpResult hr = http.GetHtml(item);
                    Newtonsoft.Json.Linq.JObject rtnHR = new Newtonsoft.Json.Linq.JObject();
                    // rtnCode is the text of hr.StatusCode.ToString().
                    rtnHR.Add("rtnCode", hr.StatusCode.ToString());
                    rtnHR.Add("rtnMessage", hr.StatusDescription);
                    rtnHR.Add("html", hr.Html);
                    rtnHR.Add("location", hr.RedirectUrl);
                    // base64 is added only when the helper returned raw bytes.
                    if (hr.ResultByte != null)
                    {
                        rtnHR.Add("base64", Convert.ToBase64String(hr.ResultByte));
                    }
                    Newtonsoft.Json.Linq.JObject headerw = new Newtonsoft.Json.Linq.JObject();
                    //结果Header 属性
                    if (hr.Header != null)
                    {
                        // AllKeys lists each header name once, because repeated headers share one
                        // comma-joined value, so JObject.Add never sees a duplicate name.
                        foreach (string k in hr.Header.AllKeys)
                        {
                            headerw.Add(k, hr.Header[k].ToString());
                        }
                    }
                    rtnHR.Add("header", headerw);
                    // The reply is sent before the save dialog opens, so the page gets the result
                    // even if the user cancels the download.
                    client.Send("netool.httpreq", rtnHR.ToString(Newtonsoft.Json.Formatting.None));

                    if (data.isdown)
                    {
                        // The dialog has to run on the UI thread, so it is queued there; the
                        // lambda captures hr and data.
                        Program.Form.BeginInvoke(new MethodInvoker(() =>
                        {
                            SaveFileDialog sfd = new SaveFileDialog();
                            sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                            sfd.FileName = Utils.UtilClass.UrlToFileName(data.url);
                            sfd.Filter = "保存为|*.*";
                            sfd.Title = "保存到文件";
                            if (sfd.ShowDialog() == DialogResult.OK)
                            {
                                string path = sfd.FileName;
                                // Raw bytes are written as they are, and FileMode.Create replaces
                                // an existing file. Without bytes, the Html text is written
                                // through YSFile instead.
                                if (hr.ResultByte != null)
                                {
                                    byte[] rs = hr.ResultByte;
                                    System.IO.FileStream fstream = new System.IO.FileStream(path, System.IO.FileMode.Create);
                                    fstream.Write(rs, 0, rs.Length);
                                    fstream.Close();
                                }
                                else YSFile.writeFileByString(path, hr.Html, false, "1");
                            }
                        }));
                    }
                }
                else client.Send("netool.httpreq", "error");
            }
            catch (Exception e)
            {
                client.Send("netool.httpreq", "failed:" + e.Message);
            }
        }

        /// <summary>
        /// Moves Content-Type and Referer into their own HttpItem properties and removes them from
        /// obj, which is the caller's data.header, so they are not also copied as plain headers.
        /// The JObject lookup is case-sensitive, so a key such as content-type stays in the
        /// collection. All remaining keys are copied as headers.
        /// </summary>
        private WebHeaderCollection AssembleHeader(CsharpHttpHelper.HttpItem item, Newtonsoft.Json.Linq.JObject obj)
        {
            if (obj["Content-Type"] != null)
            {
                item.ContentType = Utils.CommonUtils.ObjectToString(obj["Content-Type"]);
                obj.Remove("Content-Type");
            }

            if (obj["Referer"] != null)
            {
                item.Referer = Utils.CommonUtils.ObjectToString(obj["Referer"]);
                obj.Remove("Referer");
            }

            WebHeaderCollection header = new WebHeaderCollection();
            foreach (KeyValuePair<string, Newtonsoft.Json.Linq.JToken> jp in obj)
            {
                header.Add(jp.Key, jp.Value.ToString());
            }

            return header;
        }

        /// <summary>
        /// Builds a multipart body with one part per field. For example, obj {"a":"1"} and k X give
        /// --X, a Content-Disposition line naming a, a blank line, 1, then --X-- with CRLF line
        /// ends. An empty obj gives only --X--.
        /// </summary>
        private string AssembleDataParam(Newtonsoft.Json.Linq.JObject obj, string k)
        {
            StringBuilder sb = new StringBuilder("");
            foreach (KeyValuePair<string, Newtonsoft.Json.Linq.JToken> jp in obj)
            {
                sb.Append("--").Append(k).Append("\r\nContent-Disposition: form-data; name=\"");
                sb.Append(jp.Key).Append("\"\r\n\r\n");
                sb.Append(jp.Value).Append("\r\n");
            }
            return sb.Append("--").Append(k).Append("--\r\n").ToString();
        }

        /// <summary>
        /// Builds a url-encoded body with a trailing &amp;. For example, {"a b":"c&amp;d"} gives
        /// a+b=c%26d&amp;.
        /// </summary>
        private string AssembleFormParam(Newtonsoft.Json.Linq.JObject obj)
        {
            StringBuilder sb = new StringBuilder("");
            foreach (KeyValuePair<string, Newtonsoft.Json.Linq.JToken> jp in obj)
            {
                sb.Append(System.Web.HttpUtility.UrlEncode(jp.Key)).Append("=").Append(System.Web.HttpUtility.UrlEncode(jp.Value.ToString())).Append("&");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Joins the pairs without encoding and leaves a trailing separator. For example,
        /// {"sid":"1","u":"x"} gives "sid=1; u=x; ".
        /// </summary>
        private string AssembleCookies(Newtonsoft.Json.Linq.JObject obj)
        {
            StringBuilder sb = new StringBuilder("");
            foreach (KeyValuePair<string, Newtonsoft.Json.Linq.JToken> jp in obj)
            {
                sb.Append(jp.Key).Append("=").Append(jp.Value).Append("; ");
            }
            return sb.ToString();
        }
    }
}
