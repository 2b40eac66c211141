/*
 * Builds an operating system and service version report. SollaRexGetSystemInfo starts from
 * Environment.OSVersion; on Unix it replaces the name, version and architecture with the cleaned
 * output of the SollaRexSystemCMDLine commands. SollaRexGetAllServiceInfo lists system rows and a database
 * name, then adds service rows whose version field first holds a shell command.
 * SollaRexCheckAllServiceInfo runs each of those commands and overwrites the field with the parsed
 * output or "-". SollaRexGetSystemInfo_Static keeps the first result in a static field.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Us.Core.FrameWork;
using Us.Core.FrameWork.Resources;

namespace Us.Standard.UsTools.Core
{
    public class SollaRexSystemInfoTools
    {
        /// <summary>
        /// Stays null until the first SollaRexGetSystemInfo_Static call fills it.
        /// </summary>
        static SollaRexSystemInfo _systeminfo = null;

        public static SollaRexSystemInfo SollaRexGetSystemInfo()
        {
            SollaRexSystemInfo _info = new SollaRexSystemInfo();

            _info.Platform = Environment.OSVersion.Platform;
            _info.Version = Environment.OSVersion.Version.ToString();
            _info.VersionString = Environment.OSVersion.VersionString;
            _info.System = _info.Platform.ToString();

            if (_info.Platform == PlatformID.Unix)
            {
                // os-release values come back quoted and followed by a newline, so each output
                // passes through ClearBadChar.
                _info.System = ClearBadChar(SollaRexExten.String_Linux_Bash(SollaRexSystemCMDLine.bash_system, 10));
                _info.Version = ClearBadChar(SollaRexExten.String_Linux_Bash(SollaRexSystemCMDLine.bash_version, 10));

                _info.arch = ClearBadChar(SollaRexExten.String_Linux_Bash(SollaRexSystemCMDLine.bash_arch, 10));
            }

            return _info;
        }

        public static string ClearBadChar(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                // Newlines are trimmed before quotes, so "\"Ubuntu\"\n" becomes "Ubuntu"; only
                // leading and trailing characters are removed.
                str = str.Trim("\n".ToCharArray());
                str = str.Trim("\"".ToCharArray());
            }

            return str;
        }



        public static List<SollaRexSystemRunItem> SollaRexGetAllServiceInfo(UsDBType dbtype, bool isStatus = false)
        {
            List<SollaRexSystemRunItem> all = new List<SollaRexSystemRunItem>();
            var _system = SollaRexGetSystemInfo();
            #region 系统信息

            all.Add(new SollaRexSystemRunItem { name = KRF_Tools.Core_OperatingSystem, version = _system.System });
            all.Add(new SollaRexSystemRunItem { name = KRF_Tools.Core_SystemVersion, version = _system.Version });
            all.Add(new SollaRexSystemRunItem { name = KRF_Tools.Core_SystemArchitecture, version = _system.arch });

            // A database type that is not listed falls back to "MySQL" in GetDBTypeName.
            string dbname = GetDBTypeName(dbtype);

            all.Add(new SollaRexSystemRunItem { name = KRF_Tools.Core_Database, version = dbname });

            #endregion

            List<SollaRexSystemRunItem> _core = new List<SollaRexSystemRunItem>();
            #region Linux系统

            // The version field holds the command to run for now; SollaRexCheckAllServiceInfo replaces
            // it with that command's result.
            _core.Add(new SollaRexSystemRunItem { name = SollaRexSystemKeyLine.nginx, version = SollaRexSystemCMDLine.linux_version_nginx });

            // A MySQL row is added only when the configured database is MySQL.
            if (dbtype == UsDBType.MySQL)
            {
                _core.Add(new SollaRexSystemRunItem { name = SollaRexSystemKeyLine.mysql, version = SollaRexSystemCMDLine.linux_version_mysql });
            }

            #endregion

            #region 其他超级服务

            _core.Add(new SollaRexSystemRunItem { name = SollaRexSystemKeyLine.rabbitmq, version = SollaRexSystemCMDLine.linux_version_rabbitmq });
            _core.Add(new SollaRexSystemRunItem { name = SollaRexSystemKeyLine.mosquitto, version = SollaRexSystemCMDLine.linux_version_mosquitto});

            #endregion

            //判断实际的情况
            SollaRexCheckAllServiceInfo(isStatus, ref _core);

            all.AddRange(_core);

            return all;
        }

        /// <summary>
        /// Items are changed in place. An exception ends the loop and is swallowed, so entries
        /// after the failing one keep their command text as the version.
        /// </summary>
        private static void SollaRexCheckAllServiceInfo(bool isStatus, ref List<SollaRexSystemRunItem> items)
        {
            string output = "";

            try
            {



                foreach (var item in items)
                {
                    if (item.name == SollaRexSystemKeyLine.nginx)
                    {

                        // The nginx command is run through a different helper, and its msg field
                        // is used as the output.
                        output = ClearBadChar(SollaRexExtenExt.String_Linux_Bash_Result(item.version, 10).msg);
                    }
                    else
                    {
                        output = ClearBadChar(SollaRexExten.String_Linux_Bash(item.version, 10));

                    }

                    // Only non-empty output is parsed; empty or null output ends up as "-".
                    if (!string.IsNullOrEmpty(output))
                    {
                        output = SollaRexCheck_VersionInfo(item.name, output);
                    }

                    if (string.IsNullOrEmpty(output))
                    {
                        output = "-";
                    }

                    item.version = output;

                }

            }
            catch (Exception)
            {
            }
        }

        private static string SollaRexCheck_VersionInfo(string name, string sversion)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "";
            }

            if (name == SollaRexSystemKeyLine.nginx)
            {
                // "nginx version: nginx/1.24.0" splits into two parts on '/', giving "1.24.0".
                // Output with any other number of slashes is left unchanged.
                var parts = sversion.Split('/');
                if (parts.Length == 2)
                {
                    sversion = parts[1]; // 提取版本号
                }
            }

            if(name == SollaRexSystemKeyLine.mysql)
            {
                // The output is lowercased and then matched, so "mysql  Ver 8.0.36 for Linux"
                // yields "8.0.36". Output that does not match is returned unchanged.
                var pattern = @"ver\s+([\d.]+)"; // 严格匹配"ver"后的内容
                var match = Regex.Match(sversion.ToLower(), pattern);
                if (match.Success)
                {
                    sversion = match.Groups[1].Value;
                }
            }

            return sversion;
        }

        public static string GetDBTypeName(UsDBType dbtype)
        {
            // Any enum value that is not listed keeps this default.
            string _dbname = "MySQL";
            switch (dbtype)
            {
                case UsDBType.Access:
                    _dbname = "Access";
                    break;
                case UsDBType.MsSQLServer:
                    _dbname = "SQLServer";
                    break;
                case UsDBType.MySQL:
                    _dbname = "MySQL";
                    break;
                case UsDBType.Oracle:
                    _dbname = "Oracle";
                    break;
                case UsDBType.PostgreSQL:
                    _dbname = "PostgreSQL";
                    break;
                case UsDBType.SQLite:
                    _dbname = "SQLite";
                    break;
                case UsDBType.Kingbase:
                    _dbname = "人大金仓";
                    break;
                case UsDBType.HighGo:
                    _dbname = "瀚高";
                    break;
                case UsDBType.DM:
                    _dbname = "达梦";
                    break;
                case UsDBType.Odbc:
                    _dbname = "Odbc";
                    break;

                default:
                    break;
            }

            return _dbname;
        }


        public static SollaRexSystemInfo SollaRexGetSystemInfo_Static()
        {
            // Only the first call queries the system; every later call returns that same instance.
            if (_systeminfo != null) return _systeminfo;

            _systeminfo = SollaRexGetSystemInfo();

            return _systeminfo;
        }

    }
}
