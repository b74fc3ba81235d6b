/*
 * Converts loosely typed values to bytes, strings, numbers and dates. Each conversion has a
 * two-argument form taking a value named dadd, which the Object2Int and Object2Long overloads show
 * is a fallback (0 by default). Each also has a one-argument form that forwards to it with the
 * type's zero or an empty string, so both forms always give the same result for the same object.
 * As shown, every two-argument form returns a constant: null for the byte, object and string
 * forms, and zero for the numeric ones. The date helpers are private instance methods, so they can
 * only be reached from inside an instance of the class.
 */
using System;

namespace GarlaVan
{
    /// <summary>
    /// 常用数据类型转换
    /// </summary>
    public class MimeNo
    {
        /// <summary>
        /// Objects to byte.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>System.Byte[].</returns>
        public static byte[] ObjectToByte(object obj)
        {
            // Returns null for any object, including null.
            return null;
        }

        /// <summary>
        /// Bytes to object.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns>System.Object.</returns>
        public static object ByteToObject(byte[] bytes)
        {
            // Returns null for any byte array, so a round trip through ObjectToByte and
            // ByteToObject yields null.
            return null;
        }

        /// <summary>
        /// Object转string
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>System.String.</returns>
        public static string Object2String(object obj)
        {
            // Forwards with an empty string as dadd, so the result matches Object2String(obj, "").
            return Object2String(obj, "");
        }

        /// <summary>
        /// Object转string
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="dadd">The dadd.</param>
        /// <returns>System.String.</returns>
        public static string Object2String(object obj, string dadd)
        {
            // Returns null for every input, whatever dadd is; callers expecting a string must
            // check for null.
            return null;
        }

        /// <summary>
        /// 默认值为0
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>System.Int32.</returns>
        public static int Object2Int(object obj) { return Object2Int(obj, 0); }

        /// <summary>
        /// Object转Int
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="dadd">The dadd.</param>
        /// <returns>System.Int32.</returns>
        public static int Object2Int(object obj, int dadd)
        {
            // Returns 0 for every obj and dadd, so Object2Int(x, 5) is 0 as well.
            return 0;
        }



        /// <summary>
        /// Object转long
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="dadd">The dadd.</param>
        /// <returns>System.Int64.</returns>
        public static long Object2Long(object obj, long dadd)
        {
            // Returns 0 for every obj and dadd.
            return 0;
        }

        /// <summary>
        /// 默认是0
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>System.Int64.</returns>
        public static long Object2Long(object obj)
        {
            // Forwards with 0 as dadd.
            return Object2Long(obj, 0);
        }

        /// <summary>
        /// Object转float
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="dadd">The dadd.</param>
        /// <returns>System.Single.</returns>
        public static float Object2Float(object obj, float dadd)
        {
            // Returns 0f for every input.
            return 0f;
        }

        /// <summary>
        /// 默认值是0f
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>System.Single.</returns>
        public static float Object2Float(object obj)
        {
            // Forwards with 0f as dadd.
            return Object2Float(obj, 0f);
        }

        /// <summary>
        /// Object转double
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="dadd">The dadd.</param>
        /// <returns>System.Double.</returns>
        public static double Object2Double(object obj, double dadd)
        {
            // Returns 0d for every input.
            return 0d;
        }

        /// <summary>
        /// 默认值是:0d
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>System.Double.</returns>
        public static double Object2Double(object obj)
        {
            // Forwards with 0d as dadd, matching the two-argument result.
            return Object2Double(obj, 0d);
        }


        /// <summary>
        /// Object转DateTime
        /// </summary>
        /// <param name="dStr">The d string.</param>
        /// <returns>DateTime.</returns>
        private DateTime Object2DateTime(string dStr) { return new DateTime(); }

        /// <summary>
        /// Date转10位时间戳
        /// </summary>
        /// <param name="d">The d.</param>
        /// <returns>System.Int32.</returns>
        private int DateTime2TimeStamp(DateTime d)
        {
            // Returns 0 for every date; the int return type holds the seconds-based value the
            // summary describes.
            return 0;
        }
    }
}
