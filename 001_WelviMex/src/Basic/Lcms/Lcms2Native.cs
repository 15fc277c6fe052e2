using System;
using System.Runtime.InteropServices;


namespace WelviMex.Basic.Lcms
{
    public static class NativeMethods
    {
        /// <summary>
        /// Native library name passed to DllImport; the same name is used for every entry point in
        /// this class.
        /// </summary>
        public const string lcmsLib = "liblcms2.so.2";
        [DllImport(lcmsLib)]
        public static extern IntPtr cmsCreateXYZProfile();
        [DllImport(lcmsLib)]
        public static extern IntPtr cmsOpenProfileFromFile([MarshalAs(UnmanagedType.LPStr)] string fileName,
            [MarshalAs(UnmanagedType.LPStr)] string mode);
        /// <summary>
        /// The size argument must not exceed data.Length, or the native side reads past the array.
        /// </summary>
        [DllImport(lcmsLib)]
        public static extern IntPtr cmsOpenProfileFromMem(
          [In] byte[] data,
          [In] UInt32 size);
        [DllImport(lcmsLib)]
        public static extern IntPtr cmsCreate_sRGBProfile();
        /// <summary>
        /// The format words are packed Little CMS pixel-type descriptors; they must match the
        /// element type of the buffers later given to cmsDoTransform.
        /// </summary>
        [DllImport(lcmsLib)]
        public static extern IntPtr cmsCreateTransform(
          [In] IntPtr Input,
          [In] UInt32 InputFormat,
          [In] IntPtr Output,
          [In] UInt32 OutputFormat,
          [In] Intent Intent,
          [In] Flags dwFlags);
        [DllImport(lcmsLib)]
        public static extern UInt32 cmsCloseProfile([In] IntPtr hProfile);
        [DllImport(lcmsLib)]
        public static extern void cmsDeleteTransform([In] IntPtr hTransform);
        /// <summary>
        /// Size is a count of pixels, not bytes, so each buffer must hold Size times the channels
        /// of its format.
        /// </summary>
        [DllImport(lcmsLib)]
        public static extern void cmsDoTransform([In] IntPtr Transform,
          [In] byte[] InputBuffer,
          [Out] byte[] OutputBuffer,
          [In] UInt32 Size);
        [DllImport(lcmsLib)]
        public static extern void cmsDoTransform([In] IntPtr Transform,
          [In] ushort[] InputBuffer,
          [Out] ushort[] OutputBuffer,
          [In] UInt32 Size);
        [DllImport(lcmsLib)]
        public static extern void cmsDoTransform([In] IntPtr Transform,
          [In] double[] InputBuffer,
          [Out] double[] OutputBuffer,
          [In] UInt32 Size);
    }
    /// <summary>
    /// Values are bit flags; combine them with bitwise OR.
    /// </summary>
    public enum Flags : uint
    {
        cmsFLAGS_NOCACHE = 0x0040, // Inhibit 1-pixel cache
        cmsFLAGS_NOOPTIMIZE = 0x0100, // Inhibit optimizations
        cmsFLAGS_NULLTRANSFORM = 0x0200, // Don't transform anyway

        // Proofing flags
        cmsFLAGS_GAMUTCHECK = 0x1000, // Out of Gamut alarm
        cmsFLAGS_SOFTPROOFING = 0x4000, // Do softproofing
        cmsFLAGS_BLACKPOINTCOMPENSATION = 0x2000,
        cmsFLAGS_NOWHITEONWHITEFIXUP = 0x0004, // Don't fix scum dot
        // Misc
        cmsFLAGS_HIGHRESPRECALC = 0x0400, // Use more memory to give better accurancy
        cmsFLAGS_LOWRESPRECALC = 0x0800, // Use less memory to minimize resources

        cmsFLAGS_8BITS_DEVICELINK = 0x0008, // Create 8 bits devicelinks

        cmsFLAGS_GUESSDEVICECLASS = 0x0020, // Guess device class (for transform2devicelink)
        cmsFLAGS_KEEP_SEQUENCE = 0x0080,  // Keep profile sequence for devicelink creation

        cmsFLAGS_FORCE_CLUT = 0x0002, // Force CLUT optimization
        cmsFLAGS_CLUT_POST_LINEARIZATION = 0x0001, // create postlinearization tables if possible
        cmsFLAGS_CLUT_PRE_LINEARIZATION = 0x0010, // create prelinearization tables if possible

        cmsFLAGS_NONEGATIVES = 0x8000, // Prevent negative numbers in floating point transforms

        cmsFLAGS_COPY_ALPHA = 0x04000000, // Alpha channels are copied on cmsDoTransform()

        cmsFLAGS_NODEFAULTRESOURCEDEF = 0x01000000
    }
    /// <summary>
    /// Numeric values are the same as icRenderingIntent, so casting between the two is direct.
    /// </summary>
    public enum Intent : uint
    {
        INTENT_PERCEPTUAL = 0,
        INTENT_RELATIVE_COLORIMETRIC = 1,
        INTENT_SATURATION = 2,
        INTENT_ABSOLUTE_COLORIMETRIC = 3,
    }
}
