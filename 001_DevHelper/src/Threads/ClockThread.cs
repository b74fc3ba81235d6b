/*
 * Keeps an in-memory table of cloud alarms loaded from the server and scans it on a background
 * thread about once a second. Init fills the table through reflesh and then loops in run, which
 * calls check. check hands each active alarm (status 1) to a ClockThreadMoniter. The moniter saves
 * the alarm through /clock/save on its own thread, feeds the server's reply back through
 * ClockThread.Instance.update, and sends the email and /qq/noticew notices when the alarm fell due
 * in the current window. update, delete and reflesh all lock the same dictionary, so other threads
 * may change the table while a scan runs.
 */
using DevHelper.http;
using DevHelper.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using GarlaVan;

namespace DevHelper.Threads
{
    public class ClockThread
    {
        /// <summary>
        /// 执行线程
        /// </summary>
        private Thread task;
        //标志
        private bool flag;
        //状态
        private bool cut = true;
        //本地维护一个定时任务
        private Dictionary<string, JObject> clockDic = new Dictionary<string, JObject>();
        //上次检测的时间
        private long last;

        /// <summary>
        /// Shared instance that every ClockThreadMoniter writes server replies back into.
        /// </summary>
        public static ClockThread Instance = new ClockThread();

        /// <summary>
        /// 初始线程
        /// </summary>
        public ClockThread()
        {
            // The thread is created but not started here, so Start must be called exactly once; a
            // second Thread.Start throws ThreadStateException.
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
        /// 停止定时线程
        /// </summary>
        public void Stop()
        {
            if (task == null) return;
            task.Abort();
        }

        /// <summary>
        /// 初始化云闹钟线程
        /// </summary>
        private void Init()
        {
            // Loads the table before the first scan; if the request fails, the table stays empty
            // until update adds entries.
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
            // On the first scan the window becomes [now, now+1000), because last + 1000 equals
            // now.
            if (last == 0) last = now - 1000;
            List<JObject> items;
            // Copies the values under the lock so that update or delete on other threads cannot
            // change the dictionary while the loop enumerates it.
            lock (clockDic) items = new List<JObject>(clockDic.Values);
            foreach (JObject item in items)
            {
                if (CommonUtils.ObjectToInt(item["status"]) == 1)
                {
                    execTime = CommonUtils.ObjectToLong(item["execTime"]);
                    //到点提醒：上次检测的一秒窗口之后、本次的一秒之内（检测间隔超过一秒也不漏过）
                    if (execTime >= last + 1000 && execTime < now + 1000)
                    {
                        // Example: last=5000 and a late check gives now=7500, so the window is
                        // [6000, 8500) and an alarm with execTime 8000 notifies. An alarm at 4000
                        // is older than the window and goes to the else branch, where it is saved
                        // again without a notice.
                        new ClockThreadMoniter(item, true).run();
                    }
                    else if (now > execTime)
                    {
                        // The moniter receives the same JObject that sits in the table, so its
                        // in-place status change takes effect even if the save fails.
                        new ClockThreadMoniter(item, false).run();
                    }
                }
            }
            // The next window then starts at now+1000, directly after this one.
            last = now;
            flag = false;
        }

        public void update(JObject obj)
        {
            // A missing rowId converts to 0, which gives the key "clock_0".
            string rowId = "clock_" + CommonUtils.ObjectToLong(obj["rowId"]);
            lock (clockDic)
            {
                if (clockDic.ContainsKey(rowId))
                {
                    clockDic[rowId] = obj;
                }
                else
                {
                    clockDic.Add(rowId, obj);
                }
            }
        }

        public void delete(long rowId)
        {
            string key = "clock_" + rowId;
            lock (clockDic)
            {
                if (clockDic.ContainsKey(key))
                {
                    clockDic.Remove(key);
                }
            }
        }


        public void reflesh()
        {
            JObject para = new JObject();
            HttpResponse res = HttpHelper.Post("/clock/all", para, 15000, 15000);
            if (res.response.success && res.response.code == "000000")
            {
                lock (clockDic)
                {
                    // The table is cleared and rebuilt under the lock. Two entries with the same
                    // rowId make Add throw, which leaves the table partly filled.
                    clockDic.Clear();
                    foreach (JObject obj in (JArray)res.response.rtn["data"])
                    {
                        clockDic.Add("clock_" + CommonUtils.ObjectToLong(obj["rowId"]), obj);
                    }
                }
            }
        }
    }

    public class ClockThreadMoniter
    {
        private JObject clock;
        private bool notice;
        public ClockThreadMoniter(JObject obj, bool isNotice)
        {
            this.clock = obj;
            this.notice = isNotice;
        }

        public void run()
        {
            // Each run starts a fresh thread, so check never waits for the save or the notices.
            new Thread(service).Start();
        }

        public void service()
        {
            // Alarms whose cycle is "time" are set to status 3 before saving, so later scans,
            // which act only on status 1, skip them.
            if (CommonUtils.ObjectToString(clock["cycle"]) == "time")
            {
                // The key is removed first because JObject.Add throws when the key already exists.
                clock.Remove("status");
                clock.Add("status", 3);
            }
            HttpResponse res = HttpHelper.Post("/clock/save", clock, 15000, 15000);
            if (res.response.success && res.response.code == "000000")
            {
                JObject data = (JObject)res.response.rtn["data"];
                // Replaces the table entry with the server's copy of the alarm.
                ClockThread.Instance.update(data);
            }
            

            //发送邮件
            if (notice)
            {
                noticeEmail();
                noticeQQ();
            }
        }

        public void noticeEmail()
        {
            System.Console.WriteLine("邮件通知：" + clock["email"]);
            string to = CommonUtils.ObjectToString(clock["email"]);
            // Skips sending when the alarm has no email address or only whitespace.
            if (!string.IsNullOrWhiteSpace(to))
            {
                CommonUtils.SendEmail(to, "云闹钟提醒", string.Format("云闹钟提醒【{0}】到点提醒，闹钟内容：{1}", CommonUtils.ObjectToString(clock["title"]), CommonUtils.ObjectToString(clock["content"])));
            }
        }
        public void noticeQQ()
        {
            System.Console.WriteLine("QQ通知：" + clock["users"]);
            JObject para = new JObject();
            // The users value is forwarded unchanged as the "qq" field.
            para.Add("qq", clock["users"]);
            para.Add("content", string.Format("云闹钟提醒【{0}】到点提醒，闹钟内容：{1}", CommonUtils.ObjectToString(clock["title"]), CommonUtils.ObjectToString(clock["content"])));

            HttpHelper.Post("/qq/noticew", para, 15000, 15000);
        }
    }
}
