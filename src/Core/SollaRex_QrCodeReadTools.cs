/*
 * Finds QR codes in an image given as a file path or a stream. It reports them in a ScanAPIResult
 * whose data list holds each decoded text, format and set of points. The path overload checks the
 * path, opens the file and delegates to the stream overload. That overload decodes the image with
 * SkiaSharp and scans it with a ZXing reader limited to QR codes. Each fallback runs only while
 * nothing has been found: first a grayscale copy, then the four quadrants of the original.
 * Failures set result to -1 with a message, while errors inside the fallbacks are swallowed and
 * only yield no results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;
using ZXing.SkiaSharp;
using SkiaSharp;

namespace Us.Standard.UsTools.Core
{
    public static class SollaRex_QrCodeReadTools
    {
        /// <summary>
        /// 读取图片中的二维码
        /// </summary>
        /// <param name="imagePath">图片路径</param>
        /// <param name="tryHarder">是否启用更强识别模式</param>
        /// <returns>识别结果</returns>
        public static ScanAPIResult SollaRex_ScanImage(string imagePath, bool tryHarder = true)
        {
            ScanAPIResult result = new ScanAPIResult();
            
            if (string.IsNullOrEmpty(imagePath))
            {
                // -1 marks failure here and in the stream overload, and the message says which
                // check failed.
                result.result = -1;
                result.msg = "图片路径不能为空";
                return result;
            }
            
            if (!File.Exists(imagePath))
            {
                result.result = -1;
                result.msg = "文件不存在: " + imagePath;
                return result;
            }
            
            // The file is opened read-only and disposed once the stream overload returns, since
            // that overload decodes the whole image before returning.
            using (var stream = new FileStream(imagePath, FileMode.Open, FileAccess.Read))
            {
                return SollaRex_ScanImage(stream, tryHarder);
            }
        }
        
        /// <summary>
        /// 从流中读取二维码
        /// </summary>
        /// <param name="stream">图像文件流</param>
        /// <param name="tryHarder">是否启用更强识别模式</param>
        /// <returns>识别结果</returns>
        public static ScanAPIResult SollaRex_ScanImage(Stream stream, bool tryHarder = true)
        {
            ScanAPIResult result = new ScanAPIResult();
            var qrCodeResults = new List<SollaRex_QrCodeResult>();
            // The data list is attached before any work, so every return, including failures,
            // carries a non-null list that later steps fill in place.
            result.data = qrCodeResults;
            
            try
            {
                // 使用SkiaSharp加载图像
                using (var skBitmap = SKBitmap.Decode(stream))
                {
                    // SKBitmap.Decode yields null for data it cannot decode, which is reported
                    // here instead of being passed to ZXing.
                    if (skBitmap == null)
                    {
                        result.result = -1;
                        result.msg = "无法解码图像文件";
                        return result;
                    }
                    
                    // 使用ZXing.SkiaSharp BarcodeReader解码
                    var reader = new BarcodeReader
                    {
                        Options = new DecodingOptions
                        {
                            PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE },
                            TryHarder = tryHarder,
                            CharacterSet = "UTF-8",
                            TryInverted = true,
                            PureBarcode = false
                        },
                        AutoRotate = true
                    };
                    
                    // DecodeMultiple can return null when nothing is found, hence the null check.
                    // TryInverted also tries light-on-dark codes, and AutoRotate also tries
                    // rotated ones.
                    var decodingResults = reader.DecodeMultiple(skBitmap);
                    
                    if (decodingResults != null)
                    {
                        foreach (var decodeResult in decodingResults)
                        {
                            // Entries without text are dropped, so data lists only codes with
                            // content.
                            if (decodeResult != null && !string.IsNullOrEmpty(decodeResult.Text))
                            {
                                qrCodeResults.Add(new SollaRex_QrCodeResult
                                {
                                    Text = decodeResult.Text,
                                    Format = decodeResult.BarcodeFormat.ToString(),
                                    Points = decodeResult.ResultPoints
                                });
                            }
                        }
                    }
                    
                    // 如果没有识别到，尝试更强的识别模式
                    if (qrCodeResults.Count == 0)
                    {
                        // The fallback reuses the same reader and therefore the same options.
                        var enhancedResults = SollaRex_ScanImage_Enhanced(skBitmap, reader);
                        qrCodeResults.AddRange(enhancedResults);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from decoding end the scan with -1 and the exception message, and the
                // data list stays attached.
                result.result = -1;
                result.msg = "处理图像时发生错误: " + ex.Message;
                return result;
            }
            
            // Success does not set result or msg here. An image with no QR code returns with those
            // left as constructed and an empty data list.
            return result;
        }

        /// <summary>
        /// 增强模式识别二维码
        /// </summary>
        private static List<SollaRex_QrCodeResult> SollaRex_ScanImage_Enhanced(SKBitmap skBitmap, BarcodeReader reader)
        {
            // Any exception in preprocessing or decoding is swallowed, and whatever was collected
            // so far is returned, often an empty list.
            var results = new List<SollaRex_QrCodeResult>();
            
            try
            {
                // 创建增强的图像处理版本
                using (var enhancedBitmap = PreprocessImage(skBitmap))
                {
                    // The grayscale copy is scanned before any cropping is tried.
                    var decodingResults = reader.DecodeMultiple(enhancedBitmap);
                    if (decodingResults != null)
                    {
                        foreach (var decodeResult in decodingResults)
                        {
                            if (decodeResult != null && !string.IsNullOrEmpty(decodeResult.Text))
                            {
                                results.Add(new SollaRex_QrCodeResult
                                {
                                    Text = decodeResult.Text,
                                    Format = decodeResult.BarcodeFormat.ToString(),
                                    Points = decodeResult.ResultPoints
                                });
                            }
                        }
                    }
                    
                    // 如果还没有识别到，尝试不同区域
                    if (results.Count == 0)
                    {
                        // Quadrants are cut from the original colour bitmap, not from the
                        // grayscale copy.
                        var regionResults = TryDifferentRegions(skBitmap, reader);
                        results.AddRange(regionResults);
                    }
                }
            }
            catch
            {
                // 忽略增强模式中的错误
            }
            
            return results;
        }
        
        /// <summary>
        /// 预处理图像以提高识别率
        /// </summary>
        private static SKBitmap PreprocessImage(SKBitmap originalBitmap)
        {
            // 创建灰度图像
            var processedBitmap = new SKBitmap(originalBitmap.Width, originalBitmap.Height, false);
            
            // The caller owns the returned bitmap and must dispose it; SollaRex_ScanImage_Enhanced does
            // this with a using block.
            using (var canvas = new SKCanvas(processedBitmap))
            {
                using (var paint = new SKPaint())
                {
                    // 应用颜色矩阵转换为灰度
                    var colorMatrix = new float[]
                    {
                        0.299f, 0.587f, 0.114f, 0, 0,
                        0.299f, 0.587f, 0.114f, 0, 0,
                        0.299f, 0.587f, 0.114f, 0, 0,
                        0, 0, 0, 1, 0
                    };
                    
                    paint.ColorFilter = SKColorFilter.CreateColorMatrix(colorMatrix);
                    
                    // The original is drawn unscaled at the origin into a bitmap of the same size,
                    // so coordinates match the input.
                    canvas.DrawBitmap(originalBitmap, 0, 0, paint);
                }
            }
            
            return processedBitmap;
        }
        
        /// <summary>
        /// 尝试不同区域识别
        /// </summary>
        private static List<SollaRex_QrCodeResult> TryDifferentRegions(SKBitmap skBitmap, BarcodeReader reader)
        {
            var results = new List<SollaRex_QrCodeResult>();
            int width = skBitmap.Width;
            // Quadrant sizes use integer halves, so for an odd size the last column or row is left
            // out: with a width of 101 the halves are 50 wide and column 100 is not scanned.
            int height = skBitmap.Height;
            
            // 尝试不同的区域（四个象限）
            var regions = new[]
            {
                SKRect.Create(0, 0, width / 2, height / 2),          // 左上
                SKRect.Create(width / 2, 0, width / 2, height / 2),    // 右上
                SKRect.Create(0, height / 2, width / 2, height / 2),    // 左下
                SKRect.Create(width / 2, height / 2, width / 2, height / 2)  // 右下
            };
            
            foreach (var region in regions)
            {
                // A failure in one quadrant is swallowed, and the remaining quadrants are still
                // tried.
                try
                {
                    // Each quadrant is copied 1:1 into its own bitmap. Positions in Points are
                    // therefore relative to that quadrant's top-left corner, not to the full
                    // image.
                    using (var subBitmap = new SKBitmap((int)region.Width, (int)region.Height, false))
                    {
                        using (var canvas = new SKCanvas(subBitmap))
                        {
                            canvas.DrawBitmap(skBitmap, region, new SKRect(0, 0, subBitmap.Width, subBitmap.Height));
                            
                            // Decoding runs inside the canvas scope after the copy is drawn, with
                            // the same reader options as the full-image pass.
                            var decodingResults = reader.DecodeMultiple(subBitmap);
                            if (decodingResults != null)
                            {
                                foreach (var decodeResult in decodingResults)
                                {
                                    if (decodeResult != null && !string.IsNullOrEmpty(decodeResult.Text))
                                    {
                                        results.Add(new SollaRex_QrCodeResult
                                        {
                                            Text = decodeResult.Text,
                                            Format = decodeResult.BarcodeFormat.ToString(),
                                            Points = decodeResult.ResultPoints
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // 忽略单个区域处理错误
                }
            }
            
            // Codes from all four quadrants are gathered into one list.
            return results;
        }
    }
    
    /// <summary>
    /// API返回的扫描结果包装类
    /// </summary>
    public class ScanAPIResult : Us.Core.FrameWork.ResultBasic
    {
	    /// <summary>
	    /// Holds the decoded codes in the order found; the list is empty, not null, when nothing
	    /// was recognised.
	    /// </summary>
	    public List<SollaRex_QrCodeResult> data { get; set; }
    }
}
