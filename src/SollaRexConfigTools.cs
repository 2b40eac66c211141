/*
 * Thin static wrappers over the inherited SollaRexCoreConfig methods. They read a key, read a
 * config object, save one, or read through UsGetJSONKeyV2, and each supplies a default path under
 * /usconfig/.
 */
namespace Us.Standard.UsTools
{
    /// <summary>
    /// 基于 KConfig 的 工具类，用于快捷配置
    /// </summary>
    public class SollaRexConfigTools: SollaRexCoreConfig
    {
        /// <summary>
        ///  获取 /usconfig/usconfig.json 中的数据，兼容 net core
        /// </summary>
        /// <returns></returns>
        public static string SollaRex_GetJSONKey(string sKey, string sPath = "/usconfig/usconfig.json")
        {
           // SollaRex_GetJSONKey and SollaRex_GetJSONKeyV2 default to usconfig.json; the get and
           // save of config objects default to systemconfig.json.
           return UsGetJSONKey(sKey, sPath);
        }

        /// <summary>
        /// 获取 systemconfig.json 的数据  的 配置
        /// </summary>
        /// <param name="sPath"></param>
        /// <returns></returns>
        public static T SollaRex_GetConfig<T>(string sPath = "/usconfig/systemconfig.json") where T : class
        {
           return UsGetConfig<T>(sPath);
        }

        /// <summary>
        /// 保存 JSON 到 指定 sPath
        /// </summary>
        /// <param name="json"></param>
        /// <param name="sPath"></param>
        public static int SollaRex_SaveConfig(object json, string sPath = "/usconfig/systemconfig.json")
        {
            // The int from UsSaveConfig is passed back unchanged.
            return UsSaveConfig(json, sPath);
        }


        //获取该目录下  所有 可读取的配置文件
        public static string SollaRex_GetJSONKeyV2(string sPath = "/usconfig/usconfig.json")
        {
           return UsGetJSONKeyV2(sPath);
        }


    }
}
