/*
 * Replacement for ZXing.SkiaSharp's BarcodeReader (package not served by our registry):
 * ZXing.Net's generic reader fed by the SKBitmap luminance source of this folder.
 */
using SkiaSharp;

namespace ZXing.SkiaSharp
{
    public class BarcodeReader : BarcodeReader<SKBitmap>
    {
        public BarcodeReader()
            : base(bitmap => new SKBitmapLuminanceSource(bitmap))
        {
        }
    }
}
