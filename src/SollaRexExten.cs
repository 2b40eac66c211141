/*
 * Base extensions: DBNull-safe text, splitting, integer parsing, and a bash runner that returns
 * standard output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Us.Standard.UsTools
{
    /// <summary>
    /// Extension methods on object and string; the bash runner is a plain static method, called
    /// through the class name.
    /// </summary>
    public static class SollaRexExten
    {
        /// <summary>
        /// null 与 DBNull 返回 ""，其余返回 ToString()
        /// </summary>
        public static string Ext_IsDBNull(this object o)
        {
            if (o == null || o is DBNull)
            {
                return "";
            }
            return o.ToString();
        }

        /// <summary>
        /// 按 sSplit 分割，去掉空项
        /// </summary>
        public static string[] Ext_Split(this string s, string sSplit)
        {
            if (string.IsNullOrEmpty(s))
            {
                return new string[0];
            }
            // Empty pieces are dropped, so "a,,b" split on "," gives two items and a string of
            // separators alone gives none.
            return s.Split(new[] { sSplit }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static List<string> Ext_SplitList(this string s, string sSplit)
        {
            return s.Ext_Split(sSplit).ToList();
        }

        /// <summary>
        /// 不能转换时返回 iDefault
        /// </summary>
        public static int Ext_ToInt(this string s, int iDefault = 0)
        {
            // Only whole numbers within int range parse; "1.5", "" and "99999999999" all give
            // iDefault.
            return int.TryParse(s, out int i) ? i : iDefault;
        }

        /// <summary>
        /// Linux 专用：用 bash 执行命令，返回标准输出；WaitTime 为最长等待秒数，超时或非 Linux 返回 ""
        /// </summary>
        public static string String_Linux_Bash(string cmd, int WaitTime = 10)
        {
            if (!SollaRexMapPath.IsLinuxRunTime())
            {
                return "";
            }
            using (var process = new Process())
            {
                process.StartInfo = new ProcessStartInfo
                {
                    FileName = "/bin/bash",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                // ArgumentList hands cmd over as one argument, so bash -c gets the whole line
                // without a second round of quoting.
                process.StartInfo.ArgumentList.Add("-c");
                process.StartInfo.ArgumentList.Add(cmd);
                process.Start();
                // Both streams are read asynchronously before the wait; a redirected pipe left
                // unread can fill and block the child, and the wait would then end only at the
                // timeout.
                var output = process.StandardOutput.ReadToEndAsync();
                process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(WaitTime * 1000))
                {
                    // Kill(true) ends the whole process tree, so children started by the command
                    // don't outlive the timeout.
                    process.Kill(true);
                    return "";
                }
                return output.Result;
            }
        }
    }
}
