/*
 * Captcha drawing settings in two types. SollaRex_Captcha_Draw_Run carries the caller's size, font
 * and noise options. SollaRex_Captcha_Draw_Config carries the colors, fonts, character set and
 * generated code, which SollaRex_CaptchaTools.Captcha_In fills in and stores back on the run
 * object.
 */
using SkiaSharp;

namespace Us.Standard.UsTools.Core
{
    public class SollaRex_Captcha_Draw_Run
    {

        public int _codeLength { get; set; }

        public int _imageWidth { get; set; }



        public int _imageHeight { get; set; }

        public int _fontSize { get; set; }

        public int _iLeftSpace { get; set; }

        public bool _isDrawLine { get; set; }

        public int _DrawLineCount { get; set; }

        public bool _isDrawPixel { get; set; }

        public int _DrawPixelCount { get; set; }

        public SollaRex_Captcha_Draw_Config config { get; set; }



        /// <summary>
        /// Only noise and spacing get defaults; code length, width, height and font size stay 0 and
        /// must be set before drawing.
        /// </summary>
        public SollaRex_Captcha_Draw_Run()
        {
            _isDrawLine = true;
            _DrawLineCount = 5;
            _isDrawPixel = true;
            _DrawPixelCount = 50;
            _iLeftSpace = 5;
            config = new SollaRex_Captcha_Draw_Config();

        }
    }

    public class SollaRex_Captcha_Draw_Config
    {
        public SKColor[] oColors { get; set; }
        public string[] oFontNames { get; set; }
        public char[] oCharacter { get; set; }
        public string sCode { get; set; }
        public int iLeftSpace { get; set; }


    }
}
