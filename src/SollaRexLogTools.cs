/*
 * Appends an exception with a timestamp and a name to a per-day file under the logical /uslogs
 * directory; D and E only add a prefix and hand over to that writer.
 */
using System;
using System.IO;

namespace Us.Standard.UsTools
{
    /// <summary>
    /// 文件日志：按日写入 /uslogs/yyyyMMdd.log；写日志失败时不抛出
    /// </summary>
    public class SollaRexFileLogTools
    {
        private static readonly object _lock = new object();

        public static void AddLog(string sName, Exception ex)
        {
            try
            {
                string dir = SollaRexMapPath.UsPath("/uslogs");
                SollaRexDirTools.SollaRexDirCheck_DirPath(dir, true);
                string line = SollaRexDateTools.Now().ToString("yyyy-MM-dd HH:mm:ss") + " " + sName + " " + ex + Environment.NewLine;
                // The lock keeps concurrent appends within this process from interleaving, and the
                // empty catch swallows any failure, such as an unwritable directory, so logging
                // doesn't throw to the caller.
                lock (_lock)
                {
                    File.AppendAllText(Path.Combine(dir, SollaRexDateTools.Now().ToString("yyyyMMdd") + ".log"), line);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// 调试（D）与错误（E）日志，都写入文件日志
    /// </summary>
    public class SollaRexLogTools
    {
        public static void D(string sMsg, Exception ex)
        {
            SollaRexFileLogTools.AddLog("[D] " + sMsg, ex);
        }

        public static void E(string sMsg, Exception ex)
        {
            SollaRexFileLogTools.AddLog("[E] " + sMsg, ex);
        }
    }
}
