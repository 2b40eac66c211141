/*
 * Tests machine info, the service list, the CPU, network and memory monitors, the thread-pool
 * helpers and the seconds-to-text formatter. The expectations assume a Unix host with uname, where
 * the listed services report a version. The monitor test spins one core for three seconds between
 * starting and reading the monitors, so the sampled CPU load is above 1%.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Us.Core.FrameWork;
using Us.Standard.UsTools.Core;
using Xunit;

namespace UsTools.Tests
{
    public class SystemTests
    {
        [Fact]
        public void System_info_is_read_from_the_machine()
        {
            var info = SollaRexSystemInfoTools.SollaRexGetSystemInfo();
            Assert.Equal(PlatformID.Unix, info.Platform);
            Assert.False(string.IsNullOrEmpty(info.System));
            // Platform text must be non-empty and hold no double quotes.
            Assert.DoesNotContain("\"", info.System);
            Assert.Equal(UnameMachine(), info.arch);
            // The static variant returns the same object on every call.
            Assert.Same(SollaRexSystemInfoTools.SollaRexGetSystemInfo_Static(), SollaRexSystemInfoTools.SollaRexGetSystemInfo_Static());
        }

        private static string UnameMachine()
        {
            var process = Process.Start(new ProcessStartInfo("uname", "-m") { RedirectStandardOutput = true });
            // Stdout is read to the end before WaitForExit; Trim drops uname's trailing newline.
            string machine = process.StandardOutput.ReadToEnd().Trim();
            process.WaitForExit();
            return machine;
        }

        [Fact]
        public void Service_list_names_the_database_and_adds_mysql_only_for_mysql()
        {
            var postgres = SollaRexSystemInfoTools.SollaRexGetAllServiceInfo(UsDBType.PostgreSQL);
            // Entries come in a fixed order, and index 3 carries the database type's display name
            // as its version; every entry needs a non-empty version.
            Assert.Equal(new[] { "操作系统", "系统版本", "系统架构", "数据库", "nginx", "rabbitmq", "mosquitto" }, postgres.Select(i => i.name));
            Assert.Equal("PostgreSQL", postgres[3].version);
            Assert.All(postgres, i => Assert.False(string.IsNullOrEmpty(i.version)));

            var mysql = SollaRexSystemInfoTools.SollaRexGetAllServiceInfo(UsDBType.MySQL);
            // A "mysql" entry is added only when the type is MySQL.
            Assert.Contains(mysql, i => i.name == "mysql");
            Assert.Equal("达梦", SollaRexSystemInfoTools.GetDBTypeName(UsDBType.DM));
        }

        [Fact]
        public void Monitors_read_cpu_network_and_memory_counters()
        {
            var network = new SollaRexSystemNetworkTools();
            UsKSCpuTools.StartMonitoring();
            network.StartMonitoring();
            var busyUntil = DateTime.UtcNow.AddSeconds(3);
            // Busy-waits on purpose so the background CPU sampler sees load before the value is
            // read.
            while (DateTime.UtcNow < busyUntil)
            {
            }
            float cpu = UsKSCpuTools.CurrentCpuUsage;
            var stats = network.CurrentStats;
            UsKSCpuTools.StopMonitoring();
            network.StopMonitoring();

            // Usage is expected as a percentage between 1 and 100.
            Assert.InRange(cpu, 1f, 100f);
            Assert.NotEmpty(stats.InterfaceStats);
            Assert.True(stats.TotalDownloadSpeedMbps >= 0);

            var memory = UsKSMemoryInfoTools.GetMemoryInfo();
            Assert.True(memory.TotalMemory > 0);
            // Used memory must be at least 1 and no more than the total; the usage percentage
            // stays between 0 and 100.
            Assert.InRange(memory.UsedMemory, 1, memory.TotalMemory);
            Assert.InRange(memory.MemoryUsage, 0.0, 100.0);
        }

        [Fact]
        public void Thread_pool_runs_the_work_with_its_state()
        {
            // Each work item signals once, so a count of 2 waits for both; Wait(5000) stops a lost
            // item from hanging the test.
            using (var done = new CountdownEvent(2))
            {
                string seen = null;
                int number = 0;
                Assert.True(SollaRexThreadPoolTools.QueueUserWorkItem(state => { seen = (string)state; done.Signal(); }, "work"));
                Assert.True(SollaRexThreadPoolTools.QueueUserWorkItem<int>(n => { number = n; done.Signal(); }, 42, false));
                Assert.True(done.Wait(5000));
                // Reading seen and number is done only after Wait succeeds, so both writes are
                // visible.
                Assert.Equal("work", seen);
                Assert.Equal(42, number);
            }
        }

        /// <summary>
        /// 90061 = 86400 + 3600 + 60 + 1, and the output is cut at the last unit the type names.
        /// Once a day is present, zero hours and minutes are still shown (86405). Without a day,
        /// leading zero units are dropped (125 → "2分5秒"). When the value is below every unit shown,
        /// only the smallest one appears, as 0 (125 with Day_Hour → "0时").
        /// </summary>
        [Theory]
        [InlineData(90061, KT_Parse_Time_Format_Type.Day, "1天")]
        [InlineData(90061, KT_Parse_Time_Format_Type.Day_Hour, "1天1时")]
        [InlineData(90061, KT_Parse_Time_Format_Type.Day_Hour_Minutes, "1天1时1分")]
        [InlineData(90061, KT_Parse_Time_Format_Type.Day_Hour_Minutes_Seconds, "1天1时1分1秒")]
        [InlineData(86405, KT_Parse_Time_Format_Type.Day_Hour_Minutes_Seconds, "1天0时0分5秒")]
        [InlineData(125, KT_Parse_Time_Format_Type.Day_Hour_Minutes_Seconds, "2分5秒")]
        [InlineData(125, KT_Parse_Time_Format_Type.Day, "0天")]
        [InlineData(125, KT_Parse_Time_Format_Type.Day_Hour, "0时")]
        [InlineData(0, KT_Parse_Time_Format_Type.Day_Hour_Minutes, "0分")]
        [InlineData(0, KT_Parse_Time_Format_Type.Day_Hour_Minutes_Seconds, "0秒")]
        public void Time_is_formatted_per_type(int seconds, KT_Parse_Time_Format_Type type, string expected)
        {
            Assert.Equal(expected, SollaRexCoreOtherTools.Parse_Time_From_Seconds(seconds, type));
        }

        [Fact]
        public void Time_with_milliseconds_shows_them()
        {
            // The TimeSpan overload adds milliseconds: 1 minute, 2 seconds and 345 ms, with zero
            // days and hours left out.
            var span = new TimeSpan(0, 0, 1, 2, 345);
            Assert.Equal("1分2秒345毫秒", SollaRexCoreOtherTools.Parse_Time_From_Seconds(span, KT_Parse_Time_Format_Type.Day_Hour_Minutes_Seconds_Milliseconds));
        }
    }
}
