/*
 * Holds the shell command strings that read the Linux distribution name, version id and machine
 * architecture, and the version output of MySQL, nginx, Mosquitto and RabbitMQ.
 */
namespace Us.Standard.UsTools.Core
{
    public class SollaRexSystemCMDLine
    {
        /// <summary>
        /// cut keeps the text after '=', which may still be quoted; ClearBadChar strips the quotes
        /// afterwards.
        /// </summary>
        public static string bash_system = "cat /etc/os-release | grep -w -i name | cut -d '=' -f 2";
        public static string bash_version = "cat /etc/os-release | grep -w -i version_id | cut -d '=' -f 2";

        public static string bash_arch = "uname -m";

        public static string linux_version_mysql = "mysql --version";
        public static string linux_version_mysqld = "mysqld --version";
        public static string linux_version_nginx = "nginx -v";
        /// <summary>
        /// 2&gt;&amp;1 merges standard error into the pipe so grep sees the help text; awk then
        /// keeps its third word.
        /// </summary>
        public static string linux_version_mosquitto = "mosquitto -h 2>&1 | grep \"mosquitto version\" | awk '{print $3}'";
        public static string linux_version_rabbitmq = "rabbitmqctl version";
    }
}
