/*
 * Turns a duration into Chinese unit text of days (天), hours (时), minutes (分), seconds (秒) and
 * milliseconds (毫秒), largest unit first. The int overload wraps its seconds in a TimeSpan and
 * delegates to the TimeSpan overload. There, the format type picks the smallest unit written, and
 * the method returns early once it reaches that unit.
 */
using System;

namespace Us.Standard.UsTools.Core
{
    public class SollaRexCoreOtherTools
    {
        /// <summary>
        /// 将秒值格式化为统一显示格式
        /// </summary>
        /// <param name="totalSeconds">总秒数</param>
        /// <param name="format_type">格式化类型</param>
        /// <returns>格式化后的时间字符串，如: 1天2时3分4秒 或 1时2分3秒 或 1分2秒</returns>
        public static string Parse_Time_From_Seconds(int totalSeconds, KT_Parse_Time_Format_Type format_type = KT_Parse_Time_Format_Type.Day_Hour_Minutes_Seconds)
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(totalSeconds);
            return Parse_Time_From_Seconds(timeSpan, format_type);
        }

        /// <summary>
        /// 将TimeSpan格式化为统一显示格式
        /// </summary>
        /// <param name="timeSpan">时间跨度</param>
        /// <param name="format_type">格式化类型</param>
        /// <returns>格式化后的时间字符串，如: 1天2时3分4秒 或 1时2分3秒 或 1分2秒</returns>
        public static string Parse_Time_From_Seconds(TimeSpan timeSpan, KT_Parse_Time_Format_Type format_type = KT_Parse_Time_Format_Type.Day_Hour_Minutes_Seconds)
        {
            string result = "";
            // The leading unit is written only when it is non-zero, so a span under one day starts
            // at hours or lower.
            if (timeSpan.Days > 0)
            {
                result += string.Format("{0}天", timeSpan.Days);
            }
            // With Day the text stops after days, and a span under one day yields "0天".
            if (format_type == KT_Parse_Time_Format_Type.Day)
            {
                if (string.IsNullOrEmpty(result))
                {
                    result = "0天";
                }
                return result;
            }
            // Once a larger unit is written, hours and minutes follow even when zero: 86405
            // seconds gives "1天0时0分5秒".
            if (timeSpan.Hours > 0 || result != "")
            {
                result += string.Format("{0}时", timeSpan.Hours);
            }
            if (format_type == KT_Parse_Time_Format_Type.Day_Hour)
            {
                if (string.IsNullOrEmpty(result))
                {
                    result = "0时";
                }
                return result;
            }
            if (timeSpan.Minutes > 0 || result != "")
            {
                result += string.Format("{0}分", timeSpan.Minutes);
            }
            if (format_type == KT_Parse_Time_Format_Type.Day_Hour_Minutes)
            {
                if (string.IsNullOrEmpty(result))
                {
                    result = "0分";
                }
                return result;
            }
            // Seconds follow a different rule: they are written when non-zero or when nothing else
            // was written, so 3600 gives "1时0分" and 0 gives "0秒".
            if (timeSpan.Seconds > 0 || result == "")
            {
                result += string.Format("{0}秒", timeSpan.Seconds);
            }
            if (format_type == KT_Parse_Time_Format_Type.Day_Hour_Minutes_Seconds)
            {
                if (string.IsNullOrEmpty(result))
                {
                    result = "0秒";
                }
                return result;
            }
            // Reached only for a format type value other than the four handled above. Milliseconds
            // follow the seconds rule, so 1.5 seconds gives "1秒500毫秒".
            if (timeSpan.Milliseconds > 0 || result == "")
            {
                result += string.Format("{0}毫秒", timeSpan.Milliseconds);
            }
            if (string.IsNullOrEmpty(result))
            {
                result = "0秒";
            }
            return result.Trim();
        }
    }
}
