/*
 * Tests the table-to-dictionary converters, the cached file reader and the upload helpers. The
 * upload helpers cover name cleaning, extension and size checks, save-path building, size
 * formatting and response items. Each call to Table() returns a new two-row DataTable, and the
 * upload tests put their files under a base path made unique with a GUID, so runs do not share
 * files. The main upload test depends on step order: it writes the first saved file to disk before
 * asking for a second path, so the name collision shows up in the second name.
 */
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Us.Core.FrameWork;
using Us.Standard.UsTools;
using Us.Standard.UsTools.Core;
using Xunit;

namespace UsTools.Tests
{
    public class DataTests
    {
        /// <summary>
        /// Seven text columns; the second row holds DBNull for name and the non-number "x" for
        /// sort, so the converters' fallbacks can be checked. A separate "Name" column holds
        /// "Shadow", and the expected "One" shows the converters read the lower-case name column.
        /// </summary>
        private static DataTable Table()
        {
            var table = new DataTable();
            foreach (string column in "k,name,g,id,sort,t,Name".Split(','))
            {
                table.Columns.Add(column);
            }
            table.Rows.Add("1", "One", "grp", "10", "2", "type", "Shadow");
            table.Rows.Add("2", DBNull.Value, "grp", "11", "x", "type", "");
            return table;
        }

        [Fact]
        public void Dictionaries_are_built_from_a_table()
        {
            var basic = SollaRexDict_SetTools.SollaRexDataTableToDict(Table());
            Assert.Equal(2, basic.Count);
            Assert.Equal(("1", "One", "grp"), (basic[0].k, basic[0].name, basic[0].g));
            // The DBNull in row two comes back as an empty string, not null.
            Assert.Equal("", basic[1].name);

            var all = SollaRexDict_SetTools.SollaRexDataTableToDict_All(Table());
            // The _All variant also parses sort as an int: "2" becomes 2, and the unparsable "x"
            // in row two becomes 0 (next line) instead of throwing.
            Assert.Equal(("10", 2, "type"), (all[0].id, all[0].sort, all[0].t));
            Assert.Equal(0, all[1].sort);

            // Takes a single row plus an exclusion list written in upper case. The expected keys
            // drop id and t anyway, and hold no entry for the extra "Name" column, in column
            // order.
            var entity = SollaRexDict_SetTools.SollaRexDataTableToDictEntity(Table().Rows[0], "T,ID");
            Assert.Equal(new[] { "k", "name", "g", "sort" }, entity.Keys);
            Assert.Equal("One", entity["name"]);
        }

        [Fact]
        public void Dictionaries_need_the_full_field_list()
        {
            // A field list without g gives an empty result for the basic converter, and a list of
            // only k,name,g is not enough for the _All variant.
            Assert.Empty(SollaRexDict_SetTools.SollaRexDataTableToDict(Table(), "k,name"));
            Assert.Empty(SollaRexDict_SetTools.SollaRexDataTableToDict_All(Table(), "k,name,g"));
            // A list that names g, even without k or name, still yields rows with g filled.
            Assert.Equal("grp", SollaRexDict_SetTools.SollaRexDataTableToDict(Table(), "id,t,g")[0].g);
        }

        [Fact]
        public async Task File_content_is_read_and_missing_files_give_null()
        {
            // A GUID file name keeps any content cached from an earlier run out of this test.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".html");
            File.WriteAllText(path, "<p>内容</p>");
            Assert.True(KvpFileTools.Exists(path));
            Assert.Equal("<p>内容</p>", await KvpFileTools.GetContentAsync(path));

            File.WriteAllText(path, "<p>new</p>");
            // Both calls run before the second read, so the rewritten text is expected instead of
            // the content read the first time.
            KvpFileTools.Invalidate(path);
            KvpFileTools.ClearAll();
            Assert.Equal("<p>new</p>", await KvpFileTools.GetContentAsync(path));

            // A missing file, a missing directory and a blank path all give null instead of an
            // exception.
            Assert.Null(await KvpFileTools.GetContentAsync(path + ".missing"));
            Assert.Null(await KvpFileTools.GetContentAsync("/no/such/dir/file.html"));
            Assert.Null(await KvpFileTools.GetContentAsync(" "));
            Assert.False(KvpFileTools.Exists(""));
            // A directory path is not treated like a missing file; the read is expected to throw.
            await Assert.ThrowsAnyAsync<Exception>(() => KvpFileTools.GetContentAsync(Path.GetTempPath()));
        }

        [Fact]
        public void Upload_names_paths_and_response_are_built()
        {
            // The directory part, the spaces and the parentheses are dropped, and the extension
            // keeps its case: "/tmp/my photo (1).PNG" gives name "myphoto1" and extension ".PNG".
            Us_Core_FileName upfile = SollaRexUploadTools.SollaRex_FileInfo_Get("/tmp/my photo (1).PNG");
            Assert.Equal(("myphoto1", ".PNG", "myphoto1.PNG"), (upfile.file_name, upfile.file_extension, upfile.file_fullname));
            var set = new Us_Core_Upload_Set { uploadbasepath = "/upload-tests/" + Guid.NewGuid().ToString("N") + "/" };
            // ".PNG" passes although the default list (see the refusal message below) is lower
            // case, so the extension check ignores case.
            Assert.Equal(0, SollaRexUploadTools.SollaRex_Upload_CheckFile_Ext(set, upfile).result);
            // Exactly 2048 * 1024 bytes is accepted; the refusal test shows one byte more is
            // refused, so the limit is inclusive.
            Assert.Equal(0, SollaRexUploadTools.SollaRex_Upload_Check_Length(set, 2048 * 1024).result);

            var user = new UsTokenUserInfo { roleid = "r", userid = "u" };
            string saved = SollaRexUploadTools.SollaRex_Upload_Save_PathGet(set, user, upfile);
            // The expected layout is base path, then roleid/userid, then the year and month of
            // DateTime.Now, then the cleaned full name.
            Assert.Equal(set.uploadbasepath + "r/u/" + DateTime.Now.ToString("yyyyMM") + "/myphoto1.PNG", saved);
            // The write succeeds only because the GUID-based directory exists by now, and the test
            // itself never creates it. Putting a 5-byte file at that path makes the next path
            // request collide with it.
            File.WriteAllText(SollaRexMapPath.UsPath(saved), "12345");

            Us_Core_FileName second = SollaRexUploadTools.SollaRex_FileInfo_Get("my photo (1).PNG");
            // With myphoto1.PNG already on disk, the same name gets a "1" appended before the
            // extension: myphoto11.PNG.
            Assert.EndsWith("/myphoto11.PNG", SollaRexUploadTools.SollaRex_Upload_Save_PathGet(set, user, second));

            long size = 0;
            // This overload returns text that includes the file name and reports the byte count
            // through the ref argument; the overload below returns the count directly.
            Assert.Contains("myphoto1.PNG", SollaRexUploadTools.SollaRex_Tools_FileGetSize(set, SollaRexMapPath.UsPath(saved), ref size));
            Assert.Equal(5, size);
            Assert.Equal(5, SollaRexUploadTools.SollaRex_Tools_FileGetSize(SollaRexMapPath.UsPath(saved)));

            upfile.file_full_path = saved;
            // The response uses the stored path as src and the formatted size (5 bytes → "5B").
            // With no key passed it makes a 32-character fkey; a key that is passed in is used
            // unchanged.
            SollaRexUploadResponse_Item item = SollaRexUploadTools.SollaRex_Tools_CreateResponse(upfile, size);
            Assert.Equal((saved, "5B", "myphoto1.PNG", ".PNG"), (item.src, item.fsize, item.fname, item.fext));
            Assert.Equal(32, item.fkey.Length);
            Assert.Equal("key", SollaRexUploadTools.SollaRex_Tools_CreateResponse(upfile, size, "key").fkey);
        }

        [Fact]
        public void Upload_refuses_other_extensions_and_larger_sizes()
        {
            // A default set allows jpg, jpeg, png and gif up to 2MB, as the messages below show.
            var set = new Us_Core_Upload_Set();
            Assert.Equal(-1, SollaRexUploadTools.SollaRex_Upload_CheckFile_Ext(set, new Us_Core_FileName { file_extension = "" }).result);
            var exe = SollaRexUploadTools.SollaRex_Upload_CheckFile_Ext(set, SollaRexUploadTools.SollaRex_FileInfo_Get("run.exe"));
            Assert.Equal(-1, exe.result);
            Assert.Contains("jpg.jpeg.png.gif", exe.msg);
            // Only the text after the last dot counts: "a.png.exe" is refused while "a.exe.JPG"
            // passes. "a.pn" is refused, so the extension must match a whole entry and not just
            // part of "png".
            Assert.Equal(-1, SollaRexUploadTools.SollaRex_Upload_CheckFile_Ext(set, SollaRexUploadTools.SollaRex_FileInfo_Get("a.png.exe")).result);
            Assert.Equal(0, SollaRexUploadTools.SollaRex_Upload_CheckFile_Ext(set, SollaRexUploadTools.SollaRex_FileInfo_Get("a.exe.JPG")).result);
            Assert.Equal(-1, SollaRexUploadTools.SollaRex_Upload_CheckFile_Ext(set, SollaRexUploadTools.SollaRex_FileInfo_Get("a.pn")).result);
            Assert.Equal(-1, SollaRexUploadTools.SollaRex_Upload_CheckFile_Ext(set, SollaRexUploadTools.SollaRex_FileInfo_Get("a.tar.gz")).result);
            var large = SollaRexUploadTools.SollaRex_Upload_Check_Length(set, 2048 * 1024 + 1);
            Assert.Equal(-1, large.result);
            // The refusal message ends with the limit formatted as "2MB".
            Assert.EndsWith("2MB", large.msg);
        }

        [Fact]
        public void Upload_path_takes_the_callers_folder_only_under_the_base()
        {
            var set = new Us_Core_Upload_Set { uploadbasepath = "/upload-tests/" + Guid.NewGuid().ToString("N") + "/" };
            var user = new UsTokenUserInfo { roleid = "r", userid = "u" };
            string inside = set.uploadbasepath + "custom";
            // A caller folder inside the base is used as given, and the file name is joined to it
            // with "/".
            Assert.Equal(inside + "/a.jpg", SollaRexUploadTools.SollaRex_Upload_Save_PathGet(set, user, SollaRexUploadTools.SollaRex_FileInfo_Get("a.jpg"), inside));
            // "../escape" climbs out of the base, so the caller folder is ignored and the default
            // role/user folder is used.
            Assert.StartsWith(set.uploadbasepath + "r/u/", SollaRexUploadTools.SollaRex_Upload_Save_PathGet(set, user, SollaRexUploadTools.SollaRex_FileInfo_Get("a.jpg"), set.uploadbasepath + "../escape"));
            // The base path without its slash plus "2" starts with the same text but names a
            // sibling directory. It also falls back, so the check compares directories, not raw
            // string prefixes.
            Assert.StartsWith(set.uploadbasepath + "r/u/", SollaRexUploadTools.SollaRex_Upload_Save_PathGet(set, user, SollaRexUploadTools.SollaRex_FileInfo_Get("a.jpg"), set.uploadbasepath.TrimEnd('/') + "2"));
        }

        [Theory]
        [InlineData("a.tar.gz", "a.tar", ".gz", ".tar.gz")]
        [InlineData("noext", "noext", ".jpg", ".jpg")]
        [InlineData("a&b=c,d%.png", "abcd", ".png", ".png")]
        public void File_names_split_at_the_last_dot_and_drop_bad_chars(string input, string name, string extension, string extensionString)
        {
            // The name and extension split at the last dot ("a.tar.gz" → "a.tar", ".gz"). A name
            // with no dot gets ".jpg", and the characters & = , % are removed: "a&b=c,d%" →
            // "abcd".
            Us_Core_FileName file = SollaRexUploadTools.SollaRex_FileInfo_GetExtension(input);
            Assert.Equal((name, extension), (file.file_name, file.file_extension));
            // The string variant returns everything from the first dot, so "a.tar.gz" gives
            // ".tar.gz" here.
            Assert.Equal(extensionString, SollaRexUploadTools.SollaRex_FileInfo_GetExtension_String(input));
        }

        [Fact]
        public void Extension_helpers_keep_or_add_an_extension()
        {
            // Unlike the name splitter, this returns "" for a path without a dot instead of
            // defaulting to ".jpg".
            Assert.Equal(".gz", SollaRexUploadTools.SollaRexFileGetExt("/a/b.tar.gz"));
            Assert.Equal("", SollaRexUploadTools.SollaRexFileGetExt("/a/b"));
            string path = "my photo (2)";
            // Works through the ref argument: it cleans the name and appends ".jpg", turning "my
            // photo (2)" into "myphoto2.jpg".
            SollaRexUploadTools.SollaRexFileGetExtAdd(ref path);
            Assert.Equal("myphoto2.jpg", path);
            Assert.Equal("", SollaRexUploadTools.SollaRex_FileInfo_Clear_Bad(null));
        }

        [Theory]
        [InlineData(1024, "1024B")]
        [InlineData(1536, "1.5KB")]
        [InlineData(5 * 1024 * 1024, "5MB")]
        [InlineData(3L * 1024 * 1024 * 1024, "3GB")]
        public void Sizes_are_formatted_in_the_largest_unit_above_one(long size, string expected)
        {
            // A unit is used only once the value is strictly above one of that unit: 1024 stays
            // "1024B", while 1536 is 1.5KB and 5 * 1024 * 1024 is 5MB.
            Assert.Equal(expected, SollaRexUploadTools.SollaRex_Tools_SizeFormat(size));
        }
    }
}
