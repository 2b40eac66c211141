/*
 * Samples per-interface byte counters from Linux /sys and /proc on a background task and turns
 * successive samples into Mbit/s speeds. StartMonitoring launches MonitorAllNetworks. Each
 * interval, that loop lists interfaces, reads their cumulative receive and transmit counters, and
 * diffs them against the previous sample. It then publishes a new SystemStats through UpdateStats
 * under _lock, and CurrentStats reads it under the same lock. StopMonitoring, which Dispose also
 * calls, cancels the token, waits for the task and clears it so monitoring can be started again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Us.Core.FrameWork.Resources;

namespace Us.Standard.UsTools.Core
{
    public class SollaRexSystemNetworkTools : IDisposable
    {
        /// <summary>
        /// The value is in milliseconds. It sets the delay between samples and is also the elapsed
        /// time used in the speed formula.
        /// </summary>
        public int SamplingInterval { get; set; } = 1000; // 采样间隔1秒
        /// <summary>
        /// Guards the replacement of _systemStats and its reads, so a reader gets either the old
        /// snapshot or the new one.
        /// </summary>
        private readonly object _lock = new object();
        private CancellationTokenSource _cts;
        private Task _monitoringTask;
        /// <summary>
        /// InterfaceStats stays null until the first speeds are published, which happens after the
        /// second sample.
        /// </summary>
        private SystemStats _systemStats = new SystemStats();

        public struct InterfaceStats
        {
            public string InterfaceName { get; set; }
            public double DownloadSpeedMbps { get; set; }
            public double UploadSpeedMbps { get; set; }
            public long TotalBytesReceived { get; set; }
            public long TotalBytesSent { get; set; }
            public bool IsActive { get; set; }
        }

        public struct SystemStats
        {
            public double TotalDownloadSpeedMbps { get; set; }
            public double TotalUploadSpeedMbps { get; set; }
            public Dictionary<string, InterfaceStats> InterfaceStats { get; set; }
        }

        /// <summary>
        /// The struct is copied out, but its dictionary is shared. Each publish uses a fresh
        /// dictionary that the loop only reads afterwards.
        /// </summary>
        public SystemStats CurrentStats
        {
            get
            {
                lock (_lock)
                {
                    return _systemStats;
                }
            }
        }

        public void StartMonitoring()
        {
            // Calling this again while a task exists does nothing.
            if (_monitoringTask != null)
                return;

            _cts = new CancellationTokenSource();
            _monitoringTask = Task.Run(() => MonitorAllNetworks(_cts.Token));
        }

        public void StopMonitoring()
        {
            try
            {
                _cts?.Cancel();
                // A cancelled delay makes the task end with an exception, which Wait rethrows and
                // the catch swallows.
                _monitoringTask?.Wait();
            }
            catch (Exception)
            {
                // 忽略停止时的异常
            }
            finally
            {
                _cts?.Dispose();
                // Clearing the task reference allows StartMonitoring to create a new token source
                // and task.
                _monitoringTask = null;
            }
        }

        private async Task MonitorAllNetworks(CancellationToken ct)
        {
            var prevStats = new Dictionary<string, InterfaceStats>();
            // The first sample only sets the baseline, and no speeds are published for it.
            bool firstRun = true;

            while (!ct.IsCancellationRequested)
            {
                try
                {
                    var allInterfaces = GetAllNetworkInterfaces();
                    var currentStats = new Dictionary<string, InterfaceStats>();

                    // 读取所有网络接口数据
                    foreach (var iface in allInterfaces)
                    {
                        var stats = ReadNetworkStats(iface);
                        stats.InterfaceName = iface;
                        stats.IsActive = true;
                        currentStats[iface] = stats;
                    }

                    // 计算速度
                    if (!firstRun)
                    {
                        // Elapsed time is taken from SamplingInterval, not measured.
                        double timeElapsed = SamplingInterval / 1000.0;
                        double totalDownload = 0;
                        double totalUpload = 0;

                        foreach (var kvp in currentStats)
                        {
                            string iface = kvp.Key;
                            var current = kvp.Value;

                            // An interface without a previous sample reports 0. Interfaces that
                            // disappeared are simply absent from the new dictionary.
                            if (prevStats.TryGetValue(iface, out var prev))
                            {
                                // 计算接口速度
                                long bytesReceivedDiff = current.TotalBytesReceived - prev.TotalBytesReceived;
                                long bytesSentDiff = current.TotalBytesSent - prev.TotalBytesSent;

                                // Bytes times 8 gives bits, and dividing by seconds times one
                                // million gives Mbit/s; 125000000 bytes over 1000 ms gives 1000.
                                double downloadSpeed = (bytesReceivedDiff * 8.0) / (timeElapsed * 1000000);
                                double uploadSpeed = (bytesSentDiff * 8.0) / (timeElapsed * 1000000);

                                current.DownloadSpeedMbps = downloadSpeed;
                                current.UploadSpeedMbps = uploadSpeed;

                                // 累加总速度
                                totalDownload += downloadSpeed;
                                totalUpload += uploadSpeed;
                            }
                            else
                            {
                                // 新接口，没有先前数据
                                current.DownloadSpeedMbps = 0;
                                current.UploadSpeedMbps = 0;
                            }

                            // InterfaceStats is a struct, so the modified copy must be written
                            // back into the dictionary.
                            currentStats[iface] = current;
                        }

                        // 更新系统总速度
                        UpdateStats(new SystemStats
                        {
                            TotalDownloadSpeedMbps = totalDownload,
                            TotalUploadSpeedMbps = totalUpload,
                            InterfaceStats = currentStats
                        });
                    }

                    // The current sample becomes the baseline, including on the first run.
                    prevStats = currentStats;
                    firstRun = false;

                    // The delay ends at once on cancellation; that exception reaches the catch
                    // below, whose cancellable delay then throws and ends the task.
                    await Task.Delay(SamplingInterval, ct);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(string.Format(KRF_Tools.Core_NetworkMonitoringError, ex.Message));
                    // After any other error, the loop waits 5 seconds and then samples again.
                    await Task.Delay(5000, ct); // 出错时延长重试间隔
                }
            }
        }

        private List<string> GetAllNetworkInterfaces()
        {
            var interfaces = new List<string>();

            try
            {
                // 方法1: 从/sys/class/net读取（推荐）
                string netPath = "/sys/class/net";
                // Each directory under /sys/class/net names an interface; the loopback interface
                // "lo" is left out.
                if (Directory.Exists(netPath))
                {
                    interfaces = Directory.GetDirectories(netPath)
                        .Select(d => Path.GetFileName(d))
                        .Where(i => i != "lo") // 排除回环接口
                        .ToList();
                }

                // 方法2: 从/proc/net/dev读取（备用）
                if (interfaces.Count == 0 && File.Exists("/proc/net/dev"))
                {
                    // A line counts as an interface only if it splits into exactly two non-empty
                    // parts around ':'.
                    var lines = File.ReadAllLines("/proc/net/dev");
                    foreach (var line in lines)
                    {
                        var parts = line.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length == 2 && parts[0].Trim() != "lo")
                        {
                            interfaces.Add(parts[0].Trim());
                        }
                    }
                }
                // Duplicate names are dropped.
                return interfaces.Distinct().ToList();
            }
            catch (Exception ex)
            {
                // A failure gives an empty list, so that cycle computes and publishes speeds over
                // no interfaces.
                System.Diagnostics.Debug.WriteLine(string.Format(KRF_Tools.Core_NetworkInterfaceListFailed, ex.ToString()));
                return new List<string>();
            }
        }

        private InterfaceStats ReadNetworkStats(string interfaceName)
        {
            try
            {
                long bytesReceived = 0;
                long bytesSent = 0;

                // 方法1: 通过/sys/class/net读取（推荐）

                string statsPath = $"/sys/class/net/{interfaceName}/statistics/";
                // rx_bytes and tx_bytes hold cumulative counters, which is why the caller diffs
                // successive readings.
                if (Directory.Exists(statsPath))
                {
                    try
                    {
                        bytesReceived = long.Parse(File.ReadAllText($"{statsPath}rx_bytes").Trim());
                        bytesSent = long.Parse(File.ReadAllText($"{statsPath}tx_bytes").Trim());
                    }
                    catch
                    {
                        // 忽略读取错误
                    }
                }

                // 方法2: 通过/proc/net/dev读取（备用）
                if (bytesReceived == 0 && bytesSent == 0 && File.Exists("/proc/net/dev"))
                {
                    // The fallback also runs when both counters genuinely read 0.
                    var lines = File.ReadAllLines("/proc/net/dev");
                    foreach (var line in lines)
                    {
                        if (line.Trim().StartsWith(interfaceName))
                        {
                            // After splitting on spaces and the colon, which a large byte count
                            // follows with no space, index 1 is the received bytes and index 9 is
                            // the transmitted bytes, which follow the eight receive columns.
                            var parts = line.Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
                            if (parts.Length >= 10)
                            {
                                bytesReceived = long.Parse(parts[1]);
                                bytesSent = long.Parse(parts[9]);
                            }
                            break;
                        }
                    }
                }

                return new InterfaceStats
                {
                    TotalBytesReceived = bytesReceived,
                    TotalBytesSent = bytesSent
                };
            }
            catch
            {
                // Any failure yields zero counters.
                return new InterfaceStats
                {
                    TotalBytesReceived = 0,
                    TotalBytesSent = 0
                };
            }
        }

        private void UpdateStats(SystemStats stats)
        {
            lock (_lock)
            {
                _systemStats = stats;
            }
        }

        /// <summary>
        /// Dispose stops monitoring, which cancels and waits for the background task.
        /// </summary>
        public void Dispose()
        {
            StopMonitoring();
            GC.SuppressFinalize(this);
        }
    }
}
