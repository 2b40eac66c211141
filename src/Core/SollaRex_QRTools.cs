/*
 * Draws CODE_128 barcodes and QR codes as SkiaSharp bitmaps using ZXing. Stream and byte[]
 * variants pass the bitmap to SollaRex_ImagesTools for PNG encoding. For the barcode, a ZXing
 * renderer draws the image. For the QR code, the code takes ZXing's bit matrix, paints each pixel
 * itself and can overlay a logo file at the centre. QR generation logs any exception through
 * SollaRexFileLogTools and returns null instead of throwing.
 */
using SkiaSharp;
using System;
using System.IO;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;
using ZXing.SkiaSharp;
using ZXing.SkiaSharp.Rendering;

namespace Us.Standard.UsTools.Core
{
	public class SollaRex_QRTools
	{
		/// <summary>
		/// Prefixed to the method name to label log entries, e.g. "SollaRex_QRToolsUsQrCode".
		/// </summary>
		private static string MName = "SollaRex_QRTools";

		private static Type Renderer { get; set; } = null;
		
		/// <summary>
		/// 生成一维码图
		/// </summary>
		/// <param name="sCode">要生成的信息</param>
		/// <param name="PureBarcode">条码可读</param>
		/// <param name="iHeight">生成图片的高度</param>
		/// <param name="iWidth">生成图片的宽度</param>
		/// <returns>条形码图片</returns>
		public static SKBitmap UsCode128(string sCode, bool PureBarcode = false, int iHeight = 40, int iWidth = 200)
		{
			// Margin 0 leaves no quiet zone around the bars. With PureBarcode false, ZXing prints
			// the encoded text under them at text size 14.
			var writer = new BarcodeWriter<SKBitmap>
			{
				Format = BarcodeFormat.CODE_128,
				Options = new EncodingOptions
				{
					Width = iWidth,
					Height = iHeight,
					Margin = 0,
					PureBarcode = PureBarcode,
					NoPadding = false,
				},
				Renderer = new SKBitmapRenderer { TextSize = 14 }
			};
			// Unlike UsQrCode, failures here are not caught; they reach the caller, including
			// callers of the Stream and byte[] wrappers.
			var bit = writer.Write(sCode);
			return bit;
		}
		/// <summary>
		/// 生成一维码图-stream处理
		/// </summary>
		/// <param name="sCode"></param>
		/// <param name="PureBarcode"></param>
		/// <param name="iHeight"></param>
		/// <param name="iWidth"></param>
		/// <returns></returns>
		public static Stream UsCode128_Stream(string sCode, bool PureBarcode = false, int iHeight = 40, int iWidth = 200)
		{
			var bit = UsCode128(sCode, PureBarcode, iHeight, iWidth);
			// The barcode is always encoded as PNG.
			return SollaRex_ImagesTools.SollaRex_Bitmap_To_Stream(bit, SKEncodedImageFormat.Png);
		}
		/// <summary>
		/// 生成一维码图-byte[]处理
		/// </summary>
		/// <param name="sCode"></param>
		/// <param name="PureBarcode"></param>
		/// <param name="iHeight"></param>
		/// <param name="iWidth"></param>
		/// <returns></returns>
		public static byte[] UsCode128_byte(string sCode, bool PureBarcode = false, int iHeight = 40, int iWidth = 200)
		{
			var bit = UsCode128(sCode, PureBarcode, iHeight, iWidth);
			return SollaRex_ImagesTools.SollaRex_Bitmap_To_Byte(bit, SKEncodedImageFormat.Png);
		}

		/// <summary>
		/// 生成二维码（支持中心logo）
		/// </summary>
		/// <param name="sCode"></param>
		/// <param name="sLogo"></param>
		/// <param name="iHeight"></param>
		/// <param name="iWidth"></param>
		/// <returns></returns>
		public static SKBitmap UsQrCode(string sCode, string sLogo = "", int iHeight = 300, int iWidth = 300)
		{
			try
			{
				// ZXing配置 - 使用最简单的设置确保最大兼容性
				var writer = new BarcodeWriter
				{
					Format = BarcodeFormat.QR_CODE,
					Options = new EncodingOptions
					{
						Width = iWidth,
						Height = iHeight,
						Margin = 1
					}
				};
				
				// 添加字符编码设置
				writer.Options.Hints.Add(EncodeHintType.CHARACTER_SET, "UTF-8");
				
				// 直接生成位矩阵，不依赖Renderer
				var bitMatrix = writer.Encode(sCode);

				// 创建SKBitmap
				var bitmap = new SKBitmap(iWidth, iHeight, false);
				// Each bitmap pixel copies one bit-matrix cell, black when set and white when
				// clear, over exactly the requested width and height. A 300 by 300 code means
				// 90,000 SetPixel calls.
				for (int y = 0; y < iHeight; y++)
				{
					for (int x = 0; x < iWidth; x++)
					{
						var color = bitMatrix[x, y] ? SKColors.Black : SKColors.White;
						bitmap.SetPixel(x, y, color);
					}
				}

				// 添加logo（如果提供）
				if (!string.IsNullOrEmpty(sLogo) && File.Exists(sLogo))
				{
					// An empty logo path, or one naming no existing file, skips the overlay and
					// returns the plain code.
					using (var canvas = new SKCanvas(bitmap))
					{
						// The logo is drawn square and centred: at 300 by 300, logoSize is 50 and
						// the logo covers 125 to 175 on both axes. Only the width sets its size,
						// so a non-square code still gets a square logo.
						var logoSize = iWidth / 6; // logo大小为二维码的1/6
						var xPos = (iWidth - logoSize) / 2;
						var yPos = (iHeight - logoSize) / 2;

						using (var logoBitmap = SKBitmap.Decode(sLogo))
						{
							using var logoPaint = new SKPaint
							{
								IsAntialias = true
							};

							var destRect = new SKRect(xPos, yPos, xPos + logoSize, yPos + logoSize);
							using var logoImage = SKImage.FromBitmap(logoBitmap);
							// Mitchell cubic resampling scales the decoded logo from whatever size
							// the file has into the target square.
							canvas.DrawImage(logoImage, destRect, new SKSamplingOptions(SKCubicResampler.Mitchell), logoPaint);
						}
					}
				}

				return bitmap;
			}
			catch (Exception ex)
			{
				// After logging, null is returned, so callers must handle a null bitmap.
				SollaRexFileLogTools.AddLog(MName + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
				return null;
			}
		}
		/// <summary>
		/// 生成二维码-stream处理
		/// </summary>
		/// <param name="sCode"></param>
		/// <param name="sLogo"></param>
		/// <param name="isAddWhite"></param>
		/// <param name="iHeight"></param>
		/// <param name="iWidth"></param>
		/// <returns></returns>
		public static Stream UsQrCode_Stream(string sCode, string sLogo = "", bool isAddWhite = false, int iHeight = 300, int iWidth = 300)
		{
			// The bitmap from UsQrCode, null if generation failed, goes straight to the PNG
			// encoder.
			var bitmap = UsQrCode(sCode, sLogo, iHeight, iWidth);
			return SollaRex_ImagesTools.SollaRex_Bitmap_To_Stream(bitmap, SKEncodedImageFormat.Png);
		}
		/// <summary>
		/// 生成二维码-byte[]处理
		/// </summary>
		/// <param name="sCode"></param>
		/// <param name="sLogo"></param>
		/// <param name="isAddWhite"></param>
		/// <param name="iHeight"></param>
		/// <param name="iWidth"></param>
		/// <returns></returns>
		public static byte[] UsQrCode_byte(string sCode, string sLogo = "", bool isAddWhite = false, int iHeight = 300, int iWidth = 300)
		{
			// Unlike the Stream variant, this one also catches failures during PNG encoding, logs
			// them and returns null.
			try
			{
				var bitmap = UsQrCode(sCode, sLogo, iHeight, iWidth);
				return SollaRex_ImagesTools.SollaRex_Bitmap_To_Byte(bitmap, SKEncodedImageFormat.Png);
			}
			catch (Exception ex)
			{
				SollaRexFileLogTools.AddLog(MName + System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
				return null;
			}
		}
	}
}
