/*
 * Prepares uploaded files for storage. File names are stripped of spaces and some punctuation,
 * then split into a base name and an extension that defaults to .jpg. The extension and size are
 * checked against a Us_Core_Upload_Set. The file gets a monthly directory under the role and user
 * unless a caller-supplied path resolves inside the upload base. A name that already exists gets a
 * numeric suffix. Size formatting and the response item builder complete the set.
 */
using System;
using Us.Core.FrameWork;
using Us.Core.FrameWork.Utils;
using Us.Standard.UsTools.Resources;

namespace Us.Standard.UsTools.Core
{
    public class SollaRexUploadTools
    {
        /// <summary>
        /// 获取文件扩展名
        /// </summary>
        /// <param name="FullPath"></param>
        /// <returns></returns>
        public static string SollaRexFileGetExt(string FullPath)
        {
            // The result includes the dot, or is empty when the path has no extension.
            string _ext = System.IO.Path.GetExtension(FullPath);

            return _ext;
        }

        /// <summary>
        /// 扩展名不能为空
        /// </summary>
        /// <param name="FullPath"></param>
        public static void SollaRexFileGetExtAdd(ref string FullPath)
        {
            // Only spaces, '#' and parentheses are removed here, which is fewer characters than
            // SollaRex_FileInfo_Clear_Bad removes.
            FullPath = FullPath.Replace(" ", "").Replace("#", "").Replace("(", "").Replace(")", "");

            string _ext = SollaRexFileGetExt(FullPath);

            if (string.IsNullOrEmpty(_ext))
            {
                // "my photo" becomes "myphoto.jpg".
                FullPath = FullPath + ".jpg";
            }
        }

        /// <summary>
        /// 获取文件名
        /// </summary>
        /// <param name="sFileName"></param>
        /// <returns></returns>
        public static Us_Core_FileName SollaRex_FileInfo_Get(String sFileName)
        {
            Us_Core_FileName model = SollaRex_FileInfo_GetExtension(sFileName);

            // The full name is rebuilt from the cleaned base name and extension.
            model.file_fullname = model.file_name + model.file_extension;

            return model;
        }

        /// <summary>
        /// 获取文件名+扩展名
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static Us_Core_FileName SollaRex_FileInfo_GetExtension(String filePath)
        {
            filePath = SollaRex_FileInfo_Clear_Bad(filePath);

            Us_Core_FileName result = new Us_Core_FileName();
            
            // 1. 获取带扩展名的原始文件名（如 "image.jpg"）
            string fullFileName = System.IO.Path.GetFileName(filePath);

            // 2. 分离文件名和扩展名
            int dotIndex = fullFileName.LastIndexOf('.');
            // The split is at the last dot: "a.tar.gz" gives the name "a.tar" and the extension
            // ".gz", and ".env" gives an empty name and ".env". A name without a dot gets ".jpg".
            if (dotIndex >= 0)
            {
                result.file_extension = fullFileName.Substring(dotIndex);
                result.file_name = fullFileName.Substring(0, dotIndex);
            }
            else
            {
                result.file_name = fullFileName;
                result.file_extension = ".jpg";
            }

            return result;
        }

        public static String SollaRex_FileInfo_GetExtension_String(String filePath)
        {
            filePath = SollaRex_FileInfo_Clear_Bad(filePath);

            // 1. 获取带扩展名的原始文件名（如 "image.jpg"）
            string fullFileName = System.IO.Path.GetFileName(filePath);

            // 2. 分离文件名和扩展名
            int dotIndex = fullFileName.IndexOf('.');
            // Unlike SollaRex_FileInfo_GetExtension, this splits at the first dot, so "a.tar.gz"
            // returns ".tar.gz".
            if (dotIndex >= 0)
            {
                return fullFileName.Substring(dotIndex);
            }

            return ".jpg";
        }

        public static String SollaRex_FileInfo_Clear_Bad(string FullPath)
        {
            // Null or empty input becomes "", so callers never pass null to Path.GetFileName.
            if (string.IsNullOrEmpty(FullPath)) return "";

            FullPath = FullPath.Replace(" ", "").Replace("#", "").Replace("(", "").Replace(")", "");
            // This also removes '&', '=', ',' and '%'.
            FullPath = FullPath.Replace("&", "").Replace("=", "").Replace(",", "").Replace(" ", "").Replace("%", "");
           
            return FullPath;
        }

        /// <summary>
        /// 检查文件格式是否正确-Base
        /// </summary>
        /// <param name="set"></param>
        /// <param name="FileName"></param>
        /// <returns></returns>
        public static APIResult SollaRex_Upload_CheckFile_Ext(Us_Core_Upload_Set set, Us_Core_FileName FileName)
        {
            // When every check passes, the result is returned exactly as constructed.
            APIResult vi = new APIResult();
            var extname = FileName.file_extension;
            if (string.IsNullOrEmpty(extname))
            {
                vi.result = -1;
                vi.msg = set.msg_error_noext;
                return vi;
            }

            // Only the last dotted segment is kept, so ".tar.gz" is tested as ".gz".
            var extparts = extname.Split('.');
            if (extparts.Length > 1)
            {
                extname = "." + extparts[extparts.Length - 1];
            }

            // The upload type is lowercased and wrapped in dots. The extension passes when its
            // lowercased text, followed by a dot, occurs in that string, so "jpg.png" accepts ".png"
            // but not ".pn", and ".gz" only when gz is listed.
            string uploadtypes = "." + set.uploadtype.ToLower() + ".";
            if (uploadtypes.IndexOf(extname.ToLower() + ".") < 0)
            {
                vi.result = -1;
                vi.msg = string.Format(set.msg_error_ext, set.uploadtype);
            }

            return vi;
        }

        /// <summary>
        /// 检查文件大小是否正确-Base
        /// </summary>
        /// <param name="set"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static APIResult SollaRex_Upload_Check_Length(Us_Core_Upload_Set set, long size)
        {
            APIResult vi = new APIResult();

            // The limit is uploadsize times 1024, compared with size directly; with uploadsize
            // 2048, sizes above 2097152 fail and equal sizes pass.
            var ksize = set.uploadsize * 1024;
            if (size > ksize)
            {
                vi.result = -1;
                vi.msg = string.Format(set.msg_error_size, SollaRex_Tools_SizeFormat(ksize));
            }

            return vi;
        }

        /// <summary>
        /// 上传文件目录获取
        /// </summary>
        /// <param name="set"></param>
        /// <param name="LoginUserInfo"></param>
        /// <param name="_bpath">前台设置的地址，用以控制上传的文件路径</param>
        /// <returns></returns>
        public static String SollaRex_Upload_Save_PathGet(Us_Core_Upload_Set set, UsTokenUserInfo LoginUserInfo, Us_Core_FileName upfile, String _bpath = "")
        {
            // The base path is concatenated without a separator, so it must end with one. The role
            // id, user id and a yyyyMM month stamp follow.
            string path = set.uploadbasepath + LoginUserInfo.roleid + "/" + LoginUserInfo.userid + "/" + SollaRexDateTools.Now().ToString("yyyyMM");

            // A caller path replaces the default only when it resolves to the base directory or a
            // directory below it.
            if (!string.IsNullOrEmpty(_bpath) && SollaRex_Upload_IsUnderBase(set.uploadbasepath, _bpath))
            {
                path = _bpath;
            }

            // The logical path is mapped to a physical one, so the directory check and the
            // duplicate-name check work on disk.
            string path_all = SollaRexMapPath.UsPath(path);
            
            SollaRexDirTools.SollaRexDirCheck_DirPath(path_all, true);

            //加一个重名判断
            SollaRex_Upload_Save_NameReName(path_all, ref upfile);

            // The returned path is the logical one. It carries the file name, which may have been
            // renamed through the ref parameter.
            String file_last = path + "/" + upfile.file_name + upfile.file_extension;

            return file_last;
        }


        private static bool SollaRex_Upload_IsUnderBase(string basePath, string path)
        {
            // Both paths are resolved to full form with trailing separators trimmed, so "up/" and
            // "up" compare equal.
            string baseFull = System.IO.Path.GetFullPath(SollaRexMapPath.UsPath(basePath ?? ""))
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            string pathFull = System.IO.Path.GetFullPath(SollaRexMapPath.UsPath(path))
                .TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            // Comparison ignores case when the separator is a backslash and is exact otherwise.
            StringComparison cmp = System.IO.Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

            // The separator is appended to the prefix, so "/up/files2" does not count as being
            // under "/up/files".
            return string.Equals(pathFull, baseFull, cmp)
                || pathFull.StartsWith(baseFull + System.IO.Path.DirectorySeparatorChar, cmp);
        }

        public static void SollaRex_Upload_Save_NameReName(string basePath, ref Us_Core_FileName upfile)
        {
            // The existing file is looked for under the mapped directory, using the name plus its
            // extension.
            string filePath = SollaRexMapPath.UsPathCombine(basePath, "/" + upfile.file_name + upfile.file_extension);

            if (System.IO.File.Exists(filePath))
            {
                // 文件存在，重新生成文件名
                for (int i = 1; i < 10000; i++)
                {
                    // Suffixes 1 to 9999 are tried in order, and the first free one is kept: if
                    // "a.jpg" exists and "a1.jpg" does not, file_name becomes "a1". If every name
                    // is taken, the name stays unchanged.
                    string newFileName = upfile.file_name + i.ToString();
                    filePath = SollaRexMapPath.UsPathCombine(basePath, "/" + newFileName + upfile.file_extension);
                    if (!System.IO.File.Exists(filePath))
                    {
                        upfile.file_name = newFileName;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 文件大小格式转换
        /// </summary>
        /// <param name="iSize"></param>
        /// <returns></returns>
        public static string SollaRex_Tools_SizeFormat(long iSize)
        {
            try
            {
                // Each step rounds to one decimal place and each threshold is a strict "greater
                // than 1". 1536 bytes gives 1.5 KB and 0.0 MB, so the result is "1.5KB"; 1024
                // bytes rounds to exactly 1.0 KB, so the result is "1024B".
                double size = iSize;
                double tempsize_KB = Math.Round(size / 1024, 1);
                double tempsize_MB = Math.Round(tempsize_KB / 1024, 1);
                double tempsize_GB = Math.Round(tempsize_MB / 1024, 1);

                if (tempsize_GB > 1) return string.Format("{0}GB", tempsize_GB);
                if (tempsize_MB > 1) return string.Format("{0}MB", tempsize_MB);
                if (tempsize_KB > 1) return string.Format("{0}KB", tempsize_KB);

                return string.Format("{0}B", size);
            }
            catch
            {
                return "Error Getting Size";
            }
        }

        /// <summary>
        /// 获取文件大小
        /// </summary>
        /// <param name="set"></param>
        /// <param name="files"></param>
        /// <param name="ssize"></param>
        /// <returns></returns>
        public static String SollaRex_Tools_FileGetSize(Us_Core_Upload_Set set, String files, ref long ssize)
        {
            // An empty or missing path returns "" and leaves ssize untouched.
            string _back = "";
            if (!string.IsNullOrEmpty(files))
            {
                if (System.IO.File.Exists(files))
                {
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(files);    //只创建文件对象
                    ssize = fileInfo.Length;
                    // The template receives eight values in this order: full name, name, length,
                    // creation, last access and last write times, directory and extension.
                    _back = string.Format(set.upload_file_info, fileInfo.FullName, fileInfo.Name, fileInfo.Length, fileInfo.CreationTime, fileInfo.LastAccessTime, fileInfo.LastWriteTime, fileInfo.DirectoryName, fileInfo.Extension);
                }
            }
            return _back;
        }

        public static long SollaRex_Tools_FileGetSize(string files)
        {

            if (System.IO.File.Exists(files))
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(files);    //只创建文件对象

                return fileInfo.Length;
            }

            // A missing file reports size 0.
            return 0;
        }


        /// <summary>
        /// 构建上传返回数据
        /// </summary>
        /// <param name="upfile"></param>
        /// <param name="size"></param>
        /// <param name="GUID"></param>
        /// <returns></returns>
        public static SollaRexUploadResponse_Item SollaRex_Tools_CreateResponse(Us_Core_FileName upfile, long size = 0, string GUID = "")
        {
            if (string.IsNullOrEmpty(GUID))
            {
                // A 32-character GUID is generated when the caller supplies none.
                GUID = UsKGUIDTools.UsGetGUID(32);
            }

            SollaRexUploadResponse_Item item = new SollaRexUploadResponse_Item()
            {
                src = upfile.file_full_path,
                fkey = GUID,
                fsize = SollaRex_Tools_SizeFormat(size),
                fname = upfile.file_fullname,
                fext = upfile.file_extension
            };

            return item;
        }

        
    }
}
