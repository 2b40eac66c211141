/*
 * Two filters that delete characters rather than escape them; null or empty input returns "", and
 * each listed character is removed wherever it appears.
 */
namespace Us.Standard.UsTools
{

    /// <summary>
    /// 扩展类方法:过滤特殊字符
    /// </summary>
    public static class SollaRexExtenV5
    {

        /// <summary>
        /// 过滤特殊字符：URL
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Ext5_URLBadChar(this string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return "";
            }

            // The pair "--" is removed first, so a lone "-" survives: "a---b" becomes "a-b", and
            // "a b=c" becomes "abc".
            str = str.Replace("--", "").Replace("'", "").Replace("\"", "").Replace(")", "").Replace("]", "")
                .Replace(";", "").Replace("+", "").Replace(",", "").Replace(" ", "")
                 .Replace("?", "")
                    .Replace("%", "")
                    .Replace("=", "");


            return str;
        }

        /// <summary>
        /// 过滤特殊字符：SQL
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Ext5_SQLBadChar(this string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return "";
            }

            // Unlike the URL filter, every single "-" is removed and commas are kept, so "a-b,c"
            // becomes "ab,c".
            str = str.Replace("-", "").Replace("'", "").Replace("\"", "").Replace(")", "").Replace("]", "")
                .Replace(";", "").Replace("+", "").Replace(" ", "")
                 .Replace("?", "")
                    .Replace("%", "")
                    .Replace("=", "");
            return str;
        }
    }
}
