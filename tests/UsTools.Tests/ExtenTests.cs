/*
 * Tests the JSON config helpers, the two result types and their JSON, the null/empty fallback, the
 * bash runners, the SQL and URL character filters, and Base64. Config paths are written with a
 * leading slash but are stored under AppContext.BaseDirectory, each made unique with a GUID. The
 * shell tests need bash on the host and check stdout, exit codes, stderr and timeouts.
 */
using System;
using System.IO;
using System.Threading;
using Us.Core.Entity;
using Us.Core.FrameWork;
using Us.Standard.UsTools;
using Us.Standard.UsTools.Core;
using Xunit;

namespace UsTools.Tests
{
    public class ExtenTests
    {
        [Fact]
        public void Config_is_saved_and_read_back_by_key_type_and_whole_text()
        {
            string path = "/tests-config/" + Guid.NewGuid().ToString("N") + ".json";
            var saved = new Us_Core_Upload_Set { uploadtype = "png.jpg", uploadsize = 7 };

            // A successful save returns 1; the file lands at the base directory plus the path with
            // its leading slash removed.
            Assert.Equal(1, SollaRexConfigTools.SollaRex_SaveConfig(saved, path));
            Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, path.TrimStart('/'))));
            // A single key comes back as its string value.
            Assert.Equal("png.jpg", SollaRexConfigTools.SollaRex_GetJSONKey("uploadtype", path));
            Assert.Equal(7, SollaRexConfigTools.SollaRex_GetConfig<Us_Core_Upload_Set>(path).uploadsize);
            // The whole file text comes back, with a space after each colon. It also holds
            // uploadbasepath "/upload/", which was never set here, so unset properties are saved
            // with their default values.
            Assert.Contains("\"uploadbasepath\": \"/upload/\"", SollaRexConfigTools.SollaRex_GetJSONKeyV2(path));
        }

        [Fact]
        public void Config_reads_nested_keys_and_reports_missing_files_and_failed_saves()
        {
            string path = "/tests-config/" + Guid.NewGuid().ToString("N") + ".json";
            // For a file that does not exist, reading a key and reading the whole text give "",
            // and reading a typed object gives null.
            Assert.Equal("", SollaRexConfigTools.SollaRex_GetJSONKey("a", path));
            Assert.Null(SollaRexConfigTools.SollaRex_GetConfig<Us_Core_Upload_Set>(path));
            Assert.Equal("", SollaRexConfigTools.SollaRex_GetJSONKeyV2(path));

            SollaRexConfigTools.SollaRex_SaveConfig(new { db = new { host = "localhost" } }, path);
            // A dotted key walks into nested objects; a nested key that is absent gives "".
            Assert.Equal("localhost", SollaRexConfigTools.SollaRex_GetJSONKey("db.host", path));
            Assert.Equal("", SollaRexConfigTools.SollaRex_GetJSONKey("db.port", path));

            // The saved file stands where a directory of the next path would have to be.
            Assert.Equal(-1, SollaRexConfigTools.SollaRex_SaveConfig(new { a = 1 }, path + "/inner.json"));
        }

        [Fact]
        public void Results_convert_both_ways_and_serialize()
        {
            var kapi = new KAPIResult { result = 1, msg = "ok", data = 5 };
            APIResult api = kapi.ToAPIResult();

            // The same fields serialize in a different order for each type: data, result, msg for
            // APIResult and result, data, msg for KAPIResult.
            Assert.Equal("{\"data\":5,\"result\":1,\"msg\":\"ok\"}", api.ToJSONString());
            Assert.Equal("{\"result\":1,\"data\":5,\"msg\":\"ok\"}", api.ToKAPIResult().ToJSONString());
            // Null fields are left out of the JSON entirely.
            Assert.Equal("{\"result\":-1}", new KAPIResult { result = -1 }.ToJSONString());
        }

        [Fact]
        public void Double_select_falls_back_only_on_null_or_empty()
        {
            // Only null or "" take the fallback; a single space is kept as a real value.
            Assert.Equal("b", ((string)null).Ext_UsDoubleSelect("b"));
            Assert.Equal("b", "".Ext_UsDoubleSelect("b"));
            Assert.Equal(" ", " ".Ext_UsDoubleSelect("b"));
        }

        [Fact]
        public void Shell_runs_the_command_through_bash()
        {
            // Only stdout is returned; the text written to stderr does not show up.
            Assert.Equal("out\n", SollaRexExten.String_Linux_Bash("echo out; echo err 1>&2"));

            // The exit code goes into result and stdout into msg. The double space inside the
            // quotes survives, so the command reaches bash unsplit.
            KAPIResult r = SollaRexExtenExt.String_Linux_Bash_Result("echo \"a  b\"");
            Assert.Equal(0, r.result);
            Assert.Equal("a  b\n", r.msg);
            // The second argument is added after the command, giving "echo x y".
            Assert.Equal("x y\n", SollaRexExtenExt.String_Linux_Bash_Result("echo", "x y").msg);
            Assert.Equal("a\nb\n", SollaRexExtenExt.String_Linux_Bash_Result("echo a; echo b").msg);
        }

        [Fact]
        public void Shell_reports_exit_codes_and_timeouts()
        {
            Assert.Equal(3, SollaRexExtenExt.String_Linux_Bash_Result("exit 3").result);
            // A failing command keeps its own exit code (2 for ls here), and msg carries its
            // stderr text.
            KAPIResult missing = SollaRexExtenExt.String_Linux_Bash_Result("ls /no/such/dir");
            Assert.Equal(2, missing.result);
            Assert.Contains("No such file", missing.msg);
            string late = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // A time limit shorter than the sleep gives -102. After waiting past the sleep, the
            // file from touch must be absent, which shows the command was stopped and not left
            // running.
            Assert.Equal(-102, SollaRexExtenExt.String_Linux_Bash_Result("sleep 0.5; touch " + late, 100).result);
            Thread.Sleep(1000);
            Assert.False(File.Exists(late));
            // No files matching kcmdlog* may be left in the base directory.
            Assert.Empty(Directory.GetFiles(AppContext.BaseDirectory, "kcmdlog*"));
            // The plain runner returns "" when the time limit ends before any output.
            Assert.Equal("", SollaRexExten.String_Linux_Bash("sleep 5; echo late", 1));
        }

        [Fact]
        public void Bad_chars_are_removed_by_the_sql_and_url_rules()
        {
            // The SQL rule removes hyphens, quotes, spaces, '=' and ';' but keeps commas. The URL
            // rule below keeps one hyphen from the run "---" and drops the comma.
            Assert.Equal("ab,c1or11", "a-b,c' 1 or 1=1;".Ext5_SQLBadChar());
            Assert.Equal("a-bc1or11", "a---b,c' 1 or 1=1;".Ext5_URLBadChar());
            Assert.Equal("", ((string)null).Ext5_SQLBadChar());
            Assert.Equal("", ((string)null).Ext5_URLBadChar());
        }

        [Fact]
        public void Base64_round_trips_and_refuses_bad_input()
        {
            string encoded = SollaRexBase64Tools.Encrypt("Hello 世界");
            // This is ordinary Base64 of the UTF-8 bytes, so the encoded text is fixed.
            Assert.Equal("SGVsbG8g5LiW55WM", encoded);
            Assert.Equal("Hello 世界", SollaRexBase64Tools.Decrypt(encoded));
            // Input that is not valid Base64 decodes to "" instead of throwing.
            Assert.Equal("", SollaRexBase64Tools.Decrypt("not base64!"));
        }
    }
}
