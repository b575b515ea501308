/*
 * Helpers for local-time strings and for converting between DateTime and millisecond counts since
 * 1970-01-01, the form used by Java timestamps. The shared Jan1st1970 field, set to UTC, is the
 * base for getJavaLongTime, javaLongTime2DateTime and dateTime2JavaTime, while
 * ConvertDateTimeToInt builds its own local-time base.
 */
using System;

namespace com.zalsalio.kabala.commons
{
    public class KTimeTools
    {
        /**
         * 获取当前 年-月-日 时:分:秒:00
         * 2014-07-31
         * */
        public static String getTimeString()
        {
            // "ssffff" puts four fraction digits straight after the seconds with no separator. For
            // example, 12:34:56.7891 gives "12:34:567891".
            return String.Format("{0:yyyy-MM-dd HH:mm:ssffff}", DateTime.Now);
        }
        public static String getTimeString2()
        {
            return String.Format("{0:yyyy-MM-dd}", DateTime.Now);
        }
        /**
         * 按format指定的形式获取当前时间
         * 2014-07-31
         * */
        public static String getTimeString(String format)
        {
            // format is placed inside a composite format item, so it must be a DateTime format
            // such as yyyyMMdd and cannot contain braces.
            return String.Format("{0:" + format + "}", DateTime.Now);
        }
        //时间转换──将 DateTime 转为 java的时间戳
        public static long ConvertDateTimeToInt(DateTime time)
        {
            // Ticks are 100 ns, so dividing the difference by 10000 gives milliseconds. The base
            // is 1970-01-01 UTC converted to local time, and the Kind of time is not checked.
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, 0));
            long t = (time.Ticks - startTime.Ticks) / 10000;
            return t;
        }

        private static DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);



        public static long getJavaLongTime()
        {
            return (long)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds;
        }

        public static DateTime javaLongTime2DateTime(long javaLongTime)
        {
            // Adds a fixed 8 hours, not the machine's offset, and returns a DateTime with
            // Unspecified Kind. For example, 0 gives 1970-01-01 08:00.
            long utctime = Jan1st1970.Ticks + (javaLongTime * TimeSpan.TicksPerMillisecond);

            DateTime datatime = (new DateTime(utctime)).AddHours(8);
            return datatime;
        }

        public static long dateTime2JavaTime(DateTime date)
        {
            // ToUniversalTime treats an Unspecified date as local time before the 1970 base is
            // subtracted.
            return (date.ToUniversalTime().Ticks - Jan1st1970.Ticks) / TimeSpan.TicksPerMillisecond;
        }

        public static String DateDiff(DateTime DateTime1, DateTime DateTime2)
        {
            String dateDiff = null;
            try
            {
                TimeSpan ts1 = new TimeSpan(DateTime1.Ticks);
                TimeSpan ts2 = new TimeSpan(DateTime2.Ticks);
                TimeSpan ts = ts1.Subtract(ts2).Duration();
                // Only the hour, minute and second parts of the absolute difference are used, so
                // whole days drop out. For example, 26 h 5 min gives "02:05:00".
                String hour = ts.Hours.ToString();
                String min = ts.Minutes.ToString();
                String sec = ts.Seconds.ToString();
                if (ts.Hours < 10)
                {
                    hour = "0" + ts.Hours.ToString();
                }
                if (ts.Minutes < 10)
                {
                    min = "0" + ts.Minutes.ToString();
                }
                if (ts.Seconds < 10)
                {
                    sec = "0" + ts.Seconds.ToString();
                }
                dateDiff = hour + ":" + min + ":" + sec;
            }
            catch
            {

            }

            return dateDiff;
        }

        public static int DayDiff(DateTime DateTime1, DateTime DateTime2)
        {
            int dayDiff;
            try
            {
                TimeSpan ts1 = new TimeSpan(DateTime1.Ticks);
                TimeSpan ts2 = new TimeSpan(DateTime2.Ticks);
                TimeSpan ts = ts1.Subtract(ts2).Duration();
                // Whole days of the absolute difference, truncated, so 1 day 23 hours gives 1.
                dayDiff = ts.Days;
            }
            catch
            {
                dayDiff = 0;
            }

            return dayDiff;
        }


        /**
         * 将时间格式化为 yyyy-MM-dd HH:mm:ss
         * */
        public static String formatDateTime(DateTime dateTime)
        {

            String format = "yyyy-MM-dd HH:mm:ss";

            return formatDateTime(dateTime, format);
        }

        /**
       * 将时间格式化为format指定的形式
       * */
        public static String formatDateTime(DateTime dateTime, String format)
        {

            // Formats under the current culture.
            return dateTime.ToString(format);
        }


    }
}
