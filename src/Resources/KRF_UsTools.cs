/*
 * Chinese default texts for upload errors and file info; the {0} to {7} slots must stay in the
 * order the callers format them.
 */
namespace Us.Standard.UsTools.Resources
{
    /// <summary>
    /// 上传设置的默认提示；{0} 为允许的格式或大小上限，上传文件信息依次为
    /// 全名、文件名、大小、创建、访问、修改时间、目录、扩展名
    /// </summary>
    public static class KRF_UsTools
    {
        public static string Upload_NoExt => "文件没有扩展名";
        public static string Upload_ExtError => "只允许上传以下格式的文件：{0}";
        public static string Upload_SizeError => "文件大小不能超过：{0}";
        public static string Upload_FileInfo => "全名:{0},文件名:{1},大小:{2},创建:{3},访问:{4},修改:{5},目录:{6},扩展名:{7}";
    }
}
