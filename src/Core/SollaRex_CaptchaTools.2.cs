/*
 * Generates a random captcha code and renders it as PNG bytes with SkiaSharp. Captcha_In first
 * calls Captcha_GetConfig, which picks the code from a fixed alphabet and gathers a color palette
 * and installed font names. It then stores that config on the caller's run object, because
 * GetRandomColor reads the palette from there, so the config has to be assigned before anything is
 * drawn. Each character is drawn with its own rotation, offset and color, then interference lines
 * and noise points are added, and the bitmap is encoded as PNG. All random choices come from one
 * shared Random.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using System.Drawing;

namespace Us.Standard.UsTools.Core
{
    /// <summary>
    /// SollaRex Captcha 验证码生成
    /// .NET5/.NETStandard2.1
    /// </summary>
    public class SollaRex_CaptchaTools
    {
        #region Private

        /// <summary>
        /// Random.Shared is a thread-safe process-wide instance; every helper below draws from it,
        /// including the ones that also receive a Random parameter.
        /// </summary>
        static Random rand = Random.Shared;
        static int previousAngle = 0;

        /// <summary>
        /// 获取验证码的配置对象（无后续可自定义）
        /// </summary>
        /// <param name="iLength"></param>
        /// <returns></returns>
        private static SollaRex_Captcha_Draw_Config Captcha_GetConfig(int iLength)
        {

            // Text, lines and noise points all pick their colors from this one palette through
            // GetRandomColor.
            SKColor[] oColors = new SKColor[] {
                new SKColor(118, 199, 192),
                new SKColor(97, 216, 206),
                new SKColor(84, 176, 168),
                new SKColor(117, 226, 217),
                new SKColor(43, 205, 191),
                SKColors.Red,
                SKColors.Blue,
                SKColors.Green,
                SKColors.Orange,
            };

            // Holds the preferred families that are installed, or else the first installed family
            // (see GetCapFont).
            string[] oFontNames = GetCapFont().ToArray();

            // The alphabet has 27 symbols and leaves out the digits 0, 1 and 7 and the letters I,
            // O, Q, U, V and Z.
            char[] oCharacter = new char[] {'2','3','4','5','6','8','9',
                                            'A','B','C','D','E','F','G','H','J','K','L','M','N','P','R','S','T','W','X','Y'};
            
            SollaRex_Captcha_Draw_Config oConfig = new SollaRex_Captcha_Draw_Config();
            oConfig.oColors = oColors;
            oConfig.oFontNames = oFontNames;
            oConfig.oCharacter = oCharacter;

            //生成验证码字符串
            int ii = 0;
            string sCode = "";
            // Runs iLength times and draws each character independently, so repeats are possible;
            // for example, iLength 4 gives four picks out of 27. Zero or a negative length gives
            // an empty code.
            for (ii = 0; ii <=iLength - 1; ii++)
            {
                sCode += oConfig.oCharacter[rand.Next(oConfig.oCharacter.Length)].ToString();
            }

            oConfig.sCode = sCode;

            // Captcha_In takes its horizontal jitter from rcnf._iLeftSpace, not from this value.
            oConfig.iLeftSpace = 5;

            return oConfig;
        }

        #endregion Private

        #region Public

        /// <summary>
        /// 直接生成png字节码返回
        /// </summary>
        /// <param name="rcnf"></param>
        /// <returns></returns>
        public static byte[] Captcha_In(SollaRex_Captcha_Draw_Run rcnf, out string code)
        {
            // The config is built first and then replaces whatever config the run object already
            // had, so that the GetRandomColor calls below index this palette.
            SollaRex_Captcha_Draw_Config oUs = Captcha_GetConfig(rcnf._codeLength);
            rcnf.config = oUs;
            string sCode = oUs.sCode;
            // The plain code goes back to the caller, who keeps it to compare against user input;
            // the image holds only its pixels.
            code = sCode;
            // The third argument marks the bitmap as not opaque; the white clear below supplies
            // the background.
            using (SKBitmap Bitmap = new SKBitmap(rcnf._imageWidth, rcnf._imageHeight, false))
            {
                using (SKCanvas canvas = new SKCanvas(Bitmap))
                {
                    // Once chosen, the typeface stays the same for every character of this image;
                    // only color, angle and position change per character.
                    canvas.Clear(SKColors.White);
                    //需要一个画笔
                    using SKPaint Paint = new SKPaint()
                    {
                        IsAntialias = true,//抗锯齿打开
                        TextSize = rcnf._fontSize,//字体大小
                        Typeface = SKTypeface.FromFamilyName(oUs.oFontNames[rand.Next(oUs.oFontNames.Length)]),
                        Color = GetRandomColor(rcnf, rand)
                    };

                    SKFontMetrics oMetrics = Paint.FontMetrics;
                    // Computes a baseline that centers the glyph box vertically, using Skia's
                    // negative Ascent. For example, height 40 with Ascent -20 and Descent 5 gives
                    // (40 + 5 + 20) / 2 - 5 = 27.5, so the glyphs span 7.5 to 32.5 around the
                    // middle row 20.
                    float fFontTop = (rcnf._imageHeight + oMetrics.Descent - oMetrics.Ascent) / 2 - oMetrics.Descent;
                    // The usable width is split into one slot per character, and half of it is the
                    // x of the rotation pivot.
                    int iMiddle = rcnf._imageWidth - rcnf._iLeftSpace;
                    for (int i = 0; i < sCode.Length; i++)
                    {
                        Paint.Color = GetRandomColor(rcnf, rand);

                        // The upper bound is exclusive, so the angle is an integer from -10 to 9
                        // degrees.
                        float angle = rand.Next(-10, 10);

                        // Save and Restore wrap each character so that its rotation does not pile
                        // up on the next one.
                        canvas.Save();
                        canvas.RotateDegrees(angle, iMiddle / 2f, rcnf._imageHeight / 2f);

                        //把单个字符从文本中截取出来 写到图片中
                        float dLeft = (iMiddle / rcnf._codeLength) * i + rand.Next(0, rcnf._iLeftSpace);
                        // Just above, dLeft uses integer division for the slot width. For example,
                        // width 120 and left space 5 give iMiddle 115; with 4 characters the slot
                        // is 28, so character 2 starts at 56 plus 0 to 4. Here the baseline gets a
                        // vertical jitter of -5 to 4. With an empty code this loop never runs, so
                        // the division by _codeLength is never reached.
                        float dTop = fFontTop + rand.Next(-5, 5);

                        canvas.DrawText(sCode[i].ToString(), dLeft, dTop, Paint);

                        canvas.Restore();
                    }

                    //画线
                    if (rcnf._isDrawLine)
                    {
                        // Lines are drawn only when _isDrawLine is set; the noise points that
                        // follow are then painted over both text and lines.
                        SollaRex_AddLine(canvas, rcnf._imageWidth, rcnf._imageHeight, rand, rcnf);
                    }
                    //画噪点
                    SollaRex_AddNoise(canvas, rcnf._imageWidth, rcnf._imageHeight, rand, rcnf);
                }

                // The finished bitmap is snapshotted and encoded while it is still inside its
                // using block.
                using (var SkiaImage = SKImage.FromBitmap(Bitmap))
                using (var SkiaContent = SkiaImage.Encode(SKEncodedImageFormat.Png, 100))
                {
                    return SkiaContent.ToArray();
                }
            }
        }

        /// <summary>
        /// 绘制干扰线
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="random"></param>
        private static void SollaRex_AddLine(SKCanvas canvas, int width, int height, Random random, SollaRex_Captcha_Draw_Run rcnf)
        {
            using SKPaint Paint = new SKPaint
            {
                IsAntialias = false,
                StrokeWidth = 0.5f,
            };

            //绘制干扰线
            for (int i = 0; i < rcnf._DrawLineCount; i++)
            {
                // Each line gets its own palette color.
                Paint.Color = GetRandomColor(rcnf, rand);
                // Next(1, 1) returns its lower bound, so every line is 1 pixel wide, replacing the
                // 0.5 set in the initializer.
                Paint.StrokeWidth = rand.Next(1, 1);
                // Both endpoints fall anywhere in [0, width) × [0, height), so lines may cross the
                // text in any direction.
                canvas.DrawLine(rand.Next(width), rand.Next(height), rand.Next(width), rand.Next(height), Paint);
            }
        }

        /// <summary>
        /// 绘制噪点
        /// </summary>
        /// <param name="canvas"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="random"></param>
        private static void SollaRex_AddNoise(SKCanvas canvas, int width, int height, Random random, SollaRex_Captcha_Draw_Run rcnf)
        {
            using SKPaint Paint = new SKPaint
            {
                IsAntialias = false,
                StrokeWidth = 0.5f,
            };

            //绘制噪点
            int iArea = (int)((float)(width * height) / (float)100);
            // _DrawPixelCount points are drawn, each one pixel with its own palette color.
            for (int i = 0; i < rcnf._DrawPixelCount; i++)
            {
                Paint.Color = GetRandomColor(rcnf, random);
                var x = random.Next(width);
                var Top = random.Next(height);
                canvas.DrawPoint(x, Top, Paint);
            }
        }

        /// <summary>
        /// Indexes rcnf.config.oColors with the shared generator, so it needs a config with a
        /// non-empty palette, which Captcha_In assigns before its first call.
        /// </summary>
        private static SKColor GetRandomColor(SollaRex_Captcha_Draw_Run rcnf, Random random)
        {
            return rcnf.config.oColors[rand.Next(rcnf.config.oColors.Length)];
        }


        /// <summary>
        /// Keeps, in the listed order, each preferred family that the font manager reports, using
        /// exact case-sensitive matching. If none match, it returns the first installed family; if
        /// no families are reported at all, oA[0] throws.
        /// </summary>
        public static List<string> GetCapFont()
        {
            List<String> oA = GetAllFont();
            string sBask = @"Arial,Cambria,DejaVu Sans,Nimbus Sans";
            List<String> oB = sBask.Ext_SplitList(",");
            List<string> oBack = new List<string>();
            foreach (var item in oB)
            {
                if (oA.Contains(item))
                {
                    oBack.Add(item);
                }
            }
            if(oBack.Count == 0)
            {
                oBack.Add(oA[0]);
            }
            return oBack;
        }

        /// <summary>
        /// iCount 0 returns every family the default font manager reports; a positive value keeps
        /// the first iCount. A negative value makes iT &gt; iCount true on the first family, so the
        /// list comes back empty.
        /// </summary>
        public static List<string> GetAllFont(int iCount = 0)
        {
            SKFontManager fontManager = SKFontManager.Default;
            //获取系统所有字体
            List<String> systemFonts = new List<string>();

            var oFamilys = fontManager.FontFamilies;
            int iT = 0;
            foreach (var family in oFamilys)
            {
                iT++;
                if(iCount != 0)
                {
                    if (iT > iCount)
                    {
                        break;
                    }
                }
                systemFonts.Add(family);
            }

            return systemFonts;
        }

        #endregion Public
    }
}
