/*
 * Adds a UserAgent extension to HttpRequest that returns the request's User-Agent header as a
 * string.
 */
using Microsoft.AspNetCore.Http;

namespace Us.Standard.UsTools.Core
{
	public static class UsKURLToolsAdd
	{
		/// <summary>
		/// 获取请求的User-Agent
		/// </summary>
		/// <param name="request"></param>
		/// <returns></returns>
		public static string UserAgent(this HttpRequest request)
		{
			var userAgent = request.Headers["User-Agent"];
			return userAgent;
		}
	}
}
