/*
 * Checks the client helpers against requests that one factory builds on DefaultHttpContext,
 * covering user agent, caller IP, browser and OS names, the mobile, WeChat and ajax flags and the
 * request source. The assembly attribute stops xUnit from running test collections in parallel.
 */
using Microsoft.AspNetCore.Http;
using System.Net;
using Us.Standard.UsTools;
using Us.Standard.UsTools.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UsTools.Tests
{
    public class ClientToolsTests
    {
        /// <summary>
        /// Headers are set after User-Agent, so a passed User-Agent header would replace agent;
        /// remoteIp has to be a valid address or IPAddress.Parse throws.
        /// </summary>
        private static HttpRequest Request(string agent, string remoteIp = "10.0.0.5", params (string Name, string Value)[] headers)
        {
            var context = new DefaultHttpContext();
            context.Connection.RemoteIpAddress = IPAddress.Parse(remoteIp);
            context.Request.Headers["User-Agent"] = agent;
            foreach (var header in headers)
            {
                context.Request.Headers[header.Name] = header.Value;
            }
            return context.Request;
        }

        [Fact]
        public void Reads_caller_facts_from_the_request()
        {
            string agent = "Mozilla/5.0 (Linux; Android 13; Pixel 7) AppleWebKit/537.36 Chrome/120.0 Mobile Safari/537.36";
            var request = Request(agent, "10.0.0.5", ("X-Requested-With", "XMLHttpRequest"), ("X-Original-Proto", "https"), ("X-Original-For", "10.1.1.1:8080"));

            Assert.Equal(agent, request.UserAgent());
            Assert.Equal(agent, SollaRexClientTools.Us_GetUserAgent(request));
            Assert.Equal("10.0.0.5", SollaRexClientTools.UsGetUserIP(request));
            // The Chrome mobile agent is expected to name Android, not Chrome, as its browser.
            Assert.Equal("Android", SollaRexClientTools.UsGetBrower(request));
            Assert.Equal("Android 13", SollaRexClientTools.UsGetOSName(request));
            Assert.Equal("Mac", SollaRexClientTools.UsGetOSName(Request("Mozilla/5.0 (Macintosh; Intel Mac OS X 10_15_7) AppleWebKit/537.36 Chrome/98.0.4758.109 Safari/537.36")));
            Assert.True(SollaRexClientTools.Us_IsMobile(request));
            Assert.False(SollaRexClientTools.Us_IsWeixinWeb(request));
            Assert.True(SollaRexClientTools.Us_IsAjaxRequest(request));
            Assert.Equal("https://10.1.1.1:8080", SollaRexClientTools.UsGetRequestSrcIPPort(request, true));
            Assert.Equal("10.1.1.1:8080", SollaRexClientTools.UsGetRequestSrcNoNull(request));
        }

        [Fact]
        public void User_ip_takes_the_forwarding_header_only_from_a_local_proxy_and_maps_ipv6_loopback()
        {
            // From a remote address that isn't loopback, X-Forwarded-For is expected to be
            // ignored.
            Assert.Equal("10.0.0.5", SollaRexClientTools.UsGetUserIP(Request("", "10.0.0.5", ("X-Forwarded-For", "203.0.113.7"))));
            Assert.Equal("10.0.0.1", SollaRexClientTools.UsGetUserIP(Request("", "127.0.0.1", ("X-Forwarded-For", "203.0.113.7, 10.0.0.1"))));
            Assert.Equal("127.0.0.1", SollaRexClientTools.UsGetUserIP(Request("", "::1")));
            Assert.Equal("localhost", SollaRexClientTools.UsGetUserIP(Request("", "::1"), "localhost"));
        }

        [Fact]
        public void Request_source_prefers_the_referer_and_needs_both_original_headers()
        {
            var referred = Request("", "10.0.0.5", ("Referer", "https://example.org/page"), ("X-Original-Proto", "http"), ("X-Original-For", "10.1.1.1:80"));
            // A Referer is expected to win over the two original headers.
            Assert.Equal("https://example.org/page", SollaRexClientTools.UsGetRequestSrcNoNull(referred, true));

            var onlyFor = Request("", "10.0.0.5", ("X-Original-For", "10.1.1.1:80"));
            // X-Original-For alone, without X-Original-Proto, is expected to give "" from both
            // source helpers.
            Assert.Equal("", SollaRexClientTools.UsGetRequestSrcIPPort(onlyFor));
            Assert.Equal("", SollaRexClientTools.UsGetRequestSrcNoNull(onlyFor));
        }

        /// <summary>
        /// The Edge and Opera agents also carry Chrome and Safari tokens, so their Edg and OPR
        /// tokens must be tested first; IE is known by Trident alone, and curl gives 未知.
        /// </summary>
        [Theory]
        [InlineData("Mozilla/5.0 (Windows NT 10.0) AppleWebKit/537.36 Chrome/120.0 Safari/537.36 Edg/120.0", "Edge")]
        [InlineData("Mozilla/5.0 (Windows NT 10.0) AppleWebKit/537.36 Chrome/120.0 Safari/537.36 OPR/100", "Opera")]
        [InlineData("Mozilla/5.0 (Macintosh; Intel Mac OS X 14_0) AppleWebKit/605.1.15 Version/17.0 Safari/605.1.15", "Safari")]
        [InlineData("Mozilla/5.0 (Windows NT 6.1; Trident/7.0; rv:11.0) like Gecko", "IE")]
        [InlineData("curl/8.0", "未知")]
        public void Browser_name_follows_the_token_order(string agent, string browser)
        {
            Assert.Equal(browser, SollaRexClientTools.UsGetBrower(Request(agent)));
        }

        [Fact]
        public void Android_forms_name_the_app_and_version()
        {
            string agent = "Mozilla/5.0 (Linux; Android 12; SM-G) AppleWebKit/537.36 MQQBrowser/12.0 WeChat/8.0 MicroMessenger/8.0";
            // The agent carries both MQQBrowser and MicroMessenger; 微信 is expected, so the WeChat
            // token must win over the QQ browser one.
            Assert.Equal("微信", SollaRexClientTools.UsGetBrower_Android(agent));
            Assert.Equal("Android 12", SollaRexClientTools.UsGetOSName_Android(agent));
            Assert.True(SollaRexClientTools.Us_IsWeixinWeb(Request(agent)));
        }
    }
}
