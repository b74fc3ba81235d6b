/*
 * Stateless static helpers used across the program. They convert loosely typed values to strings
 * and numbers through ToString and Convert, translate between hex text or "&#N;" entity text and
 * raw data, compute file MD5s, delete files despite locks or the read-only flag, merge byte
 * arrays, detect Chinese characters or spaces, and send a notification mail using an account
 * string from EEApi.GetEmail.
 */
using DevHelper.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace DevHelper.Utils
{
    /// <summary>
    /// 公具类
    /// </summary>
    public class CommonUtils
    {
        /// <summary>
        /// 杀死本身进程
        /// </summary>
        public static void KillSelf()
        {
            // Kill ends the process at once, without running finally blocks or shutdown code.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Object类型转换为String类型
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ObjectToString(Object obj)
        {
            if (obj != null)
            {
                return obj.ToString();
            }
            return null;
        }
        /// <summary>
        /// object转int
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static int ObjectToInt(Object obj)
        {
            if (obj != null)
            {
                // Only a C# null gives 0. Text that is not an integer, such as "1.5", makes
                // Convert.ToInt32 throw FormatException.
                return Convert.ToInt32(obj.ToString());
            }
            return 0;
        }
        /// <summary>
        /// object转long类型
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static long ObjectToLong(Object obj)
        {
            if (obj != null)
            {
                return Convert.ToInt64(obj.ToString());
            }
            return 0;
        }
        public static bool ObjectToBool(Object obj)
        {
            if (obj != null)
            {
                // Accepts "true" or "false" in any case; other text such as "1" throws
                // FormatException.
                return Convert.ToBoolean(obj.ToString());
            }
            return false;
        }

        /// <summary>
        /// acc转userid
        /// </summary>
        /// <param name="acc"></param>
        /// <returns></returns>
        public static string AccToUserId(string acc)
        {
            string a = acc;
            if (a != null)
            {
                a = a.Replace(".", "");
                a = a.Replace("@", "");
            }
            return a;
        }
        public static string SendEmail(string receive, string subject, string content)
        {
            string result = "";
            try
            {
                string email = EEApi.GetEmail();
                // The account string is split on '|' and its first three parts are passed in the
                // same positions EmailBatchMoniter uses for type, sender and password. Any failure
                // is swallowed and returns "", while success returns "ok".
                string[] ss = email.Split('|');
                EmailUtils.SendEmail(ss[0], ss[1], ss[2], receive, "【办公神器】" + subject, content);
                result = "ok";
            }
            catch { }
            return result;
        }

        /// <summary>
        /// 字符转换
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        public static byte[] HexStrTobyte(string hexString)
        {
            hexString = hexString.Replace(" ", "");
            // Odd-length input is padded with a space, so the last pair becomes a single digit:
            // "ABC" becomes [0xAB, 0x0C].
            if ((hexString.Length % 2) != 0)
                hexString += " ";
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2).Trim(), 16);
            return returnBytes;
        }
        /// <summary>
        /// 字符转换
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static string ByteToHexStr(byte[] buffer)
        {
            int num = buffer.Length;
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < num; i++)
            {
                // Two uppercase hex digits per byte: [0x0A, 0xFF] becomes "0AFF".
                builder.Append(((int)buffer[i]).ToString("X2"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// 4字节Unicode解码后还原文本，解码后文本形如：&#28014;&#27744;&#28055;
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string Unicode4ToText(string text)
        {
            text = text.Replace("&#", "");
            // Removes the trailing ';'. Example: "&#65;&#66;" becomes "65;66", which gives "AB".
            // Empty input makes Substring throw, and every piece must be a decimal number.
            text = text.Substring(0, text.Length - 1);

            string[] ts = text.Split(';');
            char[] bs = new char[ts.Length];

            for (int i = 0, l = ts.Length; i < l; i++)
            {
                bs[i] = (char)Convert.ToInt32(ts[i]);
            }

            return new string(bs);
        }

        /// <summary>
        /// 将文本4字节Unicode编码
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string TextToUnicode4(string text)
        {
            StringBuilder sb = new StringBuilder();

            char[] bytes = text.ToCharArray();
            for (int i = 0, l = bytes.Length; i < l; i++)
            {
                // Encodes each UTF-16 char on its own, so "AB" becomes "&#65;&#66;" and a
                // surrogate pair becomes two entries.
                sb.Append("&" + "#" + (int)bytes[i] + ";");
            }

            return sb.ToString();

        }

        /// <summary>
        /// 文件MD5比对
        /// </summary>
        /// <param name="file"></param>
        /// <param name="md5"></param>
        /// <returns></returns>
        public static bool FileCheckMd5(string file, string md5)
        {
            string strMd5File = GetMD5WithFilePath(file);
            // The comparison ignores case because the hash is uppercase hex. A missing file hashes
            // to "", so it matches only an empty md5.
            return strMd5File.Equals(md5, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// MD5区分大小写
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetMD5WithFilePath(string filePath)
        {
            string md5 = "";
            if (File.Exists(filePath))
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read,
                    FileShare.Read))
                using (MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider())
                {
                    // BitConverter produces text like "0A-FF"; removing the dashes leaves a
                    // 32-character uppercase hash.
                    md5 = System.BitConverter.ToString(md5Provider.ComputeHash(stream));
                    md5 = md5.Replace("-", "");
                    stream.Close();
                }
            }
            return md5;
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="filePath"></param>
        public static void DeleteFileIfExists(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                // Null or empty paths are rejected before any file access.
                throw new ArgumentNullException("filePath");
            }
            if (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (IOException)
                {
                    // when the file is locked
                    Thread.Sleep(500);
                    File.Delete(filePath);
                }
                catch (UnauthorizedAccessException)
                {
                    // when the file is set readonly
                    FileAttributes attr = File.GetAttributes(filePath);
                    // when it's readonly，set it to normal，and then to delete
                    if ((attr & FileAttributes.ReadOnly).Equals(FileAttributes.ReadOnly))
                    {
                        // The read-only bit is cleared before deleting. An access error on a file
                        // that is not read-only is caught, and the file stays in place.
                        File.SetAttributes(filePath, attr & ~FileAttributes.ReadOnly);
                        File.Delete(filePath);
                    }
                }
            }
        }

        /// <summary>
        /// 合并字符数组
        /// </summary>
        /// <param name="res"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static byte[] MergeByte(byte[] res, byte[] target)
        {
            byte[] merge = new byte[res.Length + target.Length];
            // target comes first: res=[1,2] and target=[3] give [3,1,2].
            target.CopyTo(merge, 0);
            res.CopyTo(merge, target.Length);
            return merge;
        }

        /// <summary>
        /// 检查字符串中是否含有中文和空格
        /// </summary>
        /// <param name="str">字符串</param>
        /// <returns></returns>
        public static bool HasChinese(string str)
        {
            if(str==null)
                return false;

            // Matches a character in U+4E00–U+9FA5 or an ASCII space; tabs and other whitespace do
            // not count.
            return (Regex.IsMatch(str, @"[\u4e00-\u9fa5]")||str.IndexOf(" ")!=-1) ? true : false;
        }
    }
}
