/*
 * Tests captcha drawing and the captcha store, where each code checks once. It also round-trips QR
 * and Code128 images through decoders, covers scan errors and resize modes, and converts between
 * bitmaps, bytes, streams, Base64 and files, all through SkiaSharp. The captcha store comes from
 * GetInstance and is shared between tests. Two tests reach its private "dict" field by reflection
 * to backdate expiry times, and the cleanup test empties it at the end. Picture() makes solid red
 * bitmaps, so pixel checks can compare against SKColors.Red.
 */
using SkiaSharp;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using Us.Standard.UsTools.Core;
using Xunit;
using ZXing;

namespace UsTools.Tests
{
    public class ImagingTests
    {
        private static string TempFile(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "ustools-tests");
            Directory.CreateDirectory(dir);
            // A GUID prefix keeps files from repeated or parallel tests apart inside the shared
            // folder.
            return Path.Combine(dir, Guid.NewGuid().ToString("N") + name);
        }

        private static string SavedPng(SKBitmap bitmap)
        {
            string path = TempFile(".png");
            SollaRex_ImagesTools.SollaRex_SaveBitmap(bitmap, path, SollaRex_ImageFormat.Png);
            return path;
        }

        private static SKBitmap Picture(int width, int height)
        {
            var bitmap = new SKBitmap(width, height);
            // The canvas is disposed before the bitmap is returned, so the red fill is finished
            // before anyone reads it.
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Red);
            }
            return bitmap;
        }

        [Fact]
        public void Captcha_image_carries_a_code_that_checks_once()
        {
            var run = new SollaRex_Captcha_Draw_Run { _codeLength = 4, _imageWidth = 120, _imageHeight = 40, _fontSize = 24 };
            // Returns PNG bytes and hands the code back through the out argument; the checks below
            // expect the run's width and height and a code of four characters from 2-9 and A-Y.
            byte[] png = SollaRex_CaptchaTools.Captcha_In(run, out string code);

            using (var image = SKBitmap.Decode(png))
            {
                Assert.Equal(120, image.Width);
                Assert.Equal(40, image.Height);
            }
            Assert.Matches("^[2-9A-Y]{4}$", code);
            // The drawn code is also stored on the run's config.
            Assert.Equal(code, run.config.sCode);

            var check = SollaRexCaptchaCheckTools.GetInstance();
            check.Add("drawn", code);
            // Checking trims spaces and ignores case. A successful check uses up the entry, so the
            // same correct code then gives Err.
            Assert.Equal(SollaRexCaptchaData_Return.OK, check.Check("drawn", " " + code.ToLower() + " "));
            Assert.Equal(SollaRexCaptchaData_Return.Err, check.Check("drawn", code));
        }

        [Fact]
        public void Captcha_check_refuses_wrong_unknown_and_expired_codes()
        {
            var check = SollaRexCaptchaCheckTools.GetInstance();
            Assert.Equal(SollaRexCaptchaData_Return.Err, check.Check("never-added", "ABCD"));
            Assert.Equal(SollaRexCaptchaData_Return.Err, check.Check(null, null));

            check.Add("wrong", "ABCD");
            Assert.Equal(SollaRexCaptchaData_Return.Err, check.Check("wrong", "ABCE"));
            // A wrong guess also removes the entry: the correct code given afterwards is refused.
            Assert.Equal(SollaRexCaptchaData_Return.Err, check.Check("wrong", "ABCD"));

            check.Add("expired", "ABCD");
            check.Add("expired-wrong", "ABCD");
            // Depends on a private instance field named "dict"; renaming that field breaks these
            // tests.
            var entries = (ConcurrentDictionary<string, SollaRexCaptchaData>)check.GetType()
                .GetField("dict", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(check);
            entries["expired"].dend = DateTime.Now.AddMinutes(-1);
            entries["expired-wrong"].dend = DateTime.Now.AddMinutes(-1);
            // An expired entry reports Expire only when the code is right; a wrong code gives Err,
            // so the code is compared before the expiry time.
            Assert.Equal(SollaRexCaptchaData_Return.Expire, check.Check("expired", "ABCD"));
            Assert.Equal(SollaRexCaptchaData_Return.Err, check.Check("expired-wrong", "ABCE"));

            check.Add("", "ABCD");
            // An empty key is never stored.
            Assert.False(entries.ContainsKey(""));
        }

        [Fact]
        public void Captcha_cleanup_drops_expired_entries_once_there_are_a_thousand()
        {
            var check = SollaRexCaptchaCheckTools.GetInstance();
            var entries = (ConcurrentDictionary<string, SollaRexCaptchaData>)check.GetType()
                .GetField("dict", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(check);
            check.Add("old", "ABCD");
            entries["old"].dend = DateTime.Now.AddMinutes(-1);
            check.ClearTimeOut();
            // With only a few entries, cleanup keeps even the expired "old".
            Assert.True(entries.ContainsKey("old"));

            for (int i = 0; i < 1000; i++)
            {
                check.Add("fresh" + i, "ABCD");
            }
            // After 1000 more entries, cleanup removes the expired "old" and keeps the fresh ones.
            check.ClearTimeOut();
            Assert.False(entries.ContainsKey("old"));
            Assert.True(entries.ContainsKey("fresh0"));
            // Empties the shared store so later tests do not inherit about a thousand entries.
            entries.Clear();
        }

        [Fact]
        public void Qr_codes_with_and_without_logo_read_back_from_files()
        {
            string logo = SavedPng(Picture(60, 60));
            // The same text is encoded with and without a 60x60 logo; both files must decode to
            // one QR_CODE result carrying the Chinese text unchanged.
            foreach (string path in new[] { SavedPng(SollaRex_QRTools.UsQrCode("Hello 二维码")), SavedPng(SollaRex_QRTools.UsQrCode("Hello 二维码", logo)) })
            {
                ScanAPIResult scan = SollaRex_QrCodeReadTools.SollaRex_ScanImage(path);
                Assert.Equal(0, scan.result);
                Assert.Equal("Hello 二维码", Assert.Single(scan.data).Text);
                Assert.Equal("QR_CODE", scan.data[0].Format);
            }

            using (Stream stream = SollaRex_QRTools.UsQrCode_Stream("stream"))
            {
                Assert.Equal("stream", SollaRex_QrCodeReadTools.SollaRex_ScanImage(stream).data[0].Text);
            }
        }

        [Fact]
        public void Code128_decodes_to_its_input()
        {
            // The barcode is rendered to bytes and decoded back into a bitmap.
            using (SKBitmap bitmap = SollaRex_ImagesTools.SollaRex_Byte_To_Bitmap(SollaRex_QRTools.UsCode128_byte("ABC-12345", false, 60, 300)))
            {
                // Builds a Gray8 buffer from the red channel of each pixel, row by row, so index y
                // * width + x matches the layout RGBLuminanceSource expects.
                byte[] gray = new byte[bitmap.Width * bitmap.Height];
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        gray[y * bitmap.Width + x] = bitmap.GetPixel(x, y).Red;
                    }
                }
                var reader = new BarcodeReaderGeneric();
                reader.Options.PossibleFormats = new[] { BarcodeFormat.CODE_128 };
                Result result = reader.Decode(new RGBLuminanceSource(gray, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.Gray8));
                Assert.Equal("ABC-12345", result.Text);
            }
        }

        [Fact]
        public void Scan_reports_empty_missing_undecodable_and_codeless_images()
        {
            // An empty path gives -1, and a missing path gives a message ending with that path.
            Assert.Equal(-1, SollaRex_QrCodeReadTools.SollaRex_ScanImage("").result);
            Assert.Equal("文件不存在: /no/such/image.png", SollaRex_QrCodeReadTools.SollaRex_ScanImage("/no/such/image.png").msg);

            string text = TempFile(".png");
            File.WriteAllText(text, "not an image");
            // A file that exists but is not an image gets its own decode-failure message.
            Assert.Equal("无法解码图像文件", SollaRex_QrCodeReadTools.SollaRex_ScanImage(text).msg);

            // An image with no code in it is not an error: result 0 with an empty list.
            ScanAPIResult blank = SollaRex_QrCodeReadTools.SollaRex_ScanImage(SavedPng(Picture(100, 100)));
            Assert.Equal(0, blank.result);
            Assert.Empty(blank.data);
        }

        [Fact]
        public void Image_is_resized_converted_and_read_back()
        {
            string source = SavedPng(Picture(800, 600));
            string small = TempFile(".png");
            // 800x600 fit proportionally into 300x300 scales by 300/800 = 0.375, giving 300x225.
            Assert.True(SollaRex_ImagesTools.SollaRex_ResizeImage(source, small, 300, 300, ResizeMode.ScaleProportional, SollaRex_ImageFormat.Png));

            SKBitmap read = SollaRex_ImagesTools.SollaRex_ReadImage_From_Path(small);
            Assert.Equal((300, 225), (read.Width, read.Height));
            string wide = TempFile(".png");
            // Fitting into 300x100 uses the smaller factor, 100/600: 800/6 = 133.3, truncated to
            // 133, gives 133x100.
            Assert.True(SollaRex_ImagesTools.SollaRex_ResizeImage(source, wide, 300, 100, ResizeMode.ScaleProportional, SollaRex_ImageFormat.Png));
            Assert.Equal((133, 100), (SKBitmap.Decode(wide).Width, SKBitmap.Decode(wide).Height));
            byte[] bytes = SollaRex_ImagesTools.SollaRex_Bitmap_To_Byte(read);
            // ReadImage_FromPath returns bytes while ReadImage_From_Path returns a bitmap. The
            // bottom-right pixel (299, 224) must still be red after the resize.
            Assert.Equal(SKColors.Red, SollaRex_ImagesTools.SollaRex_Byte_To_Bitmap(SollaRex_ImagesTools.SollaRex_ReadImage_FromPath(small)).GetPixel(299, 224));
            // The byte form and the stream form of the same bitmap have equal length.
            Assert.Equal(bytes.Length, SollaRex_ImagesTools.SollaRex_Bitmap_To_Stream(read).Length);

            // A data-URL prefix before the Base64 text is accepted.
            SKBitmap back = SollaRex_ImagesTools.SollaRex_Base64_To_BitMap("data:image/png;base64," + Convert.ToBase64String(bytes));
            Assert.Equal(SKColors.Red, back.GetPixel(10, 10));
            string copy = TempFile(".png");
            SollaRex_ImagesTools.SollaRex_Bitmap_Save_File(SollaRex_ImagesTools.SollaRex_Byte_To_Bitmap(SollaRex_ImagesTools.SollaRex_Base64_To_Byte(Convert.ToBase64String(bytes))), copy);
            Assert.Equal(300, SKBitmap.Decode(copy).Width);
        }

        [Theory]
        [InlineData(600, 800, ResizeMode.ScaleProportional, 225, 300)]
        [InlineData(600, 800, ResizeMode.ScaleToWidth, 400, 533)]
        [InlineData(800, 600, ResizeMode.ScaleToHeight, 400, 300)]
        [InlineData(800, 600, ResizeMode.Crop, 300, 300)]
        public void Resize_modes_give_their_sizes(int width, int height, ResizeMode mode, int newWidth, int newHeight)
        {
            string saved = TempFile(".png");
            byte[] source = SollaRex_ImagesTools.SollaRex_Bitmap_To_Byte(Picture(width, height));
            // The target width is 400 only for ScaleToWidth and 300 otherwise. For example,
            // 600x800 scaled to width 400 has factor 2/3, so the height is 533.
            Assert.True(SollaRex_ImagesTools.SollaRex_ResizeImage(source, saved, mode == ResizeMode.ScaleToWidth ? 400 : 300, 300, mode, SollaRex_ImageFormat.Png));
            SKBitmap result = SKBitmap.Decode(saved);
            Assert.Equal((newWidth, newHeight), (result.Width, result.Height));
        }

        [Fact]
        public void Image_errors_give_false_or_null()
        {
            // Errors come back as false or null instead of exceptions: a missing source, an
            // undefined mode value (99), missing read paths and bad Base64.
            Assert.False(SollaRex_ImagesTools.SollaRex_ResizeImage("/no/such.png", TempFile(".png"), 10, 10, ResizeMode.Crop, SollaRex_ImageFormat.Png));
            Assert.False(SollaRex_ImagesTools.SollaRex_ResizeImage(SollaRex_ImagesTools.SollaRex_Bitmap_To_Byte(Picture(4, 4)), TempFile(".png"), 10, 10, (ResizeMode)99, SollaRex_ImageFormat.Png));
            Assert.Null(SollaRex_ImagesTools.SollaRex_ReadImage_FromPath("/no/such.png"));
            Assert.Null(SollaRex_ImagesTools.SollaRex_ReadImage_From_Path("/no/such.png"));
            Assert.Null(SollaRex_ImagesTools.SollaRex_Base64_To_Byte("not base64!"));
        }

        [Fact]
        public void Saving_over_a_larger_file_leaves_only_the_new_image()
        {
            string path = TempFile(".png");
            File.WriteAllBytes(path, new byte[100000]);
            SollaRex_ImagesTools.SollaRex_SaveBitmap(Picture(10, 10), path, SollaRex_ImageFormat.Png);
            // The file ends up exactly the size of a fresh 10x10 PNG, so nothing from the 100000
            // zero bytes is left past the new data.
            Assert.Equal(SollaRex_ImagesTools.SollaRex_Bitmap_To_Byte(Picture(10, 10)).Length, new FileInfo(path).Length);
        }
    }
}
