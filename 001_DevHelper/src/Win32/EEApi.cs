/*
 * The calls of the program's native helper library, written here in C#: text encryption to hex,
 * the notice mailbox and the visitor account (both from the program's settings; no credentials in
 * code), and the post to the code-converter service.
 */
using DevHelper.Utils;
using GarlaVan;
using System.Configuration;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace DevHelper.Win32
{
    public class EEApi
    {
        /// <summary>
        /// 代码转换服务地址（设置 ConverterUrl）
        /// </summary>
        public static string ConverterUrl = ConfigurationManager.AppSettings["ConverterUrl"];

        private static readonly string Email = ConfigurationManager.AppSettings["Email"];

        private static readonly string Visitor = ConfigurationManager.AppSettings["Visitor"];

        /// <summary>
        /// AES-encrypts the text with a key and an IV both derived (MD5) from the given strings, and
        /// returns the ciphertext as upper-case hex.
        /// </summary>
        public static string TextEncryptToHex(string key, string text, string iv)
        {
            using (MD5 md5 = MD5.Create())
            using (Aes aes = Aes.Create())
            {
                aes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                aes.IV = md5.ComputeHash(Encoding.UTF8.GetBytes(iv ?? ""));
                byte[] data = Encoding.UTF8.GetBytes(text);
                return CommonUtils.ByteToHexStr(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// "type|account|password" of the mailbox that sends notices (setting Email).
        /// </summary>
        public static string GetEmail()
        {
            return Email;
        }

        /// <summary>
        /// "account|password|name" of the visitor account (setting Visitor), or null.
        /// </summary>
        public static string GetVisitor()
        {
            return string.IsNullOrWhiteSpace(Visitor) ? null : Visitor;
        }

        /// <summary>
        /// Posts the JSON to the code-converter service (setting ConverterUrl) and returns its answer,
        /// an error answer included, in the "&amp;#NN;" form.
        /// </summary>
        public static string CSharpVBPost(string json)
        {
            // YSHttpHelper gives the response of an error status (e.g. 400 with its Message) too.
            using (HttpWebResponse resp = YSHttpHelper.CreatePostJson(ConverterUrl, json, null, null, Encoding.UTF8, null, null))
            using (StreamReader reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
            {
                return CommonUtils.TextToUnicode4(reader.ReadToEnd());
            }
        }
    }
}
