/*
 * Two helpers. One picks the space root that best fits a path from the space list. The other turns
 * a server time value into display text, trying a fixed digit format first and a numeric time
 * second, and it yields empty text when both fail.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using com.zalsalio.kabala;
using com.zalsalio.kabala.commons;

namespace kabala.sdk
{
    /// <summary>
    /// 几个简单小工具
    /// </summary>
    public class KblUtils
    {
        /// <summary>
        /// 给定一个路径,返回最近的空间根目录
        /// </summary>
        /// <param name="space"></param>
        /// <returns></returns>
        public static string findSpaceroot(string space)
        {
            // Returns the longest space root that prefixes the path, the nearest one.
            List<com.zalsalio.kabala.Space> spaces = SpaceManage.findincludappspaces();
            string spaceroot = "";
            for (int i = 0; i < spaces.Count; i++)
            {
                // Keeping only longer matches makes the deepest root win. With roots /a and /a/b,
                // the path /a/b/c gives /a/b. If nothing matches, the empty start value is
                // returned.
                if (space.StartsWith(spaces[i].spaceroot) && spaces[i].spaceroot.Length > spaceroot.Length)
                {
                    spaceroot = spaces[i].spaceroot;
                }

            }
            return spaceroot;
        }

        public static string formatShowTime(String timeval)
        {
            if (timeval == null || timeval.Length == 0)
            {
                return "";
            }

            String timezone = KabalaConfig.GetAccess().timezone;
            if (timezone == null || timezone.Length == 0)
            {
                timezone = "8";
            }

            try
            {
                DateTimeFormatInfo df = new DateTimeFormatInfo(); //日期格式
                df.ShortDatePattern = "yyyyMMddHHmmss";
                // The input must be exactly 14 digits, year through second. SpecifyKind only tags
                // the value as local, so the output shows the parsed fields with the seconds
                // dropped.
                DateTime date = DateTime.ParseExact(timeval, "yyyyMMddHHmmss", df);
                date = DateTime.SpecifyKind(date, DateTimeKind.Local);
                return date.ToString("yyyy-MM-dd HH:mm");
            }
            catch (Exception e)
            {
                // Text that isn't in the digit format is read as a long and converted by
                // KTimeTools. If that fails too, the method falls through to empty text.
                try
                {
                    return KTimeTools.formatDateTime(KTimeTools.javaLongTime2DateTime(KStringTools.toLong(timeval)));
                }
                catch (Exception ee)
                {
                }

            }

            return "";

        }
    }
}
