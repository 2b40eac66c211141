/*
 * Returns the first iLength of a new GUID's 32 hex digits; 32 or more returns all of them, and a
 * negative length throws.
 */
using System;

namespace Us.Core.FrameWork.Utils
{
    public class UsKGUIDTools
    {
        /// <summary>
        /// 生成不带连字符的 GUID，取前 iLength 位（最多 32 位）
        /// </summary>
        public static string UsGetGUID(int iLength = 32)
        {
            string guid = Guid.NewGuid().ToString("N");
            return iLength < guid.Length ? guid.Substring(0, iLength) : guid;
        }
    }
}
