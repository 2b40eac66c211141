/*
 * Name keys that label the service rows in SollaRexGetAllServiceInfo and select the parsing rule in
 * SollaRexCheck_VersionInfo.
 */
namespace Us.Standard.UsTools.Core
{
    public class SollaRexSystemKeyLine
    {
        public static string mysql = "mysql";
        public static string nginx = "nginx";
        public static string rabbitmq = "rabbitmq";
        public static string mosquitto = "mosquitto";

    }
}
