/*
 * Converts loosely typed values to bytes, strings, numbers and dates. Each conversion has a
 * two-argument form taking a fallback named dadd, returned when the value is null (or DBNull) or its
 * text can't be parsed as the target type. Each also has a one-argument form that forwards to it
 * with the type's zero or an empty string. Numbers are formatted and parsed with the invariant
 * culture, so '.' is the decimal point whatever the culture. ObjectToByte and ByteToObject
 * round-trip a serializable object through BinaryFormatter. The date helpers are private instance
 * methods, so they can only be reached from inside an instance of the class.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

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
            // The object must be [Serializable]; otherwise SerializationException is thrown.
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, obj);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Bytes to object.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns>System.Object.</returns>
        public static object ByteToObject(byte[] bytes)
        {
            // Reverses ObjectToByte, giving back an equal copy of the object.
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                return new BinaryFormatter().Deserialize(ms);
            }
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
            // dadd for null or DBNull, else the object's ToString().
            if (obj == null || obj is DBNull) return dadd;
            return obj.ToString();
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
            // The object's text must be a whole number in range, e.g. "12"; "1.5" or "abc" give dadd.
            int value;
            return int.TryParse(Convert.ToString(obj, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : dadd;
        }



        /// <summary>
        /// Object转long
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="dadd">The dadd.</param>
        /// <returns>System.Int64.</returns>
        public static long Object2Long(object obj, long dadd)
        {
            // Same rule as Object2Int, with the long range.
            long value;
            return long.TryParse(Convert.ToString(obj, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : dadd;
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
            float value;
            return float.TryParse(Convert.ToString(obj, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : dadd;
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
            double value;
            return double.TryParse(Convert.ToString(obj, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : dadd;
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
        /// <returns>DateTime; DateTime.MinValue when dStr is not a date.</returns>
        private DateTime Object2DateTime(string dStr)
        {
            DateTime value;
            return DateTime.TryParse(dStr, out value) ? value : DateTime.MinValue;
        }

        /// <summary>
        /// Date转10位时间戳
        /// </summary>
        /// <param name="d">The d.</param>
        /// <returns>System.Int32.</returns>
        private int DateTime2TimeStamp(DateTime d)
        {
            // Seconds since the Unix epoch for a local time, through RenroTia's millisecond count.
            return (int)(RenroTia.ConvertDateTimeToLong(d) / 1000);
        }
    }
}
