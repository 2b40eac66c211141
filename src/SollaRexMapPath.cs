/*
 * Detects Linux and maps logical paths such as /a/b.txt under AppContext.BaseDirectory; a path
 * that already starts with that directory passes through unchanged.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Us.Standard.UsTools
{
    /// <summary>
    /// 逻辑路径与物理路径：逻辑路径以应用程序的根目录为根
    /// </summary>
    public class SollaRexMapPath
    {
        public static bool IsLinuxRunTime()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
        }

        /// <summary>
        /// 将 /a/b.txt 映射为 根目录/a/b.txt；已在根目录下的物理路径原样返回
        /// </summary>
        public static string UsPath(string sPath)
        {
            string root = AppContext.BaseDirectory;
            if (string.IsNullOrEmpty(sPath))
            {
                return root;
            }
            if (sPath.StartsWith(root))
            {
                return sPath;
            }
            // The leading slash has to go because Path.Combine returns a rooted second argument
            // alone; "/demo/config.json" thus becomes the base directory plus demo/config.json.
            return Path.Combine(root, sPath.TrimStart('/', '\\'));
        }

        /// <summary>
        /// 合并物理目录与 /name 形式的名称
        /// </summary>
        public static string UsPathCombine(string sPath, string sName)
        {
            return Path.Combine(sPath, sName.TrimStart('/', '\\'));
        }
    }
}
