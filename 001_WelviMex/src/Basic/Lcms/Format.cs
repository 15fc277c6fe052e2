using System;

namespace WelviMex.Basic.Lcms
{
    /// <summary>
    /// Little CMS pixel-format words (lcms2.h): FLOAT_SH(1) | COLORSPACE_SH(pt) | CHANNELS_SH(3) |
    /// BYTES_SH(0), i.e. three doubles per pixel.
    /// </summary>
    public static class Format
    {
        public const UInt32 TYPE_RGB_DBL = 0x440018;   // PT_RGB = 4
        public const UInt32 TYPE_XYZ_DBL = 0x490018;   // PT_XYZ = 9
    }
}
