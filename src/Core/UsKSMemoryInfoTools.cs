/*
 * Reports physical memory as total megabytes, used megabytes and a usage percentage. GetMemoryInfo
 * picks a source from the runtime OS. Windows asks kernel32 through GlobalMemoryStatusEx. Linux
 * and every other platform parse /proc/meminfo. The Linux path reads that file once, splits it
 * into lines, and pulls kilobyte figures by prefix through GetValueFromLine, which yields 0 for an
 * entry that is missing or fails to parse.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Linq;

namespace Us.Standard.UsTools.Core
{
    public class UsKSMemoryInfoTools
    {
        /// <summary>
        /// SetLastError lets a failed call's error code be read afterwards through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer);

        /// <summary>
        /// The sequential layout and field order must match the native structure, because the OS
        /// writes into it by position.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        /// <summary>
        /// 获取内存使用信息（跨平台）
        /// </summary>
        public static (long TotalMemory, long UsedMemory, double MemoryUsage) GetMemoryInfo()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return GetLinuxMemoryInfo();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return GetWindowsMemoryInfo();
            }
            else
            {
                // 尝试使用通用方法
                return GetLinuxMemoryInfo(); // 大多数Unix-like系统支持/proc/meminfo
            }
        }

        private static (long TotalMemory, long UsedMemory, double MemoryUsage) GetWindowsMemoryInfo()
        {
            // dwLength has to hold the structure size before the call, or the call does not fill
            // the structure.
            var memoryStatus = new MEMORYSTATUSEX
            {
                dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX))
            };

            if (GlobalMemoryStatusEx(ref memoryStatus))
            {
                // Bytes are divided by 1048576 using integer division, so the result is truncated;
                // 8589934592 bytes gives 8192.
                long totalMemory = (long)(memoryStatus.ullTotalPhys / (1024 * 1024)); // MB
                long usedMemory = (long)((memoryStatus.ullTotalPhys - memoryStatus.ullAvailPhys) / (1024 * 1024)); // MB
                // The OS reports this load as a whole percentage, so unlike the Linux path the
                // Windows usage never has a fraction.
                double memoryUsage = memoryStatus.dwMemoryLoad;

                return (totalMemory, usedMemory, memoryUsage);
            }
            else
            {
                // The error code comes from the failed native call, which is possible because of
                // SetLastError on the import.
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        private static (long TotalMemory, long UsedMemory, double MemoryUsage) GetLinuxMemoryInfo()
        {
            string memInfo = File.ReadAllText("/proc/meminfo");
            var lines = memInfo.Split('\n');

            long totalKb = GetValueFromLine(lines, "MemTotal:");
            long availableKb = GetValueFromLine(lines, "MemAvailable:");

            // 如果MemAvailable不存在，尝试使用MemFree + Buffers + Cached
            if (availableKb == 0)
            {
                // This fallback runs when MemAvailable is absent or parsed as 0, and estimates
                // available memory as free plus buffers plus cache.
                long free = GetValueFromLine(lines, "MemFree:");
                long buffers = GetValueFromLine(lines, "Buffers:");
                long cached = GetValueFromLine(lines, "Cached:");
                availableKb = free + buffers + cached;
            }

            long totalMemory = totalKb / 1024; // MB
            long usedMemory = (totalKb - availableKb) / 1024; // MB
            // With MemTotal 16000000 kB and 4000000 kB available, usage is 12000000 / 16000000 *
            // 100 = 75, and the total is 15625 MB.
            double memoryUsage = ((double)(totalKb - availableKb) / totalKb) * 100;

            return (totalMemory, usedMemory, memoryUsage);
        }

        private static long GetValueFromLine(string[] lines, string prefix)
        {
            // The prefix includes the colon and must start the line, so "Cached:" does not match
            // the "SwapCached:" line.
            string line = lines.FirstOrDefault(l => l.StartsWith(prefix));
            if (line == null) return 0;

            // This takes the text after the prefix, trims it and keeps the first space-separated
            // token, so "MemTotal:   16384000 kB" yields "16384000".
            string valueStr = line.Substring(prefix.Length).Trim()
                .Split(' ')[0];

            return long.TryParse(valueStr, out long value) ? value : 0;
        }
    }
}
