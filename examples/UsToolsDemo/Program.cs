/*
 * Runs each helper of the library once and prints what it returns.
 * Usage: UsToolsDemo [text] [shell command] [user agent] [upload file name] [upload size] [image to scan]
 * Images are written to ./demo-out; the config file goes to the logical path /demo/config.json.
 */
using Microsoft.AspNetCore.Http;
using SkiaSharp;
using System;
using System.Collections.Concurrent;
using System.Data;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using Us.Core.Entity;
using Us.Core.FrameWork;
using Us.Standard.UsTools;
using Us.Standard.UsTools.Core;

// Gives argument i when that many were given, else the default d, so trailing arguments can be
// left out; with one argument, Arg(1, ...) gives "uname -s".
string Arg(int i, string d) => args.Length > i ? args[i] : d;
string text = Arg(0, "Hello UsTools 123");
string command = Arg(1, "uname -s");
string agent = Arg(2, "Mozilla/5.0 (Linux; Android 13; Pixel 7) AppleWebKit/537.36 Chrome/120.0 Mobile Safari/537.36");
string uploadName = Arg(3, "my photo (1).PNG");
long uploadSize = long.Parse(Arg(4, "1536"));
// Resolved against the current working directory, not the application base directory that the
// logical paths below are mapped under.
string outDir = Path.GetFullPath("demo-out");
Directory.CreateDirectory(outDir);
string Out(string name) => Path.Combine(outDir, name);

// Client request info
var context = new DefaultHttpContext();
// The IPv6 loopback; the client tests expect UsGetUserIP to report it as 127.0.0.1.
context.Connection.RemoteIpAddress = IPAddress.Parse("::1");
context.Request.Headers["User-Agent"] = agent;
context.Request.Headers["X-Requested-With"] = "XMLHttpRequest";
context.Request.Headers["X-Original-Proto"] = "http";
context.Request.Headers["X-Original-For"] = "127.0.0.1:5000";
var request = context.Request;
Console.WriteLine($"[client] ua={request.UserAgent()} ip={SollaRexClientTools.UsGetUserIP(request)} src={SollaRexClientTools.UsGetRequestSrcIPPort(request, true)}");
Console.WriteLine($"[client] browser={SollaRexClientTools.UsGetBrower(request)}/{SollaRexClientTools.UsGetBrower_Android(agent)} os={SollaRexClientTools.UsGetOSName(request)}/{SollaRexClientTools.UsGetOSName_Android(agent)}");
Console.WriteLine($"[client] mobile={SollaRexClientTools.Us_IsMobile(request)} weixin={SollaRexClientTools.Us_IsWeixinWeb(request)} ajax={SollaRexClientTools.Us_IsAjaxRequest(request)} referer='{SollaRexClientTools.UsGetRequestSrc(request)}' source={SollaRexClientTools.UsGetRequestSrcNoNull(request)}");

// Config
string configPath = "/demo/config.json";
// Values other than the model defaults, so the typed read-back shows uploadsize 1 rather than
// 2048.
var config = new Us_Core_Upload_Set { uploadtype = "png.jpg", uploadsize = 1 };
// UsPath maps the logical path to AppContext.BaseDirectory plus demo/config.json, which is where
// the file is looked for.
Console.WriteLine($"[config] save={SollaRexConfigTools.SollaRex_SaveConfig(config, configPath)} file={SollaRexMapPath.UsPath(configPath)}");
// The three reads depend on the save in the line above having written the file first.
Console.WriteLine($"[config] uploadtype={SollaRexConfigTools.SollaRex_GetJSONKey("uploadtype", configPath)} typed.uploadsize={SollaRexConfigTools.SollaRex_GetConfig<Us_Core_Upload_Set>(configPath).uploadsize} all.length={SollaRexConfigTools.SollaRex_GetJSONKeyV2(configPath).Length}");

// Results
var kapi = new KAPIResult { result = 1, msg = text, data = text.Length };
Console.WriteLine($"[result] {kapi.ToAPIResult().ToJSONString()} {kapi.ToAPIResult().ToKAPIResult().ToJSONString()} pick={"".Ext_UsDoubleSelect(text)}");

// Shell
Console.WriteLine($"[shell] bash='{SollaRexExten.String_Linux_Bash(command).Trim()}' result={SollaRexExtenExt.String_Linux_Bash_Result(command).ToJSONString()}");

// Cleaning
string bad = text + "' or 1=1 -- a-b,c";
Console.WriteLine($"[clean] sql='{bad.Ext5_SQLBadChar()}' url='{bad.Ext5_URLBadChar()}'");

// Base64
string encoded = SollaRexBase64Tools.Encrypt(text);
Console.WriteLine($"[base64] {encoded} -> {SollaRexBase64Tools.Decrypt(encoded)}");

// System info
var system = SollaRexSystemInfoTools.SollaRexGetSystemInfo();
Console.WriteLine($"[system] {system.System} {system.Version} {system.arch} static={SollaRexSystemInfoTools.SollaRexGetSystemInfo_Static().System} db={SollaRexSystemInfoTools.GetDBTypeName(UsDBType.PostgreSQL)}");
foreach (var item in SollaRexSystemInfoTools.SollaRexGetAllServiceInfo(UsDBType.PostgreSQL, true))
{
    Console.WriteLine($"[system] {item.name}: {item.version} {item.status}");
}

// Monitoring
var network = new SollaRexSystemNetworkTools();
// Monitoring starts before the sleep and stops only after the print, so the three seconds give
// both samplers time to take readings.
UsKSCpuTools.StartMonitoring();
network.StartMonitoring();
Thread.Sleep(3000);
Console.WriteLine($"[monitor] cpu={UsKSCpuTools.CurrentCpuUsage}% download={network.CurrentStats.TotalDownloadSpeedMbps}Mbps interfaces={network.CurrentStats.InterfaceStats?.Count}");
UsKSCpuTools.StopMonitoring();
network.StopMonitoring();
var memory = UsKSMemoryInfoTools.GetMemoryInfo();
Console.WriteLine($"[monitor] memory total={memory.TotalMemory} used={memory.UsedMemory} usage={memory.MemoryUsage}%");

// Thread pool
using (var done = new ManualResetEventSlim())
{
    string upper = null;
    // The work item gets text as its state argument and casts it back; upper is written on the
    // pool thread.
    SollaRexThreadPoolTools.QueueUserWorkItem(state => { upper = ((string)state).ToUpper(); done.Set(); }, text);
    // Wait blocks until the worker calls Set, which also makes its write to upper visible here
    // before the print.
    done.Wait();
    Console.WriteLine($"[threadpool] {upper}");
}

// Time
int seconds = 90061;
// Prints 90061 seconds once per format type; 90061 = 86400 + 3600 + 60 + 1, one day, hour, minute
// and second, so each finer type adds a 1 and the milliseconds part is 0.
foreach (KT_Parse_Time_Format_Type type in Enum.GetValues(typeof(KT_Parse_Time_Format_Type)))
{
    Console.WriteLine($"[time] {type}: {SollaRexCoreOtherTools.Parse_Time_From_Seconds(seconds, type)}");
}

// Dictionaries
var table = new DataTable();
// The column names are the field names of SollaRexDict_Set and its basic form.
foreach (string column in "k,name,g,id,sort,t".Split(','))
{
    table.Columns.Add(column);
}
// Every cell is a string, including "2" for sort, which SollaRexDict_Set holds as an int.
table.Rows.Add("1", text, "demo", "10", "2", "type");
Console.WriteLine($"[dict] basic={UsKJSONTools.SerializeObjectV2(SollaRexDict_SetTools.SollaRexDataTableToDict(table), true)}");
Console.WriteLine($"[dict] all={UsKJSONTools.SerializeObjectV2(SollaRexDict_SetTools.SollaRexDataTableToDict_All(table), true)} entity={UsKJSONTools.SerializeObjectV2(SollaRexDict_SetTools.SollaRexDataTableToDictEntity(table.Rows[0], "t"), true)}");

// KVP file content
string configFile = SollaRexMapPath.UsPath(configPath);
Console.WriteLine($"[kvp] exists={KvpFileTools.Exists(configFile)} length={KvpFileTools.GetContentAsync(configFile).Result.Length}");
KvpFileTools.Invalidate(configFile);
KvpFileTools.ClearAll();

// Captcha
var run = new SollaRex_Captcha_Draw_Run { _codeLength = 4, _imageWidth = 120, _imageHeight = 40, _fontSize = 24 };
// The captcha PNG is also passed to the second QR call below, so this write has to come first.
File.WriteAllBytes(Out("captcha.png"), SollaRex_CaptchaTools.Captcha_In(run, out string code));
var check = SollaRexCaptchaCheckTools.GetInstance();
// All three keys get the same code, so only the key decides each check: right passes the code,
// wrong appends an x, and expired is aged below.
check.Add("right", code);
check.Add("wrong", code);
check.Add("expired", code);
// No public call ages an entry, so the expiry of this one is moved into the past.
var entries = (ConcurrentDictionary<string, SollaRexCaptchaData>)check.GetType().GetField("dict", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(check);
// One minute before now, so the check on this entry meets an end time that has already passed.
entries["expired"].dend = DateTime.Now.AddMinutes(-1);
Console.WriteLine($"[captcha] code={code} right={check.Check("right", code)} wrong={check.Check("wrong", code + "x")} expired={check.Check("expired", code)}");
check.ClearTimeOut();

// QR / barcode
SollaRex_ImagesTools.SollaRex_SaveBitmap(SollaRex_QRTools.UsQrCode(text), Out("qr.png"), SollaRex_ImageFormat.Png);
SollaRex_ImagesTools.SollaRex_SaveBitmap(SollaRex_QRTools.UsQrCode(text, Out("captcha.png")), Out("qr-logo.png"), SollaRex_ImageFormat.Png);
File.WriteAllBytes(Out("code128.png"), SollaRex_QRTools.UsCode128_byte(text));
// A sixth argument replaces qr.png as the first image to scan; qr-logo.png is scanned second in
// every case.
foreach (string image in new[] { Arg(5, Out("qr.png")), Out("qr-logo.png") })
{
    var scan = SollaRex_QrCodeReadTools.SollaRex_ScanImage(image);
    // The Count test keeps data[0] from being read when nothing was decoded; text then prints
    // empty.
    Console.WriteLine($"[qr] {Path.GetFileName(image)}: result={scan.result} msg={scan.msg} text={(scan.data.Count > 0 ? scan.data[0].Text : "")}");
}

// Images
Console.WriteLine($"[image] resize={SollaRex_ImagesTools.SollaRex_ResizeImage(Out("qr.png"), Out("qr-small.png"), 100, 60, ResizeMode.ScaleProportional, SollaRex_ImageFormat.Png)} crop={SollaRex_ImagesTools.SollaRex_ResizeImage(SollaRex_ImagesTools.SollaRex_ReadImage_FromPath(Out("qr.png")), Out("qr-crop.png"), 100, 60, ResizeMode.Crop, SollaRex_ImageFormat.Png)}");
// Reads qr-small.png, which the resize in the line above has to have written.
SKBitmap small = SollaRex_ImagesTools.SollaRex_ReadImage_From_Path(Out("qr-small.png"));
byte[] bytes = SollaRex_ImagesTools.SollaRex_Bitmap_To_Byte(small);
string base64 = Convert.ToBase64String(bytes);
// Passes the data-URI form with its prefix, while the next line passes the bare Base64 string to
// the byte decoder.
SKBitmap back = SollaRex_ImagesTools.SollaRex_Base64_To_BitMap("data:image/png;base64," + base64);
SollaRex_ImagesTools.SollaRex_Bitmap_Save_File(SollaRex_ImagesTools.SollaRex_Byte_To_Bitmap(SollaRex_ImagesTools.SollaRex_Base64_To_Byte(base64)), Out("qr-copy.png"));
// The base64 length is 4 characters per 3 bytes rounded up: 1000 bytes would give 1336 characters.
Console.WriteLine($"[image] small={small.Width}x{small.Height} bytes={bytes.Length} stream={SollaRex_ImagesTools.SollaRex_Bitmap_To_Stream(small).Length} base64={base64.Length} back={back.Width}x{back.Height}");

// Upload helpers
string fixedName = uploadName;
// Changes fixedName in place through ref; copying first keeps uploadName as given for the calls
// below.
SollaRexUploadTools.SollaRexFileGetExtAdd(ref fixedName);
Us_Core_FileName upfile = SollaRexUploadTools.SollaRex_FileInfo_Get(uploadName);
Console.WriteLine($"[upload] ext={SollaRexUploadTools.SollaRexFileGetExt(uploadName)} fixed={fixedName} name={upfile.file_fullname} extString={SollaRexUploadTools.SollaRex_FileInfo_GetExtension_String(uploadName)}");
// A fresh set uses the model defaults: jpg.jpeg.png.gif allowed, a 2048 KB limit and /upload/ as
// base, not the values saved to the config file.
var set = new Us_Core_Upload_Set();
var extCheck = SollaRexUploadTools.SollaRex_Upload_CheckFile_Ext(set, upfile);
var sizeCheck = SollaRexUploadTools.SollaRex_Upload_Check_Length(set, uploadSize);
Console.WriteLine($"[upload] extCheck={extCheck.result} {extCheck.msg} sizeCheck={sizeCheck.result} {sizeCheck.msg} size={SollaRexUploadTools.SollaRex_Tools_SizeFormat(uploadSize)}");
// 0 means a passed check; any other code stops the demo before a file is saved.
if (extCheck.result != 0 || sizeCheck.result != 0)
{
    return;
}
upfile.file_full_path = SollaRexUploadTools.SollaRex_Upload_Save_PathGet(set, new UsTokenUserInfo { roleid = "r1", userid = "u1" }, upfile);
File.WriteAllText(SollaRexMapPath.UsPath(upfile.file_full_path), text);
var renamed = SollaRexUploadTools.SollaRex_FileInfo_Get(uploadName);
SollaRexUploadTools.SollaRex_Upload_Save_NameReName(Path.GetDirectoryName(SollaRexMapPath.UsPath(upfile.file_full_path)), ref renamed);
long savedSize = 0;
// savedSize comes back through ref; the returned info text is only tested for being non-empty
// below.
string info = SollaRexUploadTools.SollaRex_Tools_FileGetSize(set, SollaRexMapPath.UsPath(upfile.file_full_path), ref savedSize);
Console.WriteLine($"[upload] path={upfile.file_full_path} rename={renamed.file_name + renamed.file_extension} size={savedSize}/{SollaRexUploadTools.SollaRex_Tools_FileGetSize(SollaRexMapPath.UsPath(upfile.file_full_path))} info={info.Length > 0}");
Console.WriteLine($"[upload] response={UsKJSONTools.SerializeObjectV2(SollaRexUploadTools.SollaRex_Tools_CreateResponse(upfile, savedSize), true)}");
