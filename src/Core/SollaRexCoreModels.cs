/*
 * The enums and small data types that the captcha, time, system, KVP, image and upload tools use.
 */
using SkiaSharp;

namespace Us.Standard.UsTools.Core
{
    /// <summary>
    /// 验证码校验结果
    /// </summary>
    public enum SollaRexCaptchaData_Return
    {
        OK,
        Err,
        Expire
    }

    /// <summary>
    /// 时间格式化类型：到哪个最小单位为止
    /// </summary>
    public enum KT_Parse_Time_Format_Type
    {
        Day,
        Day_Hour,
        Day_Hour_Minutes,
        Day_Hour_Minutes_Seconds,
        Day_Hour_Minutes_Seconds_Milliseconds
    }

    /// <summary>
    /// 服务运行状态
    /// </summary>
    public enum SollaRexSystemRunItem_Enum
    {
        other
    }

    /// <summary>
    /// KVP文件内容读取状态
    /// </summary>
    public enum KvpRenderStatus
    {
        Ok,
        InvalidPath,
        NotFound,
        ServerError
    }

    /// <summary>
    /// 图片缩放方式
    /// </summary>
    public enum ResizeMode
    {
        ScaleProportional,
        ScaleToWidth,
        ScaleToHeight,
        Crop
    }

    /// <summary>
    /// 图片保存格式，可直接当作Skia的编码格式使用
    /// </summary>
    public struct SollaRex_ImageFormat
    {
        private readonly SKEncodedImageFormat _format;

        private SollaRex_ImageFormat(SKEncodedImageFormat format)
        {
            _format = format;
        }

        public static SollaRex_ImageFormat Png => new SollaRex_ImageFormat(SKEncodedImageFormat.Png);

        public static implicit operator SKEncodedImageFormat(SollaRex_ImageFormat format) => format._format;
    }

    /// <summary>
    /// 上传返回项
    /// </summary>
    public class SollaRexUploadResponse_Item
    {
        public string src { get; set; }
        public string fkey { get; set; }
        public string fsize { get; set; }
        public string fname { get; set; }
        public string fext { get; set; }
    }
}
