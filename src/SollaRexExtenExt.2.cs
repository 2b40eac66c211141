/*
 * Extension helpers: a string fallback, JSON serialization and two-way conversion between
 * APIResult and KAPIResult, and running a bash command on Linux with its output captured through a
 * temporary log file.
 */
using SkiaSharp;
using System;

using Us.Core.FrameWork;
using Us.Core.FrameWork.Utils;

namespace Us.Standard.UsTools
{
    public static class SollaRexExtenExt
    {
        public static string Ext_UsDoubleSelect(this string sOne, string sTwo)
        {
            string sBack = sOne;
            // Null and empty both count as missing, so "" falls back to sTwo, but whitespace does
            // not.
            if (String.IsNullOrEmpty(sOne))
            {
                sBack = sTwo;
            }
            return sBack;
        }


        /// <summary>
        /// API返回代码派生
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        public static string ToJSONString(this Us.Core.FrameWork.APIResult r)
        {
            return UsKJSONTools.SerializeObjectV2(r, true, true, false);
        }

        public static string ToJSONString(this KAPIResult r)
        {
            return UsKJSONTools.SerializeObjectV2(r, true, true, false);
        }

        /// <summary>
        /// Copies only result, data and msg; the two conversions are mirror images.
        /// </summary>
        public static Us.Core.FrameWork.APIResult ToAPIResult(this KAPIResult kr)
        {
            Us.Core.FrameWork.APIResult r = new Us.Core.FrameWork.APIResult
            {
                result = kr.result,
                data = kr.data,
                msg = kr.msg
            };
            return r;
        }

        public static KAPIResult ToKAPIResult(this Us.Core.FrameWork.APIResult kr)
        {
            KAPIResult r = new KAPIResult
            {
                result = kr.result,
                data = kr.data,
                msg = kr.msg
            };
            return r;
        }


        public static KAPIResult String_Linux_Bash_Result(string para, int WaitTime = 1500)
        {
            KAPIResult r = new KAPIResult();
            bool bIsL = SollaRexMapPath.IsLinuxRunTime();
            // Off Linux nothing runs, and the result is -101 with an empty message.
            if (!bIsL)
            {
                r.result = -101;
                r.msg = "";
                return r;
            }
            try
            {
                string arguments = para;
                // A GUID in the file name keeps concurrent calls from sharing a log; any file
                // already at that path is deleted first.
                string svlogs = "/kcmdlog" + UsKGUIDTools.UsGetGUID(32) + ".txt";
                svlogs = SollaRexMapPath.UsPath(svlogs);
                SollaRexFileTools.UsFileDeletePhysics(svlogs);
                /*废弃日志 发现当日志输出到文件时会带\n*/
                string svlogsnew = " 2>>" + svlogs + @" 1>>" + svlogs;
                // The script is passed inside double quotes to bash -c, so its own quotes are
                // escaped. For example, echo "hi" becomes -c " { echo \"hi\"\n} 2>><log>
                // 1>><log>", which groups the command and appends both streams to the log.
                string sargs = arguments.Replace("\"", "\\\"");
                sargs = "{ " + sargs + "\n}" + svlogsnew;
                using (System.Diagnostics.Process p = new System.Diagnostics.Process())
                {
                    p.StartInfo = new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = "/bin/bash",
                        Arguments = "-c \" " + sargs + "\"",
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                    };
                    // Output is read from the log file, not the redirected stdout pipe, because
                    // the script sends both of its streams into the file.
                    p.Start();
                    // WaitTime 0 waits with no limit; otherwise it waits up to that many
                    // milliseconds and carries on even if bash is still running.
                    if (WaitTime == 0)
                    {
                        p.WaitForExit();
                    }
                    else
                    {
                        p.WaitForExit(WaitTime);
                    }

                    // The log is read right after the wait, so a command that has not finished by
                    // then is captured only partly.
                    var rs = SollaRexFileTools.UsFileReadPhysics(svlogs);
                    r.msg = rs.msg;
                    /*超时仍在运行的命令连同子进程一起结束*/
                    r.result = p.HasExited ? p.ExitCode : -102;
                    p.Kill(true);
                    /*输出完成后删除*/
                    SollaRexFileTools.UsFileDeletePhysics(svlogs);
                }

            }
            catch (Exception ex)
            {
                // An exception during setup or execution also gives -102, with the message and the
                // exception object in the result.
                r.result = -102;
                r.msg = ex.Message;
                r.data = ex;
            }
            return r;
        }

        public static KAPIResult String_Linux_Bash_Result(string filename, string arguments, int WaitTime = 1500)
        {
            // Joins the program and its arguments with one space and runs them through the same
            // bash wrapper.
            string sparams = filename + " " + arguments;
            return String_Linux_Bash_Result(sparams, WaitTime);
        }
    }
}
