/*
 * Reads and writes JSON config files. Each path is a logical one that SollaRexMapPath.UsPath maps
 * under the application's base directory. A missing file reads as "" or null; a file that is not
 * valid JSON throws.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace Us.Standard.UsTools
{
    public class SollaRexCoreConfig
    {
        private static JObject UsReadConfig(string sPath)
        {
            string path = SollaRexMapPath.UsPath(sPath);
            if (!File.Exists(path))
            {
                return null;
            }
            return JObject.Parse(File.ReadAllText(path));
        }

        /// <summary>
        /// 读取 sKey 的值，sKey 可用 a.b 取下级；不存在时返回 ""
        /// </summary>
        public static string UsGetJSONKey(string sKey, string sPath)
        {
            JToken token = UsReadConfig(sPath)?.SelectToken(sKey);
            return token == null ? "" : token.ToString();
        }

        /// <summary>
        /// 读取配置文件中的全部内容（JSON 文本）；文件不存在时返回 ""
        /// </summary>
        public static string UsGetJSONKeyV2(string sPath)
        {
            JObject o = UsReadConfig(sPath);
            return o == null ? "" : o.ToString();
        }

        public static T UsGetConfig<T>(string sPath) where T : class
        {
            JObject o = UsReadConfig(sPath);
            return o?.ToObject<T>();
        }

        /// <summary>
        /// 保存为带缩进的 JSON，目录不存在时创建；成功返回 1，失败返回 -1
        /// </summary>
        public static int UsSaveConfig(object json, string sPath)
        {
            try
            {
                string path = SollaRexMapPath.UsPath(sPath);
                SollaRexDirTools.SollaRexDirCheck_DirPath(Path.GetDirectoryName(path), true);
                File.WriteAllText(path, JsonConvert.SerializeObject(json, Formatting.Indented));
                return 1;
            }
            catch (Exception e)
            {
                SollaRexFileLogTools.AddLog("UsSaveConfig " + sPath, e);
                return -1;
            }
        }
    }
}
