/*
 * Reads facts about the caller from an ASP.NET Core HttpRequest: the User-Agent, the client IP,
 * browser and operating system names, mobile, WeChat and AJAX flags, and the request source. Most
 * methods fetch the agent through Us_GetUserAgent and test it with Contains checks in a fixed
 * if-else order. The first match wins, and the order matters because one agent string often holds
 * several tokens. Most header names come from the private SollaRexClientKey class. Android agents
 * go to UsGetBrower_Android and UsGetOSName_Android for a finer answer.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Linq;

namespace Us.Standard.UsTools
{
    /// <summary>
    /// 浏览器 的 请求信息获取工具
    /// </summary>
    public class SollaRexClientTools
    {


        /// <summary>
        /// 获取 当前用户浏览器请求的：userAgent
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>

        public static string Us_GetUserAgent(HttpRequest request)
        {

            // Every User-Agent based method below starts here, so a change to how the header is
            // read affects all of them.
            string userAgent = request.Headers[SollaRexClientKey.User_Agent].Ext_IsDBNull();

            return userAgent;
        }



        /// <summary>
        /// The fields are public, static and not readonly, so an assignment to one changes every
        /// later lookup.
        /// </summary>
        private class SollaRexClientKey
        {
            /// <summary>
            /// User-Agent
            /// </summary>
            public static string User_Agent = "User-Agent";

            /// <summary>
            /// X-Original-Proto  http或https  
            /// </summary>
            public static string X_Original_Proto = "X-Original-Proto";

            /// <summary>
            /// X-Original-For IP和端口
            /// </summary>
            public static string X_Original_For = "X-Original-For";

            /// <summary>
            /// Referer  来源地址
            /// </summary>
            public static string Referer = "Referer";

            /// <summary>
            /// 判断是否为Ajax请求；通常AJax请求时会携带这个数据：XMLHttpRequest
            /// </summary>
            public static string X_Requested_With = "X-Requested-With";
        }

        /// <summary>
        /// 获取 客户端 IP 地址
        /// </summary>
        /// <param name="request"></param>
        /// <param name="sDefault">默认值，用于将::1替换为此上下文值</param>
        /// <returns></returns>

        public static string UsGetUserIP(HttpRequest request, string sDefault = "127.0.0.1")
        {
            // X-Forwarded-For is trusted only when the connection comes from a proxy on this
            // machine, and only its last address, the one that proxy saw, is taken: a client can
            // write any addresses before it.
            System.Net.IPAddress remote = request.HttpContext.Connection.RemoteIpAddress;
            string ip = remote != null && System.Net.IPAddress.IsLoopback(remote) ? request.Headers["X-Forwarded-For"].ToString().Split(',').Last().Trim() : "";

            if (string.IsNullOrEmpty(ip))
            {
                // Otherwise the connection's remote address is used, and sDefault when it has none.
                ip = remote?.ToString() ?? sDefault;
            }

            //IPv6 环回地址替换为默认值
            if (ip == "::1")
            {
                // Only the exact text "::1" is replaced; every other address is returned
                // unchanged.
                ip = sDefault;
            }

            return ip;

        }

        /// <summary>
        /// 获取  浏览器 net  名称
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static string UsGetBrower(HttpRequest request)
        {
            // The result stays Core_Unknown when no token below matches.
            string sRes = Us.Core.FrameWork.Resources.KRF_Tools.Core_Unknown;

            string userAgent = Us_GetUserAgent(request);

            // 检测是否为 Android 设备
            if (userAgent.Contains("Android"))
            {
                // Android is tested first, so any Android agent is named by UsGetBrower_Android
                // even if it also holds Chrome or Firefox.
                sRes = UsGetBrower_Android(userAgent);
            }
            else if (userAgent.Contains("Trident"))
            {
                // Trident and MSIE both map to IE, with Firefox checked between them.
                sRes = "IE";
            }
            else if (userAgent.Contains("Firefox"))
            {
                sRes = "Firefox";
            }
            else if (userAgent.Contains("MSIE"))
            {
                sRes = "IE";
            }
            else if (userAgent.Contains("Opera") || userAgent.Contains("OPR"))
            {
                // Opera and Edge are checked before Chrome because their agents also carry the
                // Chrome token; an agent holding both Edg/ and Chrome returns Edge.
                sRes = "Opera";

            }
            else if (userAgent.Contains("Edge") || userAgent.Contains("Edg/"))//Edg是IOS设备的Edge
            {
                sRes = "Edge";

            }
            else if (userAgent.Contains("360SE") || userAgent.Contains("360EE"))
            {
                sRes = "360";

            }
            else if (userAgent.Contains("Chrome"))
            {
                // Chrome comes before Safari because Chrome agents also carry the Safari token, so
                // only agents with Safari and none of the earlier tokens return Safari.
                sRes = "Chrome";

            }
            else if (userAgent.Contains("Safari"))
            {
                sRes = "Safari";

            }


            return sRes;

        }


        /// <summary>
        /// 从 Android 设备的 User-Agent 中解析浏览器类型
        /// </summary>
        /// <param name="userAgent">HTTP User-Agent 请求头</param>
        /// <returns>浏览器类型：微信、QQBrowser、钉钉、企业微信、WeLink 或 Android</returns>
        public static string UsGetBrower_Android(string userAgent)
        { 
            // This is the default when no app token matches; WeChat wins when several are present.
            string sRes = "Android";

            if (userAgent.Contains("WeChat"))
            {
                sRes = "微信";
            }
            else if (userAgent.Contains("MQQBrowser"))
            {
                sRes = "QQBrowser";
            }
            else if (userAgent.Contains("DingTalk"))
            {
                sRes = "钉钉";
            }
            else if (userAgent.ToLower().Contains("wxwork"))//企业微信
            {
                // wxwork and welink are compared after lowering the agent, so any casing matches;
                // the earlier three tokens need exact case.
                sRes = "企业微信";
            }
            else if (userAgent.ToLower().Contains("welink"))
            {
                sRes = "WeLink";
            }

            return sRes;
             
        }


            /// <summary>
            /// 获取请求来源设备的操作系统名称
            /// </summary>
            /// <param name="request">当前HTTP请求上下文对象</param>
            /// <returns>
            /// 操作系统名称，未识别时返回未知
            /// 通过检测User-Agent中的系统特征关键词来判断
            /// </returns>
            public static string UsGetOSName(HttpRequest request)
        {
            string userAgent = Us_GetUserAgent(request);

            string sRes = Us.Core.FrameWork.Resources.KRF_Tools.Core_Unknown;

            // Android comes before Linux because Android agents also contain Linux.
            if (userAgent.Contains("Android"))
            {
                sRes = UsGetOSName_Android(userAgent);
            }
            // iPhone/iPad/Mac判断
            else if (userAgent.Contains("iPhone"))
            {
                // iPhone, iPod and iPad are tested before the Mac check because those agents also
                // contain Mac.
                sRes = "iPhone";
            }
            else if (userAgent.Contains("iPod"))
            {
                sRes = "iPod";
            }
            else if (userAgent.Contains("iPad"))
            {
                sRes = "iPad";
            }
            else if (userAgent.Contains("Unix"))
            {
                sRes = "UNIX";
            }
            else if (userAgent.Contains("Linux"))
            {
                sRes = "Linux";
            }
            else if (userAgent.Contains("SunOS"))
            {
                sRes = "SunOS";
            }
            // Windows系统判断
            else if (userAgent.Contains("NT 6.0"))
            {
                // Windows versions are keyed on the NT number; for example, an agent with "Windows
                // NT 6.1" returns "Windows 7/2008 R2".
                sRes = "Windows Server 2008";
            }
            else if (userAgent.Contains("NT 6.1"))
            {
                sRes = "Windows 7/2008 R2";
            }
            else if (userAgent.Contains("NT 6.2"))
            {
                sRes = "Windows 8";
            }
            else if (userAgent.Contains("NT 6.3"))
            {
                sRes = "Windows 8.1";
            }
            else if (userAgent.Contains("NT 10.0"))
            {
                sRes = "Windows 10";
            }
            else if (userAgent.Contains("NT 10.1"))
            {
                sRes = "Windows 10 Update 1";
            }
            else if (userAgent.Contains("NT 10.2"))
            {
                sRes = "Windows 10 redstone";
            }
            else if (userAgent.Contains("NT 11.0"))
            {
                sRes = "Windows 11";
            }
            else if (userAgent.Contains("NT 12.0"))
            {
                sRes = "Windows 12";
            }
            else if (userAgent.Contains("NT 5.2"))
            {
                sRes = "Windows Server 2003";
            }
            else if (userAgent.Contains("NT 5.1"))
            {
                sRes = "Windows XP";
            }
            else if (userAgent.Contains("NT 5"))
            {
                // NT 5.2 and NT 5.1 are tested before this broader NT 5, which would otherwise
                // match them too.
                sRes = "Windows 2000";
            }
            else if (userAgent.Contains("NT 4"))
            {
                sRes = "Windows NT4";
            }
            // Mac系统判断（无显式系统名时的处理）
            else if (userAgent.Contains("Mac"))
            {
                // Mac comes before the Me, 98 and 95 checks, which its version numbers can match.
                sRes = "Mac";
            }
            else if (userAgent.Contains("Me"))
            {
                sRes = "Windows Me";
            }
            else if (userAgent.Contains("98"))
            {
                sRes = "Windows 98";
            }
            else if (userAgent.Contains("95"))
            {
                sRes = "Windows 95";
            }


            return sRes;
        }

        /// <summary>
        /// 从 User-Agent 中提取 Android 版本号
        /// </summary>
        /// <param name="userAgent">HTTP User-Agent 请求头字符串</param>
        /// <returns>Android 版本号（如 "12.0"），若未找到则返回默认值"Android"</returns>
        public static string UsGetOSName_Android(string userAgent)
        {
            // 匹配 Android 版本的常见格式："Android X.X" 或 "Android X"
            string sRes = "Android";

            // 查找 "Android" 的位置，截取其后的版本号
            int index = userAgent.IndexOf("Android");
            if (index != -1 && index + 8 <= userAgent.Length)
            {
                // 从 "Android" 后开始截取版本号（可能有空格或分号分隔）
                int start = index + 8; // "Android" 长度为 7，后跟空格或分号
                // In "(Linux; Android 12; Pixel)", start lands just after "Android ", the next ';'
                // ends the version, and the result is "Android 12".
                int end = userAgent.IndexOfAny(new char[] { ' ', ';' }, start);
                // With no space or semicolon after the version, the version runs to the end of the
                // string.
                if (end == -1) end = userAgent.Length; // 未找到分隔符，截取到末尾
                string version = userAgent.Substring(start, end - start);
                sRes = $"Android {version}";
            }

            return sRes;
        }



        /// <summary>
        /// 判断请求是否来自移动设备
        /// </summary>
        /// <param name="request">当前HTTP请求上下文对象</param>
        /// <returns>
        /// true-移动设备,false-非移动设备
        /// 通过检测User-Agent中是否包含移动设备特征关键词来判断
        /// </returns>
        public static bool Us_IsMobile(HttpRequest request, string sDefault = "Mobile,iPhone,iPad,Android")
        {
            // Returns true on the first keyword found in the agent and false when none match.
            string userAgent = Us_GetUserAgent(request);

            // Keywords come from sDefault split on commas, so callers can pass their own list,
            // e.g. "Mobile,Tablet".
            string[] aMobile = sDefault.Ext_Split(",");

            foreach (string one in aMobile)
            {
                if (userAgent.Contains(one))
                {
                    return true;
                }
            }

            return false;

        }
        /// <summary>
        /// 判断请求是否来自微信内置WEB浏览器， 微信 的 JSSDK 中 使用的一些配置参数
        /// </summary>
        /// <param name="request">当前HTTP请求上下文对象</param>
        /// <returns>
        /// true-微信内置WEB浏览器,false-非微信内置WEB浏览器
        /// 通过检测User-Agent中是否包含特征关键词来判断
        /// </returns>
        public static bool Us_IsWeixinWeb(HttpRequest request, string sDefault = "micromessenger")
        {
            /*
            message的：
            MicroMessenger
            微信 的 JSSDK 中 使用的一些配置参数   
            SDK就是Software Development Kit缩写   软件开发工具包
            */
            string userAgent = Us_GetUserAgent(request);

            // Case-insensitive substring test, since agents carry "MicroMessenger".
            if (userAgent.IndexOf(sDefault, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            return false;

        }


        /// <summary>
        /// 判断 是否为Ajax 异步请求
        /// </summary>
        /// <param name="request"></param>
        /// <param name="sDefault"></param>
        /// <returns></returns>
        public static bool Us_IsAjaxRequest(HttpRequest request, string sDefault = "XMLHttpRequest")
        {
            string requestedWith = request.Headers[SollaRexClientKey.X_Requested_With].Ext_IsDBNull();

          
            // Only an exact, case-sensitive match with sDefault counts.
            if (requestedWith == sDefault)
            {
                return true;
            }

            return false;
        }



        //请求来源IP和端口
        public static string UsGetRequestSrcIPPort(HttpRequest request, bool isHttpAdd = false)
        {

            string sRes = "";

            //列：http://127.0.0.1:22555/

            string sType = request.Headers[SollaRexClientKey.X_Original_Proto].Ext_IsDBNull();
            string sIps = request.Headers[SollaRexClientKey.X_Original_For].Ext_IsDBNull();

            // X-Original-Proto and X-Original-For must both be non-empty; otherwise the result is
            // "".
            if (!string.IsNullOrEmpty(sType) && !string.IsNullOrEmpty(sIps))
            {
                sRes = sIps;

                if (isHttpAdd)
                {
                    sRes = sType + "://" + sIps;
                }


            }

            return sRes;

        }

        //请求来源 URL  从这个请求处来
        public static string UsGetRequestSrc(HttpRequest request)
        {
            // The Referer header value, i.e. the page the request came from.
            string sRes = request.Headers[SollaRexClientKey.Referer].Ext_IsDBNull();
            return sRes;


        }

        //请求来源  如果 没有从 请求处来 ，将从 IP和端口
        public static string UsGetRequestSrcNoNull(HttpRequest request, bool isHttpAdd = false)
        {
            string sRes = UsGetRequestSrc(request);

            // Falls back to the X-Original headers only when Referer is null or empty, so the
            // result is "" when all three are absent.
            if(string.IsNullOrEmpty(sRes))
            {
                sRes= UsGetRequestSrcIPPort(request, isHttpAdd);
            }

            return sRes;


        }


    }
}
