/*
 * General helpers: MD5 of a text, as upper-case hex like YSFile.FileMD5.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace GarlaVan
{
    public class YSTool
    {
        /// <summary>
        /// 字符串MD5：UTF-8 字节的 MD5，32 位大写十六进制
        /// </summary>
        public static string EncryptWithMD5(string str)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(str))).Replace("-", "");
            }
        }
    }
}
