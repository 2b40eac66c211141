/*
 * Chinese resource strings for the framework: an unknown marker, labels for system and database
 * info, and two network error templates whose {0} slot a format call fills.
 */
namespace Us.Core.FrameWork.Resources
{
    /// <summary>
    /// 框架的资源字符串
    /// </summary>
    public static class KRF_Tools
    {
        public static string Core_Unknown => "未知";
        public static string Core_OperatingSystem => "操作系统";
        public static string Core_SystemVersion => "系统版本";
        public static string Core_SystemArchitecture => "系统架构";
        public static string Core_Database => "数据库";
        public static string Core_NetworkMonitoringError => "网络监控错误: {0}";
        public static string Core_NetworkInterfaceListFailed => "获取网络接口列表失败: {0}";
    }
}
