/*
 * Samples whole-machine CPU usage in the background and keeps the latest percentage for any caller
 * to read. StartMonitoring starts a task that picks a reader by OS: /proc/stat on Linux and other
 * platforms, GetSystemTimes on Windows. The loop reads cumulative counters once a second and works
 * out usage from the change between two readings. It stores the result under a lock that
 * CurrentCpuUsage also takes, and StopMonitoring ends the loop by cancelling its token. The value
 * stays 0 until the second sample, about one second after start.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Us.Standard.UsTools.Core
{
    public class UsKSCpuTools
    {
        /// <summary>
        /// Last computed percentage, from 0 to 100; written only by UpdateUsage.
        /// </summary>
        private static float _currentCpuUsage = 0;
        /// <summary>
        /// Guards _currentCpuUsage between the sampling task and reading threads.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Token source of the loop currently running; replaced on each StartMonitoring call.
        /// </summary>
        private static CancellationTokenSource _cts;

       
        /// <summary>
        /// 获取当前CPU使用率
        /// </summary>
        public static float CurrentCpuUsage
        {
            get
            {
                lock (_lock)
                {
                    return _currentCpuUsage;
                }
            }
        }
        /// <summary>
        /// 启动CPU监控
        /// </summary>
        public static void  StartMonitoring()
        {
            // Calling this again cancels the earlier token first, so only one loop keeps running.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            CancellationToken token = _cts.Token;
            // The task is not awaited. If cancellation lands during a delay, the catch block takes
            // it, and that block's own delay with the same token throws again, which ends the
            // loop.
            Task.Run(() => MonitorCpu(token));
        }
        /// <summary>
        /// 停止CPU监控
        /// </summary>
        public static void StopMonitoring()
        {
            _cts?.Cancel();
        }

        private static async Task MonitorCpu(CancellationToken ct)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                await LinuxCpuMonitor(ct);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                await WindowsCpuMonitor(ct);
            }
            else
            {
                // Platforms without /proc/stat make each read throw, so this loop only retries
                // every five seconds and the value stays 0.
                await LinuxCpuMonitor(ct); // 其他平台尝试通用方法
            }
        }

        #region Linux实现
        private struct LinuxCpuStats
        {
            public ulong User;
            public ulong Nice;
            public ulong System;
            public ulong Idle;
            public ulong Iowait;
            public ulong Irq;
            public ulong SoftIrq;
            public ulong Steal;
            public ulong Guest;
            public ulong GuestNice;

            /// <summary>
            /// Guest and GuestNice are left out because Linux already counts guest time inside User
            /// and Nice; adding them would count it twice.
            /// </summary>
            public ulong Total => User + Nice + System + Idle + Iowait + Irq + SoftIrq + Steal;
            public ulong TotalIdle => Idle + Iowait;
        }

        private static async Task LinuxCpuMonitor(CancellationToken ct)
        {
            LinuxCpuStats prevStats = default;
            // The first reading only sets the baseline, because the counters are cumulative since
            // boot and one reading alone gives no rate.
            bool firstRun = true;

            while (!ct.IsCancellationRequested)
            {
                try
                {
                    var currentStats = ReadLinuxCpuStats();

                    if (!firstRun)
                    {
                        var totalDiff = currentStats.Total - prevStats.Total;
                        // Idle and Iowait both count as idle time. Example: total grows by 400 and
                        // idle plus iowait by 300, giving 100*(400-300)/400 = 25%.
                        var idleDiff = currentStats.TotalIdle - prevStats.TotalIdle;

                        // Counters that have not moved between samples would divide by zero, so
                        // that interval is skipped and the old value kept.
                        if (totalDiff != 0)
                        {
                            float usage = 100.0f * (totalDiff - idleDiff) / totalDiff;
                            UpdateUsage(usage);
                        }
                    }

                    prevStats = currentStats;
                    firstRun = false;
                    await Task.Delay(1000, ct); // 每秒采样一次
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Linux CPU监控错误: {ex.Message}");
                    await Task.Delay(5000, ct); // 出错后等待5秒重试
                }
            }
        }

        private static LinuxCpuStats ReadLinuxCpuStats()
        {
            var lines = File.ReadAllLines("/proc/stat");
            // Parts[0] is the "cpu" label, so values start at index 1. A line with fewer than
            // eleven tokens throws here and falls into the retry path.
            var cpuLine = lines[0]; // 第一行是总体CPU信息

            var parts = cpuLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            return new LinuxCpuStats
            {
                User = ulong.Parse(parts[1]),
                Nice = ulong.Parse(parts[2]),
                System = ulong.Parse(parts[3]),
                Idle = ulong.Parse(parts[4]),
                Iowait = ulong.Parse(parts[5]),
                Irq = ulong.Parse(parts[6]),
                SoftIrq = ulong.Parse(parts[7]),
                Steal = ulong.Parse(parts[8]),
                Guest = ulong.Parse(parts[9]),
                GuestNice = ulong.Parse(parts[10])
            };
        }
        #endregion

        #region Windows实现
        /// <summary>
        /// The three out values are cumulative times in 100-nanosecond units, summed over all
        /// processors.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern bool GetSystemTimes(out ulong idleTime, out ulong kernelTime, out ulong userTime);
        private struct WindowsCpuStats
        {
            public ulong Idle;
            public ulong Kernel;
            public ulong User;

            /// <summary>
            /// Windows kernel time already includes idle time, so Idle is not added again. Example:
            /// kernel grows by 600 (500 of it idle) and user by 400, so total is 1000, busy is
            /// 1000-500 and usage is 50%.
            /// </summary>
            public ulong Total => Kernel + User;
        }

        private static async Task WindowsCpuMonitor(CancellationToken ct)
        {
            WindowsCpuStats prevStats = default;
            bool firstRun = true;

            while (!ct.IsCancellationRequested)
            {
                try
                {
                    var currentStats = ReadWindowsCpuStats();

                    if (!firstRun)
                    {
                        var totalDiff = currentStats.Total - prevStats.Total;
                        var idleDiff = currentStats.Idle - prevStats.Idle;

                        if (totalDiff != 0)
                        {
                            float usage = 100.0f * (totalDiff - idleDiff) / totalDiff;
                            UpdateUsage(usage);
                        }
                    }

                    prevStats = currentStats;
                    firstRun = false;
                    await Task.Delay(1000, ct);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Windows CPU监控错误: {ex.Message}");
                    await Task.Delay(5000, ct);
                }
            }
        }

        private static WindowsCpuStats ReadWindowsCpuStats()
        {
            GetSystemTimes(out ulong idleTime, out ulong kernelTime, out ulong userTime);
            return new WindowsCpuStats
            {
                Idle = idleTime,
                Kernel = kernelTime,
                User = userTime
            };
        }

       
        #endregion

        /// <summary>
        /// Takes the same lock as CurrentCpuUsage, so a reader sees a value from one whole sample.
        /// </summary>
        private static void UpdateUsage(float usage)
        {
            lock (_lock)
            {
                _currentCpuUsage = usage;
            }
        }

    }

}
