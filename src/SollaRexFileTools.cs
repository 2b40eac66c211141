/*
 * Physical-path helpers: deleting and reading a file at its real path with no mapping, a directory
 * check that can create the directory, and the clock that the file log stamps its lines with.
 */
using System.IO;
using Us.Core.Entity;

namespace Us.Standard.UsTools
{
    /// <summary>
    /// 物理路径的文件操作
    /// </summary>
    public class SollaRexFileTools
    {
        public static void UsFileDeletePhysics(string sPath)
        {
            if (File.Exists(sPath))
            {
                File.Delete(sPath);
            }
        }

        /// <summary>
        /// 读取文本到 msg；文件不存在时 result 为 -1，msg 为 ""
        /// </summary>
        public static KAPIResult UsFileReadPhysics(string sPath)
        {
            KAPIResult r = new KAPIResult();
            if (!File.Exists(sPath))
            {
                // A missing file gives -1; a file that was read keeps KAPIResult's default result
                // of 0, success by its own doc.
                r.result = -1;
                r.msg = "";
                return r;
            }
            r.msg = File.ReadAllText(sPath);
            return r;
        }
    }

    public class SollaRexDirTools
    {
        /// <summary>
        /// 目录是否存在；isCreate 为 true 时不存在则创建
        /// </summary>
        public static bool SollaRexDirCheck_DirPath(string sPath, bool isCreate = false)
        {
            if (Directory.Exists(sPath))
            {
                return true;
            }
            if (isCreate)
            {
                // CreateDirectory also makes any missing parent directories.
                Directory.CreateDirectory(sPath);
                return true;
            }
            return false;
        }
    }

    public class SollaRexDateTools
    {
        public static System.DateTime Now()
        {
            return System.DateTime.Now;
        }
    }
}
