/*
 * Resizes, crops, encodes and converts images with SkiaSharp. The two SollaRex_ResizeImage
 * overloads pack a file path or a byte array into SollaRex_Images_Opr_Para.
 * SollaRex_ResizeImage_True then decodes the source, computes the output size for the chosen
 * ResizeMode, draws into a new bitmap and writes it through SollaRex_SaveBitmap. The other static
 * helpers convert between bitmaps, byte arrays, streams, files and base64. They return null when a
 * file is missing or a base64 conversion fails.
 */
using SkiaSharp;
using System;
using System.IO;

namespace Us.Standard.UsTools.Core
{


    /// <summary>
    /// _isfromdata decides whether _data or _srcpath is the source; the other one is ignored.
    /// </summary>
    public class SollaRex_Images_Opr_Para
    {
        public string _srcpath { get; set; }

        public string _savepath { get; set; }

        public int _targetwidth { get; set; }
        public int _targetheight { get; set; }


        public ResizeMode _mode { get; set; }
        public SollaRex_ImageFormat _imgformat { get; set; }

        public bool _isfromdata { get; set; }



        public byte[] _data { get; set; }

        /// <summary>
        /// The defaults give a PNG scaled proportionally into 300 by 300.
        /// </summary>
        public SollaRex_Images_Opr_Para()
        {
            _imgformat = SollaRex_ImageFormat.Png;
            _mode = ResizeMode.ScaleProportional;
            _targetwidth = 300;
            _targetheight = 300;
        }

    }


    public class SollaRex_ImagesTools
    {

 

        public static bool SollaRex_ResizeImage(string _srcpath, String _savepath, int _targetwidth, int _targetheight, ResizeMode _mode, SollaRex_ImageFormat _imgformat)
        {

            SollaRex_Images_Opr_Para para = new SollaRex_Images_Opr_Para()
            {
                _imgformat = _imgformat,
                _mode = _mode,
                _savepath = _savepath,
                _srcpath = _srcpath,
                _targetheight = _targetheight,
                _targetwidth = _targetwidth,
                _isfromdata = false
            };

         

            return SollaRex_ResizeImage_True(para);
        }

        /// <summary>
        /// _srcpath stays null here because _isfromdata makes the bytes the source.
        /// </summary>
        public static bool SollaRex_ResizeImage(byte[] bytesrc, String _savepath, int _targetwidth, int _targetheight, ResizeMode _mode, SollaRex_ImageFormat _imgformat)
        {

            SollaRex_Images_Opr_Para para = new SollaRex_Images_Opr_Para()
            {
                _imgformat = _imgformat,
                _mode = _mode,
                _savepath = _savepath,
                _targetheight = _targetheight,
                _targetwidth = _targetwidth,
                 
                _isfromdata = true,
                _data = bytesrc
                
            };

            

            return SollaRex_ResizeImage_True(para);
        }




        public static bool SollaRex_ResizeImage_True(SollaRex_Images_Opr_Para para)
        {
            try
            {

                SKBitmap bitmap=null;
                if (para._isfromdata)
                {
                    bitmap = SollaRex_Byte_To_Bitmap(para._data);
                }
                else
                {
                     // If decoding yields null, the first use of its size throws into the catch,
                     // which logs and returns false.
                     bitmap = SKBitmap.Decode(para._srcpath);
                }
                // The source is disposed when this block is left, by any return or throw.
                using SKBitmap source = bitmap;

            
                // Placeholder size, overwritten by every mode that reaches the shared draw below.
                int newWidth = 100;
                int newHeight = 100;

                switch (para._mode)
                {
                    case ResizeMode.ScaleProportional:
                        float ratio = (float)bitmap.Width / bitmap.Height;
                        // The side that is longer for the target box is fitted to its target and
                        // the other follows the aspect: 800x600 into 300x300 gives 300x225, into
                        // 300x100 gives 133x100, and 600x800 gives 225x300. A source with the
                        // box's aspect takes the height branch.
                        if (ratio > (float)para._targetwidth / para._targetheight) // 比目标框更宽
                        {
                            newWidth = para._targetwidth;
                            newHeight = (int)(para._targetwidth / ratio);
                        }
                        else // 比目标框更高或相等
                        {
                            newWidth = (int)(para._targetheight * ratio);
                            newHeight = para._targetheight;
                        }
                        break;
                    case ResizeMode.ScaleToWidth:
                        newWidth = para._targetwidth;
                        // Height follows the source aspect, computed in float and then truncated:
                        // 800x600 at width 400 gives 600*400/800 = 300.
                        newHeight = (int)((float)bitmap.Height * para._targetwidth / bitmap.Width);
                        break;
                    case ResizeMode.ScaleToHeight:
                        // Width follows the aspect the same way, e.g. 800x600 at height 300 gives
                        // width 400.
                        newWidth = (int)((float)bitmap.Width * para._targetheight / bitmap.Height);
                        newHeight = para._targetheight;
                        break;
                    case ResizeMode.Crop:

                        float srcRatio = (float)bitmap.Width / bitmap.Height;
                        float dstRatio = (float)para._targetwidth / para._targetheight;
                        SKRect cropRect;
                        // The crop keeps the target aspect and is centered. 800x600 into 300x300
                        // has srcRatio 1.33 over dstRatio 1, so the crop is 600 wide at x = 100
                        // and spans columns 100 to 700.
                        if (srcRatio > dstRatio)
                        {
                            // 从中心裁剪
                            float cropWidth = bitmap.Height * dstRatio;
                            float x = (bitmap.Width - cropWidth) / 2;
                            cropRect = new SKRect(x, 0, x + cropWidth, bitmap.Height);
                        }
                        else
                        {
                            // 从中心裁剪
                            float cropHeight = bitmap.Width / dstRatio;
                            // Taller sources lose equal bands at top and bottom, e.g. 600x800 into
                            // 300x300 keeps rows 100 to 700.
                            float y = (bitmap.Height - cropHeight) / 2;
                            cropRect = new SKRect(0, y, bitmap.Width, y + cropHeight);
                        }
                        SKBitmap croppedBitmap = new SKBitmap(para._targetwidth, para._targetheight);
                        using (SKCanvas canvas = new SKCanvas(croppedBitmap))
                        {
                            // The crop rectangle is scaled into the full target, so the output is
                            // exactly _targetwidth by _targetheight.
                            canvas.DrawBitmap(bitmap, cropRect, new SKRect(0, 0, para._targetwidth, para._targetheight));
                        }
                        SollaRex_SaveBitmap(croppedBitmap, para._savepath, para._imgformat);
                        croppedBitmap.Dispose();

                        // Crop saves and returns on its own and never reaches the shared draw
                        // below.
                        return true;
                    default:
                        // An unrecognized mode saves nothing and returns false.
                        return false;
                }

                SKBitmap resizedBitmap = new SKBitmap(newWidth, newHeight);
                using (SKCanvas canvas = new SKCanvas(resizedBitmap))
                {
                    // The whole source is scaled into the new size; only Crop cuts anything off.
                    canvas.DrawBitmap(bitmap, new SKRect(0, 0, newWidth, newHeight));
                }
                SollaRex_SaveBitmap(resizedBitmap, para._savepath, para._imgformat);
                resizedBitmap.Dispose();

                return true;

            }
            catch (Exception e)
            {
                // Any failure, including decode or file errors, is logged and reported as false
                // instead of thrown.
                SollaRexLogTools.E("SollaRex_ResizeImage_True",e);
                return false;
            }


        }


        public static void SollaRex_SaveBitmap( SKBitmap bitmap, string filename, SollaRex_ImageFormat imgformat)
        {
            using (var image = SKImage.FromBitmap(bitmap))
            {
                // The SollaRex_ImageFormat value is used directly as the Skia encode format, at
                // quality 100.
                SKEncodedImageFormat format=  imgformat;
                using (var data = image.Encode(format, 100))
                using (var stream = File.Create(filename))
                {
                    data.SaveTo(stream);
                    return;
                }
            }
        }

        public static byte[] SollaRex_Bitmap_To_Byte(SKBitmap bitmap, SKEncodedImageFormat format = SKEncodedImageFormat.Png, int quality = 100)
        {
            using (var image = SKImage.FromBitmap(bitmap))
            using (var data = image.Encode(format, quality))
            {
               return data.ToArray();
            }
        }

        public static Stream SollaRex_Bitmap_To_Stream(SKBitmap bitmap, SKEncodedImageFormat format= SKEncodedImageFormat.Png, int quality =100)
        {
            using (var image = SKImage.FromBitmap(bitmap))
            using (var data = image.Encode(format, quality))
            {

                MemoryStream returnImage = new MemoryStream();
                data.SaveTo(returnImage);
                // The stream is rewound to 0 so it can be read at once, and the caller owns it.
                returnImage.Seek(0, SeekOrigin.Begin);
              return returnImage;
            }
        }


        /// <summary>
        /// 根据图片路径 返回 bytes
        /// </summary>
        /// <param name="sPath"></param>
        /// <returns></returns>
        public static byte[] SollaRex_ReadImage_FromPath(string sPath)
        {

            if (System.IO.File.Exists(sPath))
            {
                var data = System.IO.File.ReadAllBytes(sPath);
                return data;
            }

            // Returns null, not an empty array, when the file does not exist.
            return null;
        }

        /// <summary>
        /// 根据图片路径 返回 bitmap
        /// </summary>
        /// <param name="sPath"></param>
        /// <returns></returns>
        public static SKBitmap SollaRex_ReadImage_From_Path(string sPath)
        {

            if (System.IO.File.Exists(sPath))
            {
                return SKBitmap.Decode(sPath);


            }

            return null;
        }



        public static SKBitmap SollaRex_Byte_To_Bitmap( byte[] b)
        {
            SKBitmap bitmap = SKBitmap.Decode(b);
            return bitmap;
        }



        /// <summary>
        /// 将 base64 转换 成 byte
        /// </summary>
        /// <param name="base64"></param>
        /// <returns></returns>
        public static byte[] SollaRex_Base64_To_Byte(string base64, SKEncodedImageFormat format = SKEncodedImageFormat.Png)
        {
            // Encodes with the defaults of SollaRex_Bitmap_To_Byte, which are PNG at quality 100,
            // and gives null when the base64 could not become a bitmap.
            using SKBitmap bitmap = SollaRex_Base64_To_BitMap(base64, format);
            if (bitmap != null)
            {
                return SollaRex_Bitmap_To_Byte(bitmap);
            }

            return null;
        }

     

        public static SKBitmap SollaRex_Base64_To_BitMap(string base64, SKEncodedImageFormat format = SKEncodedImageFormat.Png)
        {
            try
            {


                // Only these three data-URL prefixes are stripped; a plain base64 string passes
                // through unchanged.
                string sBase64 = base64.Replace("data:image/octet-stream;base64,", "").Replace("data:image/png;base64,", "").Replace("data:image/jpg;base64,", "");

                // Invalid base64 throws a FormatException, which is logged and yields null.
                byte[] bytes = Convert.FromBase64String(sBase64);

                using (MemoryStream memoryStream = new MemoryStream(bytes))
                using (SKBitmap bitmap = SKBitmap.Decode(memoryStream))
                {
                    if (bitmap != null)
                    {
                        using (SKImage image = SKImage.FromBitmap(bitmap))
                        using (SKData data = image.Encode(format, 100))
                        {
                            // Re-encoding to the requested format and decoding again gives a new
                            // bitmap that is not disposed along with those in these using blocks.
                            return SKBitmap.Decode(data);
                        }
                    }
                }
            }
            catch (Exception e)
            {

                SollaRexLogTools.E("SollaRex_Base64_To_Byte：", e);
            }
            // This is also reached when the bytes do not decode as an image.
            return null;
        }

        public static void SollaRex_Bitmap_Save_File(SKBitmap bitmap, string sSavePath, SKEncodedImageFormat format = SKEncodedImageFormat.Png)
        {
            // File.Create makes a new file or overwrites an existing one; the bitmap is encoded in
            // the given format at quality 100.
            using (SKData encoded = bitmap.Encode(format, 100))// Encode the bitmap
            using (var stream = System.IO.File.Create(sSavePath))// Save to a file
            { 
               encoded.SaveTo(stream);
            }

        }




    }
}
