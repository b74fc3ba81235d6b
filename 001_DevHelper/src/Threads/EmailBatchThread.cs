/*
 * Runs scheduled email jobs the same way ClockThread runs alarms. A background loop loads the jobs
 * for appId from /email/get, then scans them about once a second, keyed "email_" + rowId. Active
 * jobs (status 1) go to an EmailBatchMoniter, which saves the job through /email/edit, writes the
 * reply back through EmailBatchThread.Instance.update and, when the job is due in the current
 * window, sends the mail from a randomly picked sender account. Jobs that are not active but still
 * have a positive cycle are set back to status 1 during the scan itself. Every request carries
 * appId as _APPID.
 */
using DevHelper.http;
using DevHelper.Utils;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using GarlaVan;

namespace DevHelper.Threads
{
    /// <summary>
    /// 邮件批量计划线程
    /// </summary>
    public class EmailBatchThread
    {
        /// <summary>
        /// Sent as _APPID on every request. It must be set before Start, because reflesh reads it
        /// on the first pass.
        /// </summary>
        public long appId;
        /// <summary>
        /// 执行线程
        /// </summary>
        private Thread task;
        //标志
        private bool flag;
        //状态
        private bool cut=true;
        //持久化邮件
        private Dictionary<string, JObject> emailDic= new Dictionary<string, JObject>();
        //上次检测的时间
        private long last;

        public static EmailBatchThread Instance = new EmailBatchThread();
        /// <summary>
        /// 初始线程
        /// </summary>
        public EmailBatchThread()
        {
            task = new Thread(Init);
        }

        /// <summary>
        /// 开始线程
        /// </summary>
        public void Start()
        {
            task.Start();
        }

        /// <summary>
        /// 停止邮件线程
        /// </summary>
        public void Stop()
        {
            if (task == null) return;
            task.Abort();
        }
        /// <summary>
        /// 初始化邮件批量发送线程
        /// </summary>
        private void Init()
        {
            reflesh();
            run();
        }

        /// <summary>
        /// 开始执行定时任务
        /// </summary>
        private void run()
        {
            while (cut)
            {
                if (!flag)
                {
                    flag = true;
                    check();
                }
                Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// 检测定时 任务
        /// </summary>
        private void check()
        {
            long execTime = 0;
            long now = RenroTia.ConvertDateTimeToLong();
            // The first scan covers [now, now+1000).
            if (last == 0) last = now - 1000;
            List<JObject> items;
            // Snapshot taken under the lock so that update and delete calls can run while the loop
            // iterates.
            lock (emailDic) items = new List<JObject>(emailDic.Values);
            foreach (JObject item in items)
            {
                if (CommonUtils.ObjectToInt(item["status"]) == 1)
                {
                    execTime = CommonUtils.ObjectToLong(item["execTime"]);
                    //到点提醒：上次检测的一秒窗口之后、本次的一秒之内（检测间隔超过一秒也不漏过）
                    if (execTime >= last + 1000 && execTime < now + 1000)
                    {
                        // Example: last=10000 and now=11000 give the window [11000, 12000); a job
                        // at 11500 is sent, while one at 9000 is saved without sending.
                        new EmailBatchMoniter(item, true).run();
                    }
                    else if (now > execTime)
                    {
                        new EmailBatchMoniter(item, false).run();
                    }
                }
                else if (CommonUtils.ObjectToInt(item["cycle"])>0)
                {
                    item.Remove("status");
                    item.Add("status", 1);
                    // Remove then the indexer set ensure the field holds exactly the current
                    // appId.
                    item.Remove("_APPID");
                    item["_APPID"] = Instance.appId;
                    HttpResponse res = HttpHelper.Post("/email/edit", item, 15000, 15000);
                    if (res.response.success && res.response.code == "000000")
                    {
                        JObject data = (JObject)res.response.rtn["data"];
                        // The reply replaces the table entry, so the next scan sees the server's
                        // status and execTime.
                        Instance.update(data);
                    }
                }
            }
            last = now;
            flag = false;
        }

        public void update(JObject obj)
        {
            string rowId = "email_" + CommonUtils.ObjectToLong(obj["rowId"]);
            lock (emailDic)
            {
                if (emailDic.ContainsKey(rowId))
                {
                    emailDic[rowId] = obj;
                }
                else
                {
                    emailDic.Add(rowId, obj);
                }
            }
        }

        public void delete(long rowId)
        {
            string key = "email_" + rowId;
            lock (emailDic)
            {
                if (emailDic.ContainsKey(key))
                {
                    emailDic.Remove(key);
                }
            }
        }


        public void reflesh()
        {
            JObject para = new JObject();
            // Remove on a fresh object does nothing; the indexer then adds _APPID.
            para.Remove("_APPID");
            para["_APPID"] = Instance.appId;
            HttpResponse res = HttpHelper.Post("/email/get", para, 15000, 15000);
            if (res.response.success && res.response.code == "000000")
            {
                lock (emailDic)
                {
                    emailDic.Clear();
                    // Duplicate rowIds in the reply make Add throw partway through the rebuild.
                    foreach (JObject obj in (JArray)res.response.rtn["data"])
                    {
                        emailDic.Add("email_" + CommonUtils.ObjectToLong(obj["rowId"]), obj);
                    }
                }
            }
        }
    }

    public class EmailBatchMoniter
    {
        /// <summary>
        /// Shared logger for send failures.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger("LogFileAppender");

        private JObject email;
        private bool notice;

        public EmailBatchMoniter(JObject obj,bool isNotice)
        {
            email = obj;
            notice = isNotice;
        }

        public void run()
        {
            // Each job is processed on its own new thread, so the scan does not wait for sending.
            new Thread(service).Start();
        }

        public void service()
        {
            email.Remove("_APPID");
            email["_APPID"] = EmailBatchThread.Instance.appId;

            //更新count，如果次数为0则停止任务
            if (CommonUtils.ObjectToInt(email["cycle"]) == 0)
            {
                // A job with cycle 0 is stored as status 3, which drops it from later scans
                // because check acts on status 1 and rearms only positive cycles.
                email.Remove("status");
                email.Add("status", 3);
            }
            HttpResponse res = HttpHelper.Post("/email/edit", email, 15000, 15000);
            if (res.response.success && res.response.code == "000000")
            {
                JObject data = (JObject)res.response.rtn["data"];
                EmailBatchThread.Instance.update(data);
            }
            

            //发送邮件
            if (notice)
            {
                noticeEmail();
            }
        }

        public void noticeEmail()
        {
            try
            {
                string sender = CommonUtils.ObjectToString(email["sender"]);
                string receiver = CommonUtils.ObjectToString(email["receiver"]);
                // Both the sender list and the receiver must be non-blank, otherwise nothing is
                // sent.
                if (!string.IsNullOrWhiteSpace(sender) && !string.IsNullOrWhiteSpace(receiver))
                {
                    string etype = CommonUtils.ObjectToString(email["etype"]);
                    string title = CommonUtils.ObjectToString(email["title"]);
                    string content = CommonUtils.ObjectToString(email["content"]);

                    string[] senders = sender.Split(';');
                    // sender holds ';'-separated "login----password" entries, and one is picked at
                    // random with a seed from the current second (0–59). Example: "a----x;b----y"
                    // with index 1 gives login "b" and password "y". An entry without "----" makes
                    // IndexOf return -1, so Substring throws and the catch below handles it.
                    int serverIndex = new Random(DateTime.Now.Second).Next(0, senders.Length);
                    string serverLogin = senders[serverIndex];
                    string new_sender = serverLogin.Substring(0, serverLogin.IndexOf("----"));
                    string new_sender_password = serverLogin.Substring(serverLogin.IndexOf("----") + 4);

                    EmailUtils.SendEmail(etype, new_sender, new_sender_password, receiver, title, content);
                    Thread.Sleep(500);
                }
            }
            catch (Exception ex)
            {
                // Send failures are logged and then pushed to WebSocket clients as a
                // "ServerMessage" JSON object with url, flag and body fields.
                Logger.Error("发送邮件异常：" + ex.Message, ex);
                //推送异常
                JObject jobject = new JObject();
                jobject.Add("url", "email.batch");
                jobject.Add("flag", "error");
                jobject.Add("body", CommonUtils.ObjectToString(email["title"]) + " 邮件发送异常：<br>" + ex.Message);
                WebSocketServer.Instance.PushToClient("ServerMessage", jobject.ToString(Formatting.None));
            }
            
        }
    }
}
