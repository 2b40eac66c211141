/*
 * Holds short-lived captcha codes in one shared in-memory store keyed by caller-chosen strings.
 * GetInstance lazily creates the single SollaRexCaptchaCheck. Add records a code valid for ten
 * minutes from SollaRexDateTools.Now. Check removes the entry before comparing, so a stored code
 * can be checked only once, whatever the outcome. Each Check ends with ClearTimeOut, which sweeps
 * expired entries once the store grows large.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Us.Standard.UsTools.Core;

namespace Us.Standard.UsTools.Core
{
	/// <summary>
	/// 验证码-base64的方式传递
	/// </summary>
	public class SollaRexCaptchaData
	{
		/// <summary>
		/// 验证码
		/// </summary>
		public string code { get; set; }
		/// <summary>
		/// 超时时间
		/// </summary>
		public DateTime dend { get; set; }
	}
	/// <summary>
	/// 验证码-base64的方式传递
	/// </summary>
	public class SollaRexCaptchaCheckTools
	{
		public static object _lock = true;
		private static SollaRexCaptchaCheck toolsCheck;
		/// <summary>
		/// 单例模式
		/// </summary>
		/// <returns></returns>
		public static SollaRexCaptchaCheck GetInstance()
		{
			// Creation happens under the lock so that concurrent first callers all receive the
			// same store.
			lock (_lock)
			{
				if (toolsCheck == null)
				{
					toolsCheck = new SollaRexCaptchaCheck();
				}
			}
			return toolsCheck;
		}
		public class SollaRexCaptchaCheck
		{
			private ConcurrentDictionary<string, SollaRexCaptchaData> dict = new ConcurrentDictionary<string, SollaRexCaptchaData>();

			/// <summary>
			/// 添加待验证码
			/// </summary>
			/// <param name="key"></param>
			/// <param name="value"></param>
			public void Add(string key, string value)
			{
				if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
				{

					return;
				}
				var data = new SollaRexCaptchaData
				{
					code = value,
					dend = SollaRexDateTools.Now().AddMinutes(10)
				};
				// Adding an existing key replaces its code and restarts its ten-minute window.
				if (dict.ContainsKey(key))
				{
					dict[key] = data;
				}
				else
				{
					dict.TryAdd(key, data);
				}
			}
			/// <summary>
			/// 判断验证码
			/// </summary>
			/// <param name="key"></param>
			/// <param name="value"></param>
			/// <returns></returns>
			public SollaRexCaptchaData_Return Check(string key, string value)
			{
				SollaRexCaptchaData_Return result = SollaRexCaptchaData_Return.Err;
				if (string.IsNullOrEmpty(key))
				{
					key = "";
				}
				if (string.IsNullOrEmpty(value))
				{
					value = "";
				}

				// TryRemove takes the entry out even when the code then fails to match, so a
				// second Check for the same key returns Err; a key that is not stored also returns
				// Err.
				if (dict.TryRemove(key, out var data))
				{
					// Both sides are trimmed and lower-cased, so a stored "AbC" matches " abc ".
					if (data.code.Trim().ToLower() == value.Trim().ToLower())
					{
						// Expiry is reported only for a matching code; a wrong code after the
						// deadline still gives Err.
						if (SollaRexDateTools.Now() > data.dend)
						{
							result = SollaRexCaptchaData_Return.Expire;
						}
						else
						{
							result = SollaRexCaptchaData_Return.OK;
						}
					}
					else
					{
						result = SollaRexCaptchaData_Return.Err;
					}
				}
				ClearTimeOut();
				return result;
			}
			/// <summary>
			/// 清理超时数据
			/// </summary>
			public void ClearTimeOut()
			{
				// Below 1000 entries nothing is swept; from 1000 on, a snapshot is scanned and
				// every entry past its deadline is removed.
				if (dict.Count < 1000)
				{
					return;
				}
				var keys = dict.ToArray();
				SollaRexCaptchaData data;
				foreach (var item in keys)
				{
					if (dict.ContainsKey(item.Key))
					{
						if (SollaRexDateTools.Now() > item.Value.dend)
						{
							dict.TryRemove(item.Key, out data);
						}
					}
				}
			}
		}
	}
}
