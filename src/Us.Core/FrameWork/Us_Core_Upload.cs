/*
 * Upload models read by SollaRexUploadTools: the split file name, the upload settings with their
 * message templates, and the logged-in user whose role and id name the upload directory.
 */
using Us.Standard.UsTools.Resources;

namespace Us.Core.FrameWork
{
    public class Us_Core_FileName
    {
        public string file_name { get; set; }
        public string file_extension { get; set; }
        public string file_fullname { get; set; }
        public string file_full_path { get; set; }
    }

    public class Us_Core_Upload_Set
    {
        /// <summary>
        /// 允许的扩展名，用 . 分隔，如 jpg.png
        /// </summary>
        public string uploadtype { get; set; } = "jpg.jpeg.png.gif";

        /// <summary>
        /// 大小上限，单位 KB
        /// </summary>
        public long uploadsize { get; set; } = 2048;

        /// <summary>
        /// 上传根目录，须以 / 结尾
        /// </summary>
        public string uploadbasepath { get; set; } = "/upload/";

        public string msg_error_noext { get; set; } = KRF_UsTools.Upload_NoExt;
        public string msg_error_ext { get; set; } = KRF_UsTools.Upload_ExtError;
        public string msg_error_size { get; set; } = KRF_UsTools.Upload_SizeError;
        public string upload_file_info { get; set; } = KRF_UsTools.Upload_FileInfo;
    }

    public class UsTokenUserInfo
    {
        public string roleid { get; set; }
        public string userid { get; set; }
    }
}
