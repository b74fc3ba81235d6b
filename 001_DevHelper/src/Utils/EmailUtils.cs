/*
 * Sends one mail over SMTP with System.Net.Mail. etype names the mailbox provider ("qq", "163", ...) and
 * picks its server from a small table (an unknown type becomes "smtp.<etype>.com"); the mail goes out with
 * SSL (STARTTLS), logged in as the sender. The settings SmtpHost/SmtpPort, when SmtpHost is set, send every
 * mail to that server instead, without SSL (a mail server on 127.0.0.1). Failures are thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace DevHelper.Utils
{
    public class EmailUtils
    {
        //邮箱类型 -> 发信服务器:端口
        private static readonly Dictionary<string, string> Servers = new Dictionary<string, string>
        {
            { "qq", "smtp.qq.com:587" },
            { "exmail", "smtp.exmail.qq.com:587" },
            { "163", "smtp.163.com:25" },
            { "126", "smtp.126.com:25" },
            { "sina", "smtp.sina.com:25" },
            { "gmail", "smtp.gmail.com:587" },
            { "outlook", "smtp.office365.com:587" },
            { "hotmail", "smtp.office365.com:587" }
        };

        //设置 SmtpHost/SmtpPort：所有邮件改发到该服务器（不加密）
        public static string SmtpHost = ConfigurationManager.AppSettings["SmtpHost"];
        public static int SmtpPort = CommonUtils.ObjectToInt(ConfigurationManager.AppSettings["SmtpPort"]);

        /// <summary>
        /// 发送邮件，receiver 可用 ; 或 , 分隔多个收件人
        /// </summary>
        public static void SendEmail(string etype, string sender, string password, string receiver, string subject, string content)
        {
            string type = (etype ?? "").Trim().ToLower();
            string server = Servers.ContainsKey(type) ? Servers[type] : "smtp." + type + ".com:25";
            bool local = !string.IsNullOrWhiteSpace(SmtpHost);
            string host = local ? SmtpHost : server.Split(':')[0];
            int port = local ? (SmtpPort > 0 ? SmtpPort : 25) : int.Parse(server.Split(':')[1]);

            using (MailMessage mail = new MailMessage())
            using (SmtpClient client = new SmtpClient(host, port))
            {
                mail.From = new MailAddress(sender);
                foreach (string to in receiver.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    mail.To.Add(to.Trim());
                }
                mail.Subject = subject;
                mail.SubjectEncoding = Encoding.UTF8;
                mail.Body = content;
                mail.BodyEncoding = Encoding.UTF8;
                mail.IsBodyHtml = true;

                client.EnableSsl = !local;
                client.DeliveryMethod = SmtpDeliveryMethod.Network;
                client.Credentials = new NetworkCredential(sender, password);
                client.Send(mail);
            }
        }
    }
}
