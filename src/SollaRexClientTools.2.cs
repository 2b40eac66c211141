/*
 * Reads client details from an ASP.NET Core HttpRequest: user agent, client IP, browser and OS
 * names, mobile, WeChat and Ajax checks, and where the request came from. Browser and OS detection
 * run ordered substring tests on the user agent, with the first match winning, so branch order
 * decides any user agent that contains several tokens. Header names come from the nested
 * SollaRexClientKey.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Linq;


namespace Us.Standard.UsTools
{
    public class SollaRexClientTools
    {
        public static string Us_GetUserAgent(HttpRequest request)
        {
            String sBack = request.Headers[SollaRexClientKey.User_Agent].Ext_IsDBNull();
            return sBack;
        }

        /// <summary>
        /// 获取当前访问的 IP
        /// </summary>
        /// <param name="request"></param>
        /// <param name="sDefault"></param>
        /// <returns></returns>
        public static string UsGetUserIP(HttpRequest request, string sDefault = "127.0.0.1")
        {
            //只信任本机代理转发的 X-Forwarded-For，且只取其最后一个地址
            System.Net.IPAddress remote = request.HttpContext.Connection.RemoteIpAddress;
            String sBack = remote != null && System.Net.IPAddress.IsLoopback(remote) ? request.HttpContext.Request.Headers["X-Forwarded-For"].ToString().Split(',').Last().Trim() : "";
            if (String.IsNullOrEmpty(sBack))
            {
                sBack = remote?.ToString() ?? sDefault;
            }

            if (sBack == "::1")
            {
                sBack = sDefault;
            }
            return sBack;
        }

        /// <summary>
        /// 获取当前访问的浏览器
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static string UsGetBrower(HttpRequest request)
        {
            String sBack = "未知";
            string userAgent = Us_GetUserAgent(request);

            /**该段代码 必须放置最前部
             * 因为是移动端userAgent 仍包含后面对比词
             */
            if (userAgent.Contains("Android"))
            {
                // Android user agents are classified by app through UsGetBrower_Android and never
                // reach the desktop checks below.
                sBack = UsGetBrower_Android(userAgent);
            }
            else if (userAgent.Contains("Trident"))
            {
                // Each test is a case-sensitive substring check, and the first match wins.
                sBack = "IE";
            }
            else if (userAgent.Contains("Firefox"))
            {
                sBack = "Firefox";
            }
            else if (userAgent.Contains("MSIE"))
            {
                sBack = "IE";
            }
            else if (userAgent.Contains("Opera") || userAgent.Contains("OPR"))
            {
                // Opera, Edge and 360 are tested before Chrome because their user agents also
                // carry a Chrome token. For example, "... Chrome/x Safari/x Edg/x" resolves to
                // Edge.
                sBack = "Opera";
            }
            else if (userAgent.Contains("Edge") || userAgent.Contains("Edg/"))
            {
                /*浏览器新内核*/
                sBack = "Edge";
            }
            else if (userAgent.Contains("360SE") || userAgent.Contains("360EE"))
            {
                sBack = "360";
            }
            else if (userAgent.Contains("Chrome"))
            {
                /*新Opera使用 Chrome 内核*/
                sBack = "Chrome";
            }
            else if (userAgent.Contains("Safari"))
            {
                // Reached only when no Chrome token is present, since Chrome user agents also
                // carry Safari.
                sBack = "Safari";
            }
            return sBack;
        }

        public static string UsGetBrower_Android(string userAgent)
        {
            string device = "Android";
            // The first three tokens are matched case-sensitively; wxwork and welink are matched
            // after lowercasing. When a user agent carries several of them, the earliest branch
            // wins.
            if (userAgent.Contains("WeChat"))
            {
                /*2012-12*/
                device = "微信";
            }
            else if (userAgent.Contains("MQQBrowser"))
            {
                /*2013-02*/
                device = "QQBrowser";
            }
            else if (userAgent.Contains("DingTalk"))
            {
                /*2014-02*/
                device = "钉钉";
            }
            else if (userAgent.ToLower().Contains("wxwork"))
            {
                /*2014-02*/
                device = "企业微信";
            }
            else if(userAgent.ToLower().Contains("welink"))
            {
                /*2020-04*/
                device = "WeLink";
            }

            // Stays "Android" when no known app token is present.
            return device;
        }

        /// <summary>
        /// 获取当前访问的操作系统
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static string UsGetOSName(HttpRequest request)
        {
            string userAgent = Us_GetUserAgent(request);
            String sBack = "未知";
            if (userAgent.Contains("Android"))
            {
                // Checked first because Android user agents also contain "Linux".
                sBack = UsGetOSName_Android(userAgent);
            }
            else if (userAgent.Contains("iPhone"))
            {
                sBack = "iPhone";
            }
            else if (userAgent.Contains("iPod"))
            {
                sBack = "iPod";
            }
            else if (userAgent.Contains("iPad"))
            {
                sBack = "iPad";
            }
            else if (userAgent.Contains("Unix"))
            {
                sBack = "UNIX";
            }
            else if (userAgent.Contains("Linux"))
            {
                sBack = "Linux";
            }
            else if (userAgent.Contains("SunOS"))
            {
                sBack = "SunOS";
            }
            /*Windows 判定新版本· 必须置顶*/
            else if (userAgent.Contains("NT 6.0"))
            {
                // The NT tokens are distinct strings, so their order among themselves does not
                // change the result, except for "NT 5" below.
                sBack = "Windows Server 2008";
            }
            else if (userAgent.Contains("NT 6.1"))
            {
                sBack = "Windows 7/2008 R2";
            }
            else if (userAgent.Contains("NT 6.2"))
            {
                sBack = "Windows 8";
            }
            else if (userAgent.Contains("NT 6.3"))
            {
                sBack = "Windows 8.1";
            }
            else if (userAgent.Contains("NT 10.0"))
            {
                sBack = "Windows 10";
            }
            else if (userAgent.Contains("NT 10.1"))
            {
                sBack = "Windows 10 Update 1";
            }
            else if (userAgent.Contains("NT 10.2"))
            {
                sBack = "Windows 10 redstone";
            }
            /*
             新引擎Blink
             NT 11.0
             NT 12.0
             */
            else if (userAgent.Contains("NT 11.0"))
            {
                sBack = "Windows 11";
            }
            else if (userAgent.Contains("NT 12.0"))
            {
                sBack = "Windows 12";
            }
            else if (userAgent.Contains("NT 5.2"))
            {
                sBack = "Windows Server 2003";
            }
            else if (userAgent.Contains("NT 5.1"))
            {
                sBack = "Windows XP";
            }
            else if (userAgent.Contains("NT 5"))
            {
                // "NT 5" also matches 5.1 and 5.2, so it has to come after them.
                sBack = "Windows 2000";
            }
            else if (userAgent.Contains("NT 4"))
            {
                sBack = "Windows NT4";
            }
            /*Mac 须在 Me、98、95 之前*/
            else if (userAgent.Contains("Mac"))
            {
                sBack = "Mac";
            }
            else if (userAgent.Contains("Me"))
            {
                // "Me", "98" and "95" are loose substrings that many user agents contain, so they
                // are tested last.
                sBack = "Windows Me";
            }
            else if (userAgent.Contains("98"))
            {
                sBack = "Windows 98";
            }
            else if (userAgent.Contains("95"))
            {
                sBack = "Windows 95";
            }
            return sBack;
        }

        /*对Android进行细化*/
        public static string UsGetOSName_Android(string userAgent)
        {
            string sAndroidOSName = "Android";
            int androidIndex = userAgent.IndexOf("Android");
            // Adding 8 skips "Android" plus the following space. For example, "(Linux; Android 13;
            // Pixel)" reads up to the ';' and gives "Android 13". A user agent that ends right at
            // "Android" fails this check and yields plain "Android".
            if (androidIndex != -1 && androidIndex + 8 <= userAgent.Length)
            {
                int versionStartIndex = androidIndex + 8;
                int versionEndIndex = userAgent.IndexOfAny(new[] { ' ', ';' }, versionStartIndex);
                // With no space or ';' after the version, it runs to the end of the string; if
                // "Android " ends the string, the version is empty and the result is "Android "
                // with a trailing space.
                if (versionEndIndex == -1)
                {
                    versionEndIndex = userAgent.Length;
                }
                string androidVersion = userAgent.Substring(versionStartIndex, versionEndIndex - versionStartIndex);
                sAndroidOSName = "Android " + androidVersion;
            }

            return sAndroidOSName;
        }

        /// <summary>
        /// 如果是移动端打开返回true，否则false
        /// </summary>
        /// <param name="request"></param>
        /// <param name="sDefault"></param>
        /// <returns></returns>
        public static bool Us_IsMobile(HttpRequest request, string sDefault = @"Mobile,iPhone,iPad,Android")
        {
            String userAgent = Us_GetUserAgent(request);
            string s = sDefault;
            // The user agent matches if it contains any token, compared case-sensitively.
            var each = s.Ext_Split(",");
            foreach (var item in each)
            {
                if (userAgent.Contains(item))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool Us_IsWeixinWeb(HttpRequest request, string sDefault = @"micromessenger")
        {
            String userAgent = Us_GetUserAgent(request);
            // This match is ordinal and ignores case, unlike the other user agent checks.
            if (userAgent.IndexOf(sDefault, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 检测是否是Ajax请求
        /// </summary>
        /// <param name="request"></param>
        /// <param name="sDefault"></param>
        /// <returns></returns>
        public static bool Us_IsAjaxRequest(HttpRequest request, string sDefault = @"XMLHttpRequest")
        {
            var sRequestWith = request.Headers[SollaRexClientKey.X_Requested_With].Ext_IsDBNull();
            // This needs an exact, case-sensitive match of the whole header value.
            if (sRequestWith == sDefault)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 获取当前访问的来源域名 IP 端口
        /// 当发生 nginx 回源后，Host 头会变成请求 nignx 的域名
        /// 因此获取回源真实 IP 端口由该方法实现
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static string UsGetRequestSrcIPPort(HttpRequest request, bool isHttpAdd = false)
        {
            string sBack = "";
            //请求类型
            string sProto = request.Headers[SollaRexClientKey.X_Original_Proto].Ext_IsDBNull();
            //请求发起的主机
            string sFor = request.Headers[SollaRexClientKey.X_Original_For].Ext_IsDBNull();
            if (!String.IsNullOrEmpty(sProto) && !String.IsNullOrEmpty(sFor))
            {
                sBack = sFor;
                if (isHttpAdd)
                {
                    sBack = sProto + @"://" + sFor;
                }
            }
            return sBack;
        }

        /// <summary>
        /// 获取当前访问的来源域名 不及人端口
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static string UsGetRequestSrc(HttpRequest request)
        {
            String sBack = request.Headers[SollaRexClientKey.Referer].Ext_IsDBNull();
            return sBack;
        }

        /// <summary>
        /// 获取当前访问的来源域名 不及人端口
        /// 如果没有，则返回 回源真实 IP 端口
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static string UsGetRequestSrcNoNull(HttpRequest request, bool isHttpAdd = false)
        {
            // The Referer is preferred; the forwarded host is used only when the Referer is empty.
            String sBack = UsGetRequestSrc(request);
            if (String.IsNullOrEmpty(sBack))
            {
                sBack = UsGetRequestSrcIPPort(request, isHttpAdd);
            }
            return sBack;
        }

        /// <summary>
        /// Holds the header names read by the methods above.
        /// </summary>
        private class SollaRexClientKey
        {
            public static string User_Agent = "User-Agent";
            public static string X_Original_Proto = "X-Original-Proto";
            public static string X_Original_For = "X-Original-For";
            public static string Referer = "Referer";
            public static string X_Requested_With = "X-Requested-With";
        }

    }
}
