/*
 * Converts between DateTime values and millisecond counts since the Unix epoch, and formats dates.
 * FromUnixTime and FromDateTime use the epoch with no zone applied, while ConvertDateTimeToLong
 * first moves the epoch to local time, so the two give different counts away from UTC.
 */
using System;

namespace GarlaVan
{
    public class RenroTia
    {
        //获取时间戳Timestamp
        private static DateTime timeStampStartTime = new DateTime(1970, 1, 1);
        /// <summary>
        /// Unix时间戳转换成日期
        /// </summary>
        /// <returns>日期</returns>
        public static DateTime FromUnixTime(long timeStamp)
        {
            // 86,400,000 gives midnight one day after the epoch, and negative values land before
            // it.
            return timeStampStartTime.AddMilliseconds(timeStamp);
        }
        /// <summary>
        /// 日期转换成Unix时间戳
        /// </summary>
        public static long FromDateTime(DateTime dateTime)
        {
            // The cast drops any fraction of a millisecond.
            return (long)(dateTime - timeStampStartTime).TotalMilliseconds;
        }
        /// <summary>
        /// 格式化时间yyyy-MM-dd HH:mm:ss
        /// </summary>
        public static string FormatDateTime(DateTime dateTime, string format = "yyyy-MM-dd HH:mm:ss")
        {
            return dateTime.ToString(format);
        }
        /// <summary>
        /// 日期转成时间戳
        /// </summary>
        public static long ConvertDateTimeToLong(System.DateTime time)
        {
            // In a UTC+8 zone the epoch becomes 08:00 local, so subtracting it from a local time
            // gives the UTC-based count.
            System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(timeStampStartTime);
            return (long)(time - startTime).TotalMilliseconds;
        }
        /// <summary>
        /// 当前日期转成时间戳
        /// </summary>
        public static long ConvertDateTimeToLong()
        {
            return ConvertDateTimeToLong(System.DateTime.Now);
        }
    }
}
