/*
 * Adds static wrappers over the configuration methods inherited from SollaRexCoreConfig, supplying
 * default JSON paths: usconfig.json for key lookups and systemconfig.json for loading and saving
 * typed configuration.
 */
using System;
using Us.Core.Entity;


namespace Us.Standard.UsTools
{
    public class SollaRexConfigTools : SollaRexCoreConfig
    {
        public static string SollaRex_GetJSONKey(string sKey, string sPath = @"/usconfig/usconfig.json")
        {
            return UsGetJSONKey(sKey, sPath);
        }
        /// <summary>
        /// T has to be a class; loading and parsing are left to UsGetConfig.
        /// </summary>
        public static T SollaRex_GetConfig<T>(string sPath = @"/usconfig/systemconfig.json") where T : class
        {
            return UsGetConfig<T>(sPath);
        }
        /// <summary>
        /// The int result is whatever UsSaveConfig returns.
        /// </summary>
        public static int SollaRex_SaveConfig(Object json, string sPath = @"/usconfig/systemconfig.json")
        {
            return UsSaveConfig(json, sPath);
        }

        public static string SollaRex_GetJSONKeyV2(string sPath = @"/usconfig/usconfig.json")
        {
            return UsGetJSONKeyV2(sPath);
        }

    }
}
