/*
 * Replacement for ZXing.SkiaSharp's SKBitmapLuminanceSource (package not served by our registry):
 * the grey level of each pixel of an SKBitmap, transparent pixels taken as over white.
 */
using SkiaSharp;

namespace ZXing.SkiaSharp
{
    public class SKBitmapLuminanceSource : BaseLuminanceSource
    {
        public SKBitmapLuminanceSource(SKBitmap bitmap)
            : base(bitmap.Width, bitmap.Height)
        {
            SKColor[] pixels = bitmap.Pixels;
            for (int i = 0; i < pixels.Length; i++)
            {
                SKColor c = pixels[i];
                int grey = (c.Red * 299 + c.Green * 587 + c.Blue * 114) / 1000;
                luminances[i] = (byte)((grey * c.Alpha + 255 * (255 - c.Alpha)) / 255);
            }
        }

        protected SKBitmapLuminanceSource(byte[] luminances, int width, int height)
            : base(luminances, width, height)
        {
        }

        protected override LuminanceSource CreateLuminanceSource(byte[] newLuminances, int width, int height)
        {
            return new SKBitmapLuminanceSource(newLuminances, width, height);
        }
    }
}
