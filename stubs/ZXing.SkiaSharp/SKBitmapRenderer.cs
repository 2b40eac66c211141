/*
 * Replacement for ZXing.SkiaSharp's SKBitmapRenderer (package not served by our registry):
 * draws a BitMatrix as black modules on white, with the content as text under a 1D code
 * unless the options ask for the pure barcode.
 */
using SkiaSharp;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing.SkiaSharp.Rendering
{
    public class SKBitmapRenderer : IBarcodeRenderer<SKBitmap>
    {
        public float TextSize { get; set; } = 10;

        public SKBitmap Render(BitMatrix matrix, BarcodeFormat format, string content)
        {
            return Render(matrix, format, content, new EncodingOptions());
        }

        public SKBitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            bool withText = !options.PureBarcode && !string.IsNullOrEmpty(content)
                && (format & BarcodeFormat.All_1D) != 0;
            int textHeight = withText ? (int)(TextSize + 4) : 0;
            int barHeight = System.Math.Max(1, matrix.Height - textHeight);

            var bitmap = new SKBitmap(matrix.Width, matrix.Height);
            using (var canvas = new SKCanvas(bitmap))
            using (var black = new SKPaint { Color = SKColors.Black })
            {
                // The colours are fixed here, black modules on a white ground, unlike
                // ZXing.SkiaSharp's renderer, which takes them from its Foreground and Background
                // properties.
                canvas.Clear(SKColors.White);
                for (int y = 0; y < barHeight; y++)
                {
                    for (int x = 0; x < matrix.Width; x++)
                    {
                        if (matrix[x, y])
                        {
                            canvas.DrawRect(x, y, 1, 1, black);
                        }
                    }
                }
                if (withText)
                {
                    using (var font = new SKFont(SKTypeface.Default, TextSize))
                    {
                        canvas.DrawText(content, matrix.Width / 2f, matrix.Height - 2, SKTextAlign.Center, font, black);
                    }
                }
            }
            return bitmap;
        }
    }
}
