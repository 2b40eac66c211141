/*
 * Helpers for strings and API results, plus a Linux shell runner. The ToJSONString overloads
 * serialize either result type through UsKJSONTools, and ToAPIResult and ToKAPIResult copy result,
 * data and msg between the two types. String_Linux_Bash_Result runs a command through /bin/bash -c
 * and appends both output streams to a log file of its own. After the wait it returns the log text
 * in msg and the exit code in result, or -102 for a command that outlasts the wait and is killed.
 * The two-argument overload joins its arguments with a space and calls it.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Diagnostics;
using Us.Core.Entity;
using Us.Core.FrameWork;
using Us.Core.FrameWork.Utils;

namespace Us.Standard.UsTools
{ 
    //扩展类方法
    public static class SollaRexExtenExt
    {
        // 若第一个参数为空或是空字符串，就返回第二个参数值
        public static string Ext_UsDoubleSelect(this string sOne, string sTwo)
        {
            string sRes = sOne;
            // Only null and "" fall back to sTwo; a whitespace-only sOne such as " " is returned
            // as is.
            if (string.IsNullOrEmpty(sOne))
            {
                sRes = sTwo;
            }
            return sRes;
        }

        public static string ToJSONString(this Us.Core.FrameWork.APIResult r)
        {
            string sRes = UsKJSONTools.SerializeObjectV2(r, true);
            return sRes;
        }

        public static string ToJSONString(this KAPIResult r)
        {
            string sRes = UsKJSONTools.SerializeObjectV2(r, true);
            return sRes;
        }

        public static Us.Core.FrameWork.APIResult ToAPIResult(this KAPIResult kr)
        {
            Us.Core.FrameWork.APIResult r = new Us.Core.FrameWork.APIResult()
            {
                result = kr.result,
                data = kr.data,
                msg = kr.msg
            };
            return r;

        }

        public static KAPIResult ToKAPIResult(this Us.Core.FrameWork.APIResult kr)
        {
            KAPIResult r = new()
            {
                result = kr.result,
                data = kr.data,
                msg = kr.msg
            };
            return r;
        }


        // Linux 专用：执行 bash 命令（支持转义引号、输出重定向）
        public static KAPIResult String_Linux_Bash_Result(string para,int WaitTime=1500)
        {
            KAPIResult r = new();

            // Off Linux nothing runs: result is -101 and msg is empty.
            if (!SollaRexMapPath.IsLinuxRunTime())
            {
                r.result = -101;
                r.msg = "";
                return r;
            }

            try
            {
                // Each run has a log of its own, so runs at the same time keep their outputs apart.
                string logfile = "/kcmdlog" + UsKGUIDTools.UsGetGUID(32) + ".txt";
                logfile = SollaRexMapPath.UsPath(logfile);
                // The redirects append, so a file of that name is deleted first to keep only this
                // command's output.
                SollaRexFileTools.UsFileDeletePhysics(logfile);
                string redirects = " 2>>" + logfile + " 1>>" + logfile; // 标准错误和标准输出都追加到日志文件
                // Double quotes are escaped because the whole command sits inside -c "...", and
                // the command is grouped in braces so that the redirects take the output of every
                // command of a list: echo "hi" is passed as -c " { echo \"hi\"<newline>} 2>>LOG
                // 1>>LOG".
                string command = para.Replace("\"", "\\\"");
                command = "{ " + command + "\n}" + redirects;
                using (var process = new Process())
                {
                    process.StartInfo = new ProcessStartInfo
                    {
                        FileName = "/bin/bash", // 直接指定 bash 可执行文件
                        Arguments = $"-c \" {command}\"", // 转义内部引号
                         
                        RedirectStandardOutput = true,
                        UseShellExecute = false, // Linux 必须为 false
                        CreateNoWindow = true,
                    };

                    process.Start();
                    // WaitTime 0 waits with no limit; any other value waits at most that many
                    // milliseconds.
                    if (WaitTime==0)
                    {
                        process.WaitForExit();
                    }else
                    {
                        process.WaitForExit(WaitTime);
                    }
                    

                    KAPIResult cmdr = SollaRexFileTools.UsFileReadPhysics(logfile);
                    r.msg = cmdr.msg;

                    // A command still running after a timed wait gives -102. It is killed below with
                    // its children, so that none of them writes to the log any more.
                    r.result = process.HasExited ? process.ExitCode : -102;

                    process.Kill(true);

                    SollaRexFileTools.UsFileDeletePhysics(logfile);



                }
            }
            catch (Exception e)
            {
                // The exception message goes to msg and the exception itself to data.
                r.result = -102;
                r.msg = e.Message;
                r.data = e;
            }

            return r;
        }

        public static KAPIResult String_Linux_Bash_Result(string filename,string arguments, int WaitTime = 1500)
        {
            string cmdTxt = filename + " " + arguments;
            return String_Linux_Bash_Result(cmdTxt, WaitTime);
        }

    }
}
