/*
 * Draws a PNG captcha with SkiaSharp. Captcha_In first builds a fresh config (palette, installed
 * font names, a 27-character alphabet and a random code) and stores it on the run object. It then
 * draws each character with its own color, tilt and jitter, adds optional lines and unconditional
 * noise points, and returns the encoded bytes with the code as an out value. Code characters come
 * from RandomNumberGenerator; colors, fonts and positions use the thread-safe Random.Shared.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace Us.Standard.UsTools.Core
{
   

    public class SollaRex_CaptchaTools
    {
        private static Random rand = Random.Shared;

        /// <summary>
        /// Picks iLength characters with replacement from the alphabet, so iLength 0 gives an empty
        /// code and repeats are allowed.
        /// </summary>
        private static SollaRex_Captcha_Draw_Config Captcha_GetConfig(int iLength)
        {

            SKColor[] aColor = new SKColor[] {
                                          new SKColor(118, 199, 192),
                                          new SKColor(97, 216, 206),
                                          new SKColor(84, 176, 168),
                                          new SKColor(117, 226, 217),
                                          new SKColor(43, 205, 191),
                                          SKColors.Red,
                                          SKColors.Blue,
                                          SKColors.Green,
                                          SKColors.Orange};

            // Font names come from GetCapFont and are queried again on every call.
            string[] aFontNames = GetCapFont().ToArray();

            char[] aCharacter = new char[]{ '2', '3', '4', '5', '6', '8', '9', 'A', 'B',
                    'C', 'D', 'E', 'F', 'G', 'H', 'J', 'K', 'L', 'M', 'N', 'P', 'R', 'S',
                    'T', 'W', 'X', 'Y' };
            SollaRex_Captcha_Draw_Config oRes = new SollaRex_Captcha_Draw_Config();
            oRes.oColors = aColor;
            oRes.oFontNames = aFontNames;
            oRes.oCharacter = aCharacter;
            int i = 0;
            string sCode = "";
            for (i = 0; i <= iLength - 1; i = i + 1)
            {
                sCode += oRes.oCharacter[RandomNumberGenerator.GetInt32(oRes.oCharacter.Length)];
            }
            oRes.sCode = sCode;
            oRes.iLeftSpace = 5;
            return oRes;
        }

        public static byte[] Captcha_In(SollaRex_Captcha_Draw_Run rcnf, out string code)
        {

            SollaRex_Captcha_Draw_Config oConfig = Captcha_GetConfig(rcnf._codeLength);
            // This must come before any drawing, because GetRandomColor reads rcnf.config.oColors.
            rcnf.config = oConfig;


            string _code = oConfig.sCode;
            code = _code;

            using (var bitmap = new SKBitmap(rcnf._imageWidth, rcnf._imageHeight))
            {
                using (var canvas = new SKCanvas(bitmap))
                {
                    canvas.Clear(SKColors.White);
                    // One typeface, chosen at random from the found names, is used for every
                    // character of an image.
                    using var skFont = new SKFont(SKTypeface.FromFamilyName(oConfig.oFontNames[rand.Next(oConfig.oFontNames.Length)], SKFontStyle.Normal), rcnf._fontSize);
                    using var paint = new SKPaint
                    {
                        IsAntialias = true,
                        Color = GetRandomColor(rcnf, rand)
                    };
                    var metrics = skFont.Metrics;
                    // Skia ascent is negative, so this centers the text box vertically: with
                    // height 40, ascent -18 and descent 5, the baseline is (40+5+18)/2-5 = 26.5,
                    // leaving 8.5 pixels above and below.
                    float baseline = ((rcnf._imageHeight + metrics.Descent - metrics.Ascent) / 2) - metrics.Descent; //垂直居中
                    int span = rcnf._imageWidth - rcnf._iLeftSpace;
                    for (int i = 0; i < _code.Length; i++)
                    {
                        paint.Color = GetRandomColor(rcnf, rand);
                        // The upper bound of Random.Next is exclusive, so the tilt is -10 to 9
                        // degrees and the vertical jitter below is -5 to 4.
                        float angle = rand.Next(-10, 10);//-10和10
                        // Save and Restore keep each rotation local to one character so tilts do
                        // not accumulate.
                        canvas.Save();
                        canvas.RotateDegrees(angle, (span / 2f), (rcnf._imageHeight / 2f));
                        // Integer division sets the slot: width 100, left space 5 and 4 characters
                        // give span 95 and slots of 23, so character i starts at 23*i plus 0 to 4.
                        float left = (span / rcnf._codeLength) * (i) + rand.Next(0, rcnf._iLeftSpace);
                        float top = baseline + rand.Next(-5, 5);//5和-5
                        canvas.DrawText(_code[i].ToString(), left, top, skFont, paint);
                        canvas.Restore();
                    }
                    // Lines are optional, but noise always runs; a _DrawPixelCount of 0 draws
                    // nothing.
                    if (rcnf._isDrawLine)
                    {
                        SollaRex_AddLine(canvas, rcnf._imageWidth, rcnf._imageHeight, rand, rcnf);
                    }
                    SollaRex_AddNoise(canvas, rcnf._imageWidth, rcnf._imageHeight, rand, rcnf);
                    using (var image = SKImage.FromBitmap(bitmap))
                    using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                    {
                        // The returned array remains valid after the bitmap, canvas and image are
                        // disposed.
                        return data.ToArray();
                    }
                }
            }
        }

        //添加干扰线
        static void SollaRex_AddLine(SKCanvas canvas, int width, int height, Random random, SollaRex_Captcha_Draw_Run rcnf)
        {
            using var paint = new SKPaint
            {
                IsAntialias = false,
                StrokeWidth = 0.5f
            };
            // Each line joins two random points inside the image in a palette color.
            for (int i = 0; i < rcnf._DrawLineCount; i++)
            {
                paint.Color = GetRandomColor(rcnf, rand);
                paint.StrokeWidth = rand.Next(1, 1);
                canvas.DrawLine(rand.Next(width), rand.Next(height), rand.Next(width), rand.Next(height), paint);
            }
        }
        //添加干扰像素
        static void SollaRex_AddNoise(SKCanvas canvas, int width, int height, Random random, SollaRex_Captcha_Draw_Run rcnf)
        {
            using var paint = new SKPaint
            {
                IsAntialias = false,
                StrokeWidth = 0.5f
            };
            for (int i = 0; i < rcnf._DrawPixelCount; i++)
            {
                paint.Color = GetRandomColor(rcnf, random);
                float x = random.Next(width);
                float y = random.Next(height);

                canvas.DrawPoint(x, y, paint);
            }
        }

        static SKColor GetRandomColor(SollaRex_Captcha_Draw_Run rcnf, Random random)
        {
            // Needs rcnf.config to be set first, which Captcha_In does.
            return rcnf.config.oColors[rand.Next(rcnf.config.oColors.Length)];
        }

        //获取 可靠 的 字体
        public static List<string> GetCapFont()
        {

            List<string> allFont = GetAllFont();
            // Preferred families keep this order, and only installed ones are kept.
            List<string> needFont = "Arial,Cambria,DejaVu Sans,Nimbus Sans".Ext_SplitList(",");

            List<string> aRes = new List<string>();
            foreach (string one in needFont)
            {
                if (allFont.Contains(one))
                {
                    aRes.Add(one);

                }
            }

            // If no preferred family is installed, the first family the font manager reports is
            // used, so at least one installed family is needed.
            if (aRes.Count == 0)
            {
                //如果没有找到 字体，那么，就 使用 默认 的 字体
                aRes.Add(allFont[0]);
            }


            return aRes;
        }

        /// <summary>
        /// 获取 当前 机器 可用的 字体列表
        /// </summary>
        /// <returns></returns>
        public static List<string> GetAllFont(int iCount=0)
        {
            SKFontManager manager = SKFontManager.Default;
            List<string> allFont = new List<string>();
            var fontFamilies = manager.FontFamilies;
            int icheck = 0;
            foreach (var family in fontFamilies)
            {
                
                
                icheck++;

                // iCount 0 means no limit; otherwise at most iCount names are returned, so iCount
                // 3 adds three and breaks on the fourth.
                if (iCount != 0)
                {//如果 字体 数量 比设定的 更多，那么 ，就结束 查找
                    if (icheck > iCount)
                    {
                        break;
                    }
                }
                  
                allFont.Add(family);
               
            }

            return allFont;
        }



    }

}
