/*
 * Carries one resize request from the SollaRex_ResizeImage overloads to SollaRex_ResizeImage_True;
 * _isfromdata selects whether _data or _srcpath is decoded.
 */
using SkiaSharp;
using System;

namespace Us.Standard.UsTools.Core
{
    public class SollaRex_Images_Opr_Para
    {
        public String _srcpath { get; set; }
        public String _savepath { get; set; }
        public int _targetwidth { get; set; }
        public int _targetheight { get; set; }
        public ResizeMode _mode { get; set; }

        public SollaRex_ImageFormat _imgformat { get; set; }

        public Boolean _isfromdata { get; set; }

        public Byte[] _data { get; set; }

        /// <summary>
        /// Unless overridden, a request saves PNG with proportional scaling into a 300x300 box.
        /// </summary>
        public SollaRex_Images_Opr_Para()
        {
            _imgformat = SollaRex_ImageFormat.Png;
            _mode = ResizeMode.ScaleProportional;
            _targetwidth = 300;
            _targetheight = 300;
        }
    }
}
