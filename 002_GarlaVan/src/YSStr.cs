/*
 * String comparison helpers.
 */
using System;

namespace GarlaVan
{
    public class YSStr
    {
        /// <summary>
        /// 忽略大小写比较（序数比较）；两个 null 相等
        /// </summary>
        public static bool EqualsIgnoreCase(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
