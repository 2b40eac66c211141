/*
 * Data holders for the system report: one holds the operating system name, version, platform and
 * architecture, and one holds a named service entry with its version text and a status that starts
 * as other.
 */
using System;

namespace Us.Standard.UsTools.Core
{
    public class SollaRexSystemInfo
    {
        public string System { get; set; }
        public string Version { get; set; }
        public string VersionString { get; set; }

        public PlatformID Platform { get; set; }

        public string arch { get; set; }

        public SollaRexSystemInfo()
        {
            // The architecture stays x64 unless the Unix branch of SollaRexGetSystemInfo replaces it
            // with the uname -m output.
            arch = "x64";
        }
    }

    public class SollaRexSystemRunItem
    {
        public string name { get; set; }
        public string version { get; set; }

        public SollaRexSystemRunItem_Enum status { get; set; }

        public SollaRexSystemRunItem()
        {
            status = SollaRexSystemRunItem_Enum.other;
        }
    }
}
