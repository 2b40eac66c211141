/*
 * Serializes an object to JSON text with Json.NET, leaving out null members when asked.
 */
using Newtonsoft.Json;

namespace Us.Core.FrameWork
{
    /// <summary>
    /// JSON 序列化工具
    /// </summary>
    public class UsKJSONTools
    {
        /// <summary>
        /// 序列化对象；isIgnoreNull 为 true 时不输出值为 null 的成员
        /// </summary>
        public static string SerializeObjectV2(object obj, bool isIgnoreNull)
        {
            // Reference loops are skipped instead of throwing, so a member pointing back to an
            // object already being written is left out.
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                NullValueHandling = isIgnoreNull ? NullValueHandling.Ignore : NullValueHandling.Include,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
            return JsonConvert.SerializeObject(obj, settings);
        }
    }
}
