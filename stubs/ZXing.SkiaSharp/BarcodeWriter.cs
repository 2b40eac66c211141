/*
 * Replacement for ZXing.SkiaSharp's BarcodeWriter (package not served by our registry):
 * ZXing.Net's generic writer with the SKBitmap renderer of this folder.
 */
using SkiaSharp;
using ZXing.SkiaSharp.Rendering;

namespace ZXing.SkiaSharp
{
    public class BarcodeWriter : BarcodeWriter<SKBitmap>
    {
        public BarcodeWriter()
        {
            Renderer = new SKBitmapRenderer();
        }
    }
}
