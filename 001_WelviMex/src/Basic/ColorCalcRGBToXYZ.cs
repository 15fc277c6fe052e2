/*
 * Converts one RGB triple to XYZ through a Little CMS transform from an in-memory RGB ICC profile
 * to the built-in XYZ profile, using doubles and perceptual intent. The constructor opens both
 * profiles and the transform, and DoRGBToXYZ reuses them on each call. The finalizer releases
 * whichever handles are non-zero.
 */
using System;
using WelviMex.Basic.Lcms;

namespace WelviMex.Basic
{
    public class ColorCalcRGBToXYZ
    {
        private IntPtr hXYZProfile;
        private IntPtr hRGBProfile;
        private IntPtr hTrafo;

        public ColorCalcRGBToXYZ(byte[] rgbProfile)
        {
            hXYZProfile = NativeMethods.cmsCreateXYZProfile();
            hRGBProfile = NativeMethods.cmsOpenProfileFromMem(rgbProfile, (uint)rgbProfile.Length);
            hTrafo = NativeMethods.cmsCreateTransform(hRGBProfile, Format.TYPE_RGB_DBL, hXYZProfile, Format.TYPE_XYZ_DBL, Intent.INTENT_PERCEPTUAL, 0);
        }

        public void DoRGBToXYZ(double[] rgb, double[] xyz)
        {
            // If the transform handle is zero or either array is not of length 3, it returns
            // without writing xyz.
            if (hTrafo == IntPtr.Zero || rgb.Length != 3 || xyz.Length != 3)
            {
                return;
            }
            NativeMethods.cmsDoTransform(hTrafo, rgb, xyz, 1);
        }
        ~ColorCalcRGBToXYZ()
        {
            if (hXYZProfile != IntPtr.Zero)
            {
                NativeMethods.cmsCloseProfile(hXYZProfile);
            }
            if (hRGBProfile != IntPtr.Zero)
            {
                NativeMethods.cmsCloseProfile(hRGBProfile);
            }
            if(hTrafo != IntPtr.Zero)
            {
                NativeMethods.cmsDeleteTransform(hTrafo);
            }
        }

    }
}
