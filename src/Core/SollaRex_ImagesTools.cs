/*
 * Decodes images from files, bytes or base64 strings into SKBitmap, resizes or center-crops them,
 * and encodes bitmaps back to files, byte arrays or streams. Both SollaRex_ResizeImage overloads
 * pack their arguments into a SollaRex_Images_Opr_Para and pass it to SollaRex_ResizeImage_True.
 * That method decodes the source, works out the target size from the mode, draws into a new bitmap
 * and saves it through SollaRex_SaveBitmap. Failures in the resize path are logged and reported as
 * false rather than thrown.
 */
using SkiaSharp;
using System;
using System.IO;

namespace Us.Standard.UsTools.Core
{
    /// <summary>
    /// SollaRex 图片转换
    /// .NET5 使用SkiaSharp
    /// </summary>
    public class SollaRex_ImagesTools
    {
        /// <summary>
        /// 抄袭自 KPicTools ResizeImage
        /// 代码级升级，去掉依赖 VC，从源代码升级.NET5版本
        /// </summary>
        /// <param name="_srcpath"></param>
        /// <param name="_savepath"></param>
        /// <param name="_targetwidth"></param>
        /// <param name="_targetheight"></param>
        /// <param name="_mode"></param>
        /// <param name="_imgformat"></param>
        /// <returns></returns>
        public static bool SollaRex_ResizeImage(String _srcpath, String _savepath,
                                  int _targetwidth, int _targetheight,
                                  ResizeMode _mode, SollaRex_ImageFormat _imgformat)
        {
            // _isfromdata false tells the worker to decode from _srcpath.
            SollaRex_Images_Opr_Para oRp = new SollaRex_Images_Opr_Para
            {
                _imgformat = _imgformat,
                _mode = _mode,
                _savepath = _savepath,
                _srcpath = _srcpath,
                _targetheight = _targetheight,
                _targetwidth = _targetwidth,
                _isfromdata = false,
            };

            return SollaRex_ResizeImage_True(oRp);
        }

        /// <summary>
        /// 直接将bytes传入进行转换
        /// 抄袭自 KPicTools ResizeImage
        /// 代码级升级，去掉依赖 VC，从源代码升级.NET5版本
        /// </summary>
        /// <param name="bytesrc"></param>
        /// <param name="_savepath"></param>
        /// <param name="_targetwidth"></param>
        /// <param name="_targetheight"></param>
        /// <param name="_mode"></param>
        /// <param name="_imgformat"></param>
        /// <returns></returns>
        public static bool SollaRex_ResizeImage(Byte[] bytesrc, String _savepath,
                                  int _targetwidth, int _targetheight,
                                  ResizeMode _mode, SollaRex_ImageFormat _imgformat)
        {
            // _isfromdata true tells the worker to decode _data and ignore _srcpath.
            SollaRex_Images_Opr_Para oRp = new SollaRex_Images_Opr_Para
            {
                _imgformat = _imgformat,
                _mode = _mode,
                _savepath = _savepath,
                _targetheight = _targetheight,
                _targetwidth = _targetwidth,
                _isfromdata = true,
                _data = bytesrc,
            };

            return SollaRex_ResizeImage_True(oRp);
        }

       
        /// <summary>
        /// SollaRex_ResizeImage 实现
        /// </summary>
        /// <param name="para"></param>
        /// <returns></returns>
        public static bool SollaRex_ResizeImage_True(SollaRex_Images_Opr_Para para)
        {
            // Any failure inside, including a null bitmap from an undecodable source (the first
            // bitmap.Width read throws), is logged and turned into false.
            try
            {
                SKBitmap bitmap = null;
                if (para._isfromdata)
                {
                    bitmap = SollaRex_Byte_To_Bitmap(para._data);
                }
                else
                {
                    // SKBitmap.Decode returns null rather than throwing for a file it cannot
                    // decode.
                    bitmap = SKBitmap.Decode(para._srcpath);
                }
                //离开时释放原图
                using SKBitmap source = bitmap;

                // Every case that falls through to the thumbnail step overwrites these sizes.
                int newWidth = 100;
                int newHeight = 100;

                //缩放并判断模式
                switch (para._mode)
                {
                    case ResizeMode.ScaleProportional: //等比缩放

                        // Fits the image inside the target box while keeping its aspect ratio. For
                        // example, 800x400 into 300x300: the ratio 2 exceeds 1, so the result is
                        // 300x150; a 400x800 source gives 150x300.
                        float scale = (float)bitmap.Width / (float)bitmap.Height;

                        // Comparing the aspect ratios tells which side reaches the box edge first:
                        // a wider source is limited by the width, otherwise by the height.
                        if (scale > (float)para._targetwidth / (float)para._targetheight)
                        {
                            newWidth = (int)(para._targetwidth);
                            newHeight = (int)((float)para._targetwidth / scale);
                        }
                        else
                        {
                            newWidth = (int)((float)para._targetheight * scale);
                            newHeight = (int)(para._targetheight);
                        }
                        break;

                    case ResizeMode.ScaleToWidth: //指定宽度

                        newWidth = para._targetwidth;
                        // The height follows the width ratio; for example, 800x400 at width 200
                        // gives (400 × 200) / 800 = 100.
                        newHeight = (int)((float)bitmap.Height * para._targetwidth / bitmap.Width);
                        break;

                    case ResizeMode.ScaleToHeight: //指定高度

                        // The width follows the height ratio; for example, 800x400 at height 100
                        // gives 200.
                        newWidth = (int)((float)bitmap.Width * para._targetheight / bitmap.Height);
                        newHeight = para._targetheight;
                        break;

                    // Unlike the scale modes, this one always outputs exactly the target size by
                    // cutting a centered region with the target's aspect ratio and stretching it
                    // to fit.
                    case ResizeMode.Crop:

                        //裁切图片
                        //原始图片长宽比
                        float scaleSrc = bitmap.Width / (float)bitmap.Height;
                        //新尺寸长宽比
                        float scaleTar = para._targetwidth / (float)para._targetheight;

                        //获取中部裁切范围
                        SKRect r;
                        // For example, 800x400 to 300x300: scaleSrc 2 > scaleTar 1, so w = 400 and
                        // x = 200, and the source rect is (200, 0, 600, 400), which is then scaled
                        // down to 300x300.
                        if (scaleSrc > scaleTar)
                        {
                            //宽度大于，则左右裁切
                            float w = bitmap.Height * scaleTar;
                            float x = (bitmap.Width - w) / 2;
                            r = new SKRect(x, 0, x + w, bitmap.Height);
                        }
                        else
                        {
                            //高度大于，则裁切上下
                            float h = bitmap.Width / scaleTar;
                            // For example, 400x800 to 300x300: h = 400 and y = 200, so the
                            // centered rect is (0, 200, 400, 600).
                            float y = (bitmap.Height - h) / 2;
                            r = new SKRect(0, y, bitmap.Width, y + h);
                        }

                        SKBitmap crop = new SKBitmap(para._targetwidth, para._targetheight);
                        using (SKCanvas canvas = new SKCanvas(crop))
                        {
                            // This overload maps the source rect onto the destination rect, so
                            // only the centered region is drawn.
                            canvas.DrawBitmap(
                                bitmap,
                                r,
                                new SKRect(0, 0, para._targetwidth, para._targetheight),
                                null);
                        }

                        // The crop case saves and returns here, so it never reaches the thumbnail
                        // step below.
                        SollaRex_SaveBitmap(crop, para._savepath,para._imgformat);

                        crop.Dispose();

                        return true;

                    default:
                        // An unknown mode saves nothing; the using declaration still disposes the
                        // decoded source.
                        return false;
                }

                //生成缩略图
                SKBitmap map = new SKBitmap(newWidth, newHeight);
                using (SKCanvas canvas = new SKCanvas(map))
                {
                    // With no source rect, the whole source is stretched into the new size.
                    canvas.DrawBitmap(
                       bitmap,
                       new SKRect(0, 0, newWidth, newHeight),
                       null);
                }

                SollaRex_SaveBitmap(map, para._savepath,para._imgformat);

                map.Dispose();

                return true;
            }
            catch (Exception ex)
            {
                SollaRexLogTools.E(@"SollaRex_ResizeImage_True", ex);

                return false;
            }
        }

        /// <summary>
        /// Relies on a conversion from SollaRex_ImageFormat to SKEncodedImageFormat; File.Create
        /// replaces any existing file at filename.
        /// </summary>
        public static void SollaRex_SaveBitmap(SKBitmap bitmap,String filename,SollaRex_ImageFormat imgformat)
        {
            using (var skimg = SKImage.FromBitmap(bitmap))
            {
                SKEncodedImageFormat format = imgformat;

                using (var data = skimg.Encode(format, 100))
                using (var stream = File.Create(filename))
                    data.SaveTo(stream);
            }
        }

        /// <summary>
        /// bitmap 转为 byte[]
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public static byte[] SollaRex_Bitmap_To_Byte(SKBitmap bitmap, SKEncodedImageFormat format = SKEncodedImageFormat.Png, int quality = 100)
        {
            // The caller keeps ownership of the bitmap; only the temporary image and encoded data
            // are disposed here.
            using (SKImage oImg = SKImage.FromBitmap(bitmap))
            {
                using (SKData skdata = oImg.Encode(format, quality))
                {
                    return skdata.ToArray();
                }
            }
        }

        /// <summary>
        /// bitmap 转 Stream
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="format"></param>
        /// <param name="quality"></param>
        /// <returns></returns>
        public static System.IO.Stream SollaRex_Bitmap_To_Stream(SKBitmap bitmap, SKEncodedImageFormat format = SKEncodedImageFormat.Png, int quality = 100)
        {
            using (SKImage oImg = SKImage.FromBitmap(bitmap))
            {
                using (SKData skdata = oImg.Encode(format, quality))
                {
                    // The stream is rewound so the caller reads from the first byte; the caller
                    // owns it and must dispose it.
                    System.IO.MemoryStream m = new System.IO.MemoryStream();
                    skdata.SaveTo(m);
                    m.Seek(0, System.IO.SeekOrigin.Begin);
                    return m;
                }
            }
        }


        /// <summary>
        /// 基于指定文件路径，读图片为二进制格式
        /// </summary>
        /// <param name="sPath"></param>
        /// <returns></returns>
        public static Byte[] SollaRex_ReadImage_FromPath(String sPath)
        {
            // A missing path gives null instead of an exception.
            if (System.IO.File.Exists(sPath))
            {
                var r = System.IO.File.ReadAllBytes(sPath);
                return r;
            }
            return null;
        }

        public static SKBitmap SollaRex_ReadImage_From_Path(String sPath)
        {
            if (System.IO.File.Exists(sPath))
            {
                // Null for a missing path, and also when the file exists but Decode cannot read
                // it.
                return SKBitmap.Decode(sPath);
            }
            return null;
        }

        public static SKBitmap SollaRex_Byte_To_Bitmap(Byte[] b)
        {
            SKBitmap bitmap = SKBitmap.Decode(b);
            return bitmap;
        }

        /// <summary>
        /// 本方法会转换为 Bitmap
        /// </summary>
        /// <param name="base64"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static byte[] SollaRex_Base64_To_Byte(string base64, SKEncodedImageFormat format = SKEncodedImageFormat.Png)
        {
            using SKBitmap image = SollaRex_Base64_To_BitMap(base64, format);
            // The returned bytes use SollaRex_Bitmap_To_Byte's default PNG encoding, so format
            // affects only the intermediate round trip inside SollaRex_Base64_To_BitMap.
            if (image != null)
            {
                return SollaRex_Bitmap_To_Byte(image);
            }

            return null;
        }

        /// <summary>
        /// 本方法会转换为 byte
        /// </summary>
        /// <param name="base64"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static SKBitmap SollaRex_Base64_To_BitMap(string base64, SKEncodedImageFormat format = SKEncodedImageFormat.Png)
        {
            try
            {
                // Only these three data-URL prefixes are stripped; any other prefix stays in the
                // string, FromBase64String throws, and the catch below returns null.
                var base64Data = base64.Replace(@"data:image/octet-stream;base64,", "")
                  .Replace(@"data:image/png;base64,", "")
                  .Replace(@"data:image/jpg;base64,", "");

                byte[] buffer = Convert.FromBase64String(base64Data);
                using (MemoryStream mem = new MemoryStream(buffer))
                {
                    // Null when the bytes are not a decodable image, which falls through to the
                    // final null return.
                    using (SKBitmap image = SKBitmap.Decode(mem))
                    {
                        if (image != null)
                        {
                            var imageInfo = new SKImageInfo(image.Width, image.Height, image.ColorType, image.AlphaType);
                            using (var skImages = SKImage.FromBitmap(image))
                            {
                                // Re-encodes at quality 100 in the requested format and decodes
                                // that again, so the returned bitmap is a fresh object that the
                                // caller must dispose, independent of the one freed by the using
                                // block.
                                using (var skData = skImages.Encode(format, 100))
                                {
                                    return SKBitmap.Decode(skData);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception EX)
            {
                // Malformed base64 and a null input both end here and give null.
                SollaRexLogTools.E(@"SollaRex_Base64_To_Byte：", EX);
            }

            return null;
        }


        /// <summary>
        /// 将 SkiaSharp.SKBitmap 保存到文件
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="sSavePath"></param>
        /// <param name="format"></param>
        public static void SollaRex_Bitmap_Save_File(SKBitmap bitmap, String sSavePath, SKEncodedImageFormat format = SKEncodedImageFormat.Png)
        {
            // Unlike SollaRex_SaveBitmap, this encodes straight from the bitmap, without an
            // SKImage snapshot.
            using (var data = bitmap.Encode(format, 100))
            {
                using (var stream = File.Create(sSavePath))
                {
                    data.SaveTo(stream);
                }
            }
        }
    }
}
