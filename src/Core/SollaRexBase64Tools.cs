using System;
using System.Text;

namespace Us.Standard.UsTools.Core
{
	/// <summary>
	/// Base64
	/// </summary>
	public class SollaRexBase64Tools
	{
		/// <summary>
		/// 加密-编码
		/// </summary>
		/// <param name="str">源字符串</param>
		/// <returns>加密后的字符串</returns>
		public static string Encrypt(string str)
		{
			// Encoding.Default depends on the platform, so text encoded on one system may decode
			// differently on another.
			return Convert.ToBase64String(Encoding.Default.GetBytes(str));
		}
		/// <summary>
		/// 解密-译码
		/// </summary>
		/// <param name="str">要解密的字符串</param>
		/// <returns>解密后的字符串</returns>
		public static string Decrypt(string str)
		{
			try
			{
				// Bad Base64 gives "", which cannot be told apart from encoding an empty string.
				return Encoding.Default.GetString(Convert.FromBase64String(str));
			}
			catch (Exception)
			{
				return "";
			}
		}
	}
}
